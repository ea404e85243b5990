/*
 * Holds the device's calendars, reading and writing them as the "Calendar.list" plist through the
 * owner's device file manager, with Add numbering new calendars after the highest loaded id.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
	class CalendarList : ReadWriteSyncItemList<Calendar, ICalendar>, ICalendarList
	{
		private const string CalendarListName = "Calendar.list";

		private CalendarManager owner;
		private int maxId;

		public CalendarList(CalendarManager manager)
		{
			this.owner = manager;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			CalendarContent content = new CalendarContent();

			content.Calendars = this.GetRecords<CalendarRecord>();
			bool ret = this.owner.Device.FileManager.SavePList(CalendarListName,content);
			// AcceptChanges runs only on a successful write; a failed save returns false with no
			// changes accepted.
			if( ret )
				this.AcceptChanges();
			return ret;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			this.ListClear();
			CalendarContent content = this.owner.Device.FileManager.LoadPList<CalendarContent>(CalendarListName);
			// No content means an empty list, and the load still reports success.
			if( content != null )
			{
				foreach( CalendarRecord calendar in content.Calendars )
				{
					Calendar item = new Calendar(this.owner, calendar);
					this.ListAdd(item);
					item.AcceptChanges();
					// The highest id seen is kept, so loaded ids 1 and 5 make the next Add return
					// id 6.
					this.maxId = System.Math.Max(this.maxId, calendar.Id);
				}
			}
			return true;
		}

		#region ICalendarList メンバ

		public ICalendar Add()
		{
			Calendar item = new Calendar(this.owner);
			item.Id = ++this.maxId;
			this.Add(item);
			return item;
		}

		public ICalendar Find(int id)
		{
			foreach( ICalendar calendar in this )
			{
				if( calendar.Id == id )
					return calendar;
			}
			return null;
		}

		#endregion

	}
}
