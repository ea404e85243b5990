/*
 * Wraps a reminder record of a calendar event: an id fixed at construction and an editable lead
 * time in minutes, stored as a long.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class CalendarReminderItem : DataItem<CalendarEventRecord.ReminderRecord>, ICalendarReminderItem
	{
		public CalendarReminderItem(int id, long minutes)
		{
			this.Record.Id = id;
			this.Record.Minutes = minutes;
		}

		#region ICalendarReminderItem メンバ

		public int Id
		{
			get { return this.Record.Id; }
		}

		public long Minutes
		{
			get { return this.Record.Minutes; }
			set { this.Record.Minutes = value; }
		}

		#endregion
	}
}
