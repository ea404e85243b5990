/*
 * Holds the device's calendar events, reading and writing them as the "CalendarEvent.list" plist
 * through the owner's device file manager, and gives each new event the next id after the highest
 * one seen.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
	class CalendarEventList : ReadWriteSyncItemList<CalendarEvent, ICalendarEvent>, ICalendarEventList
	{
		private const string CalendarEventListName = "CalendarEvent.list";

		private CalendarManager owner;
		private int maxId;

		public CalendarEventList(CalendarManager manager)
		{
			this.owner = manager;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			CalendarEventContent content = new CalendarEventContent();

			content.Events = this.GetRecords<CalendarEventRecord>();
			bool ret = this.owner.Device.FileManager.SavePList(CalendarEventListName, content);
			// Changes are accepted only after the plist write succeeds; otherwise false is
			// returned and nothing is accepted.
			if( ret )
				this.AcceptChanges();
			return ret;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			this.ListClear();
			CalendarEventContent content = this.owner.Device.FileManager.LoadPList<CalendarEventContent>(CalendarEventListName);
			// Without content the list stays empty and the load still succeeds.
			if( content != null )
			{
				foreach( CalendarEventRecord calendarEvent in content.Events )
				{
					CalendarEvent item = new CalendarEvent(this.owner, calendarEvent);
					this.ListAdd(item);
					item.AcceptChanges();
					// maxId only grows: with loaded ids 2, 9 and 4 it ends at 9, and the next Add
					// gives 10.
					this.maxId = System.Math.Max(this.maxId, calendarEvent.Id);
				}
			}
			return true;
		}

		#region ICalendarEventList メンバ

		public ICalendarEvent Add()
		{
			CalendarEvent item = new CalendarEvent(this.owner);
			item.Id = ++this.maxId;
			this.Add(item);
			return item;
		}

		public ICalendarEvent Find(int id)
		{
			foreach( ICalendarEvent calendarEvent in this )
			{
				if( calendarEvent.Id == id )
					return calendarEvent;
			}
			return null;
		}
		#endregion
	}
}
