/*
 * Wraps a CalendarRecord as an ICalendar owned by a CalendarManager, with each property reading
 * and writing the record directly, and copies calendar fields from another ICalendar in Assign.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class Calendar : DeviceObject<CalendarRecord>, ICalendar
	{
		private CalendarManager owner;

		public Calendar(CalendarManager owner, CalendarRecord record)
		{
			this.owner = owner;
			this.Record = record;
		}
		public Calendar(CalendarManager owner)
		{
			this.owner = owner;
		}


		public override void Assign(object src)
		{
			base.Assign(src);
			// A source that is not an ICalendar gets only the base copy; for an ICalendar the id,
			// title, account name and account type are copied as well.
			ICalendar calendar = src as ICalendar;
			if( calendar != null )
			{
				this.Id = calendar.Id;
				this.Title = calendar.Title;
				this.AccountName = calendar.AccountName;
				this.AccountType = calendar.AccountType;
			}

		}

		#region ICalendar メンバ

		public string AccountName
		{
			get { return this.Record.AccountName; }
			set { this.Record.AccountName = value; }
		}

		public string AccountType
		{
			get { return this.Record.AccountType; }
			set { this.Record.AccountType = value; }
		}

		#region IRenamableTitledObject メンバ

		/// <summary>
		/// Stored in the record's Name field.
		/// </summary>
		public string Title
		{
			get { return this.Record.Name; }
			set { this.Record.Name = value; }
		}

		#endregion

		#region IIntIdKeyDataItem メンバ

		public int Id
		{
			get { return this.Record.Id; }
			set { this.Record.Id = value; }
		}

		#endregion

		#endregion
	}
}
