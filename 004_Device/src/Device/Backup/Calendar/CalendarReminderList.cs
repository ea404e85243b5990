/*
 * Holds the reminders of one calendar event; Add creates a reminder with a random id and the given
 * minutes, and Find returns the first match by id or null.
 */
using System;

namespace ZALRELIN.Device.Backup
{
	class CalendarReminderList : DataItemList<CalendarReminderItem, ICalendarReminderItem>, ICalendarReminderList
	{
		public CalendarReminderList()
		{
		}

		public ICalendarReminderItem Add(long minutes)
		{
			CalendarReminderItem item = new CalendarReminderItem(new Random(Guid.NewGuid().GetHashCode()).Next(), minutes);
			this.Add(item);
			return item;
		}

		#region ICalendarReminderList メンバ

		ICalendarReminderItem ICalendarReminderList.Find(int id)
		{
			return this.Find(id);
		}
		public CalendarReminderItem Find(int id)
		{
			foreach( CalendarReminderItem reminder in this )
			{
				if( reminder.Id == id )
					return reminder;
			}
			return null;
		}

		#endregion
	}
}
