/*
 * Represents one calendar event over a CalendarEventRecord, keeping the duration, reminders and
 * attendees in their own field and lists and writing them back into the record whenever Record is
 * read. Building from a stored record copies its reminders and attendees into item lists and
 * converts its start, end, origin and repeat-until times from UTC to local time. Most other
 * properties pass straight through to the record. Assign copies another ICalendarEvent field by
 * field and rebuilds the reminder and attendee lists from it.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
	class CalendarEvent : DeviceObject<CalendarEventRecord>, ICalendarEvent
	{
		private CalendarManager owner;
		private CalendarReminderList reminders;
		private CalendarAttendeeList attendees;
		/// <summary>
		/// Duration held as a TimeSpan; the record keeps it as seconds, so 90 minutes is stored as
		/// 5400.
		/// </summary>
		private TimeSpan duration;

		#region コンストラクタ

		public CalendarEvent(CalendarManager manager)
		{
			this.owner = manager;
			this.reminders = new CalendarReminderList();
			this.attendees = new CalendarAttendeeList();
		}

		public CalendarEvent(CalendarManager manager, CalendarEventRecord record)
			: this(manager)
		{
			this.Record = record;
			this.duration = TimeSpan.FromSeconds(record.Duration);

			// A record without reminder or attendee arrays just leaves the matching list empty.
			if( record.Reminders != null )
			{
				foreach( CalendarEventRecord.ReminderRecord reminder in record.Reminders )
				{
					this.reminders.Add(new CalendarReminderItem(reminder.Id, reminder.Minutes));
				}
			}

			if( record.Attendees != null )
			{
				foreach( CalendarEventRecord.AttendeeRecord attendee in record.Attendees )
				{
					this.attendees.Add(new CalendarAttendeeItem(attendee.Id, attendee.Name, attendee.Email));
				}
			}
			// The time conversion comes last because every this.Record read runs the getter, which
			// overwrites Duration, Reminders and Attendees from the field and lists; had it run
			// before the lists were filled and the duration set, the stored reminders and
			// attendees would be replaced by empty lists and the duration by zero.
			this.Record.StartTime = DateTimeUtility.UtcToLocal(this.Record.StartTime);
			this.Record.EndTime = DateTimeUtility.UtcToLocal(this.Record.EndTime);
			this.Record.OriginDate = DateTimeUtility.UtcToLocal(this.Record.OriginDate);
			this.Record.RepeatUntilTime = DateTimeUtility.UtcToLocal(this.Record.RepeatUntilTime);
		}

		#endregion

		public override CalendarEventRecord Record
		{
			get
			{
				// Each read refreshes the base record from the duration field and the two lists,
				// so every property getter here also rebuilds the reminder and attendee records,
				// and a reader of Record sees the lists' current content.
				CalendarEventRecord record = base.Record;
				record.Duration = this.duration.TotalSeconds;
				record.Reminders = this.reminders.GetRecords<CalendarEventRecord.ReminderRecord>();
				record.Attendees= this.attendees.GetRecords<CalendarEventRecord.AttendeeRecord>();
				return record;
			}
		}

		#region ICalendarEvent メンバ

		public string Title
		{
			get { return this.Record.Title; }
			set { this.Record.Title = value; }
		}

		public string Description
		{
			get { return this.Record.Description; }
			set { this.Record.Description = value; }
		}

		public string Place
		{
			get { return this.Record.Place; }
			set { this.Record.Place = value; }
		}

		public DateTime StartTime
		{
			get { return this.Record.StartTime; }
			set { this.Record.StartTime = value; }
		}

		public DateTime EndTime
		{
			get { return this.Record.EndTime; }
			set { this.Record.EndTime = value; }
		}

		public CalendarEventRepeatType Repeat
		{
			get { return this.Record.Repeat; }
			set { this.Record.Repeat = value; }
		}

		public int Interval
		{
			get { return this.Record.Interval; }
			set { this.Record.Interval = value; }
		}

		public DateTime RepeatUntilTime
		{
			get { return this.Record.RepeatUntilTime; }
			set { this.Record.RepeatUntilTime = value; }
		}

		public string Notes
		{
			get { return this.Record.Notes; }
			set { this.Record.Notes= value; }
		}

		public int CalendarId
		{
			get { return this.Record.CalendarId; }
			set { this.Record.CalendarId = value; }
		}

		public string CalendarName
		{
			get { return this.Record.CalendarName; }
			set { this.Record.CalendarName = value; }
		}

		public string SyncId
		{
			get { return this.Record.SyncId; }
			set { this.Record.SyncId = value; }
		}

		public CalendarEventStatus Status
		{
			get { return this.Record.Status; }
			set { this.Record.Status = value; }
		}

		public bool HasAlarm
		{
			get { return this.Record.HasAlarm; }
			set { this.Record.HasAlarm = value; }
		}

		public CalendarEventVisibility Visibility
		{
			get { return this.Record.Visibility; }
			set { this.Record.Visibility = value; }
		}

		public TimeSpan Duration
		{
			get { return this.duration; }
			set
			{
				// Both the field and the record are updated; the field is what counts, since the
				// next Record read copies it into the record anyway.
				this.duration = value;
				this.Record.Duration = this.duration.TotalSeconds;
			}
		}

		public string TimeZone
		{
			get { return this.Record.TimeZone; }
			set { this.Record.TimeZone = value; }
		}

		public bool AllDay
		{
			get { return this.Record.AllDay; }
			set { this.Record.AllDay = value; }
		}

		public CalendarEventTransparency IsTransparency
		{
			get { return this.Record.IsTransparency; }
			set { this.Record.IsTransparency = value; }
		}

		public ICalendarReminderList Reminders
		{
			get { return this.reminders; }
		}

		public ICalendarAttendeeList Attendees
		{
			get { return this.attendees; }
		}

		/// <summary>
		/// OriginID, OriginDate and InviteStatus have no setters here; only Assign changes them,
		/// writing to the record directly.
		/// </summary>
		public int OriginID
		{
			get { return this.Record.OriginID; }
		}

		public DateTime OriginDate
		{
			get { return this.Record.OriginDate; }
		}

		public CalendarEventInviteStatus InviteStatus
		{
			get { return this.Record.InviteStatus; }
		}

		#region IIntIdKeyDataItem メンバ

		public int Id
		{
			get { return this.Record.Id; }
			set { this.Record.Id = value; }
		}

		#endregion

		#region IAccount メンバ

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

		public int RepeatCount
		{
			get { return this.Record.RepeatCount; }
			set { this.Record.RepeatCount = value; }
		}

		#endregion

		#endregion

		#region DeviceObject メンバ

		public override void Assign(object src)
		{
			base.Assign(src);
			ICalendarEvent calendarEvent = src as ICalendarEvent;
			// A source that is not an ICalendarEvent gets only the base copy.
			if( calendarEvent != null )
			{
				this.Record.Id = calendarEvent.Id;
				this.Record.CalendarId = calendarEvent.CalendarId;
				this.Record.CalendarName= calendarEvent.CalendarName;
				this.Record.Title = calendarEvent.Title;
				this.Record.Place = calendarEvent.Place;
				this.Record.Description = calendarEvent.Description;
				this.Record.AllDay = calendarEvent.AllDay;
				this.Record.StartTime = calendarEvent.StartTime;
				this.Record.EndTime = calendarEvent.EndTime;
				this.Record.Repeat = calendarEvent.Repeat;
				this.Record.RepeatUntilTime = calendarEvent.RepeatUntilTime;
				this.Record.AccountName = calendarEvent.AccountName;
				this.Record.AccountType = calendarEvent.AccountType;
				// Duration goes through the property, not the record, because the Record getter
				// would otherwise reset the record's value from the old field on the next read.
				this.Duration = calendarEvent.Duration;
				this.Record.HasAlarm = calendarEvent.HasAlarm;
				this.Record.IsTransparency = calendarEvent.IsTransparency;
				this.Record.Notes = calendarEvent.Notes;
				this.Record.Status = calendarEvent.Status;
				this.Record.Visibility = calendarEvent.Visibility;
				this.Record.OriginID = calendarEvent.OriginID;
				this.Record.OriginDate = calendarEvent.OriginDate;
				this.Record.RepeatCount = calendarEvent.RepeatCount;
				this.Record.Interval = calendarEvent.Interval;
				this.Record.InviteStatus = calendarEvent.InviteStatus;

				// Both lists are emptied before copying, and each reminder and attendee is rebuilt
				// as a new item with the source's id and values, so the two events do not share
				// item objects.
				this.reminders.Clear();
				if( calendarEvent.Reminders != null )
				{
					foreach( ICalendarReminderItem reminder in calendarEvent.Reminders )
					{
						this.reminders.Add(new CalendarReminderItem(reminder.Id, reminder.Minutes));
					}
				}
				this.attendees.Clear();
				if( calendarEvent.Attendees != null )
				{
					foreach( ICalendarAttendeeItem attendee in calendarEvent.Attendees )
					{
						this.attendees.Add(new CalendarAttendeeItem(attendee.Id,attendee.Name,attendee.Email));
					}
				}
			}
		}
		#endregion
	}
}
