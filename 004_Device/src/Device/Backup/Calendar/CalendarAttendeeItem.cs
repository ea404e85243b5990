/*
 * Wraps an attendee record of a calendar event, exposing its name and email for editing and its id
 * for reading.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class CalendarAttendeeItem : DataItem<CalendarEventRecord.AttendeeRecord>, ICalendarAttendeeItem
	{
		public CalendarAttendeeItem(int id, string name, string email)
		{
			this.Record.Id = id;
			this.Record.Name = name;
			this.Record.Email= email;
		}

		#region ICalendarAttendeeItem メンバ

		/// <summary>
		/// The id is set only by the constructor; no setter is offered here.
		/// </summary>
		public int Id
		{
			get { return this.Record.Id; }
		}

		public string Name
		{
			get { return this.Record.Name; }
			set { this.Record.Name = value; }
		}

		public string Email
		{
			get { return this.Record.Email; }
			set { this.Record.Email = value; }
		}

		#endregion
	}
}
