/*
 * Holds the attendees of one calendar event and finds them by id.
 */
using System;

namespace ZALRELIN.Device.Backup
{
	class CalendarAttendeeList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>, ICalendarAttendeeList
	{

		public CalendarAttendeeList()
		{
		}

		public ICalendarAttendeeItem Add(string name, string email)
		{
			// The new id comes from a Random seeded with the hash of a fresh Guid; Next returns a
			// non-negative int below int.MaxValue.
			CalendarAttendeeItem item = new CalendarAttendeeItem(new Random(Guid.NewGuid().GetHashCode()).Next(), name, email);
			this.Add(item);
			return item;
		}

		#region ICalendarAttendeeList メンバ

		ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
		{
			return this.Find(id);
		}

		public CalendarAttendeeItem Find(int id)
		{
			foreach( CalendarAttendeeItem attendee in this )
			{
				if( attendee.Id == id )
					return attendee;
			}
			return null;
		}

		#endregion
	}
}
