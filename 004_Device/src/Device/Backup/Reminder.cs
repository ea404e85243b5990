/*
 * Keeps one reminder's fields in a ReminderRecord that RemindersList loads from and saves to a
 * property list. Every property reads and writes the record directly, so there is no second copy
 * of the data to keep in step. A reminder is either wrapped around a record from the file, or
 * created new by RemindersList.Add, which gives it its Id after construction. Assign copies
 * another IReminder's values over this one field by field.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
	class Reminder : DeviceObject<ReminderRecord>, IReminder
	{
		ReminderManager manager;

		/// <summary>
		/// Wraps a record read from the file; the record's stored Id, times and repeat settings are
		/// used as they are.
		/// </summary>
		public Reminder(ReminderManager manager, ReminderRecord record)
			: base(record)
		{
			this.manager = manager;
		}
		/// <summary>
		/// Builds a new reminder with the record supplied by the parameterless base constructor; Id
		/// is left to the caller, which in RemindersList.Add is maxId + 1.
		/// </summary>
		public Reminder(ReminderManager manager, string title, DateTime dueTime)
		{
			this.manager = manager;

			this.Title = title;
			this.DueTime = dueTime;
			// Both stamps come from one DateTime.Now read, so a new reminder starts with AddedTime
			// equal to ModifiedTime, in local time.
			this.AddedTime = this.ModifiedTime = DateTime.Now;
		}
		/// <summary>
		/// Runs the base Assign first, then copies the reminder fields only if the source is an
		/// IReminder; any other source gets only the base step.
		/// </summary>
		public override void Assign(object src)
		{
			base.Assign(src);
			// Id is not in the copied list, so the target keeps its own Id and its place among the
			// list's numbers.
			IReminder r = src as IReminder;
			if(r != null)
			{
				this.Title = r.Title;
				this.Description = r.Description;
				this.AddedTime = r.AddedTime;
				this.ModifiedTime = r.ModifiedTime;
				this.CompletionTime = r.CompletionTime;
				this.DueTime = r.DueTime;
				this.Priority = r.Priority;
				this.List = r.List;
				this.Location = r.Location;
				this.LocationTitle = r.LocationTitle;
				this.Repeat = r.Repeat;
				this.RepeatCount = r.RepeatCount;
				this.RepeatInterval = r.RepeatInterval;
				this.RepeatWeekOfMonth = r.RepeatWeekOfMonth;
				this.RepeatWeekDay = r.RepeatWeekDay;
				this.RepeatDays = r.RepeatDays;
				this.EndRepeatTime = r.EndRepeatTime;
				this.IsFlagged = r.IsFlagged;
			}
		}
		
		#region IReminder Members

		public bool IsFlagged
		{
			get
			{
				return this.Record.IsFlagged;
			}
			set
			{
				Record.IsFlagged = value;
			}
		}

		public int Id
		{
			get
			{
				return this.Record.Id;
			}
			set
			{
				this.Record.Id = value;
			}
		}

		public string Title
		{
			get
			{
				return this.Record.Title;
			}
			set
			{
				this.Record.Title = value;
			}
		}

		public string Description
		{
			get
			{
				return this.Record.Description;
			}
			set
			{
				this.Record.Description = value;
			}
		}

		public DateTime AddedTime
		{
			get
			{
				return Record.AddedTime;
			}
			set
			{
				Record.AddedTime = value;
			}
		}

		public DateTime ModifiedTime
		{
			get
			{
				return Record.ModifiedTime;
			}
			set
			{
				Record.ModifiedTime = value;
			}
		}

		public DateTime DueTime
		{
			get
			{
				return this.Record.DueTime;
			}
			set
			{
				this.Record.DueTime = value;
			}
		}

		public DateTime CompletionTime
		{
			get
			{
				return this.Record.CompletionTime;
			}
			set
			{
				this.Record.CompletionTime = value;
			}
		}

		public ReminderRepeatType Repeat
		{
			get
			{
				return this.Record.Repeat;
			}
			set
			{
				this.Record.Repeat = value;
			}
		}

		public int RepeatInterval
		{
			get
			{
				return this.Record.RepeatInterval;
			}
			set
			{
				this.Record.RepeatInterval = value;
			}
		}

		public int RepeatCount
		{
			get
			{
				return this.Record.RepeatCount;
			}
			set
			{
				this.Record.RepeatCount = value;
			}
		}

		public ReminderRepeatWeekOfMonth RepeatWeekOfMonth
		{
			get
			{
				return this.Record.RepeatWeekOfMonth;
			}
			set
			{
				this.Record.RepeatWeekOfMonth = value;
			}
		}

		public DayOfWeek RepeatWeekDay
		{
			get
			{
				return this.Record.RepeatWeekDay;
			}
			set
			{
				this.Record.RepeatWeekDay = value;
			}
		}

		public ReminderPriorityLevel Priority
		{
			get
			{
				return this.Record.Priority;
			}
			set
			{
				this.Record.Priority = value;
			}
		}

		public string List
		{
			get
			{
				return Record.List;
			}
			set
			{
				Record.List = value;
			}
		}

		public string LocationTitle
		{
			get
			{
				// Reads the record member locationTitle as named, not a LocationTitle property.
				return this.Record.locationTitle;
			}
			set
			{
				this.Record.locationTitle = value;
			}
		}

		public string Location
		{
			get
			{
				return this.Record.Location;
			}
			set
			{
				this.Record.Location = value;
			}
		}

		/// <summary>
		/// The array itself is handed out and stored, so changing its elements changes the record's
		/// days directly.
		/// </summary>
		public int[] RepeatDays
		{
			get
			{
				return this.Record.RepeatDays;
			}
			set
			{
				this.Record.RepeatDays = value;
			}
		}

		public DateTime EndRepeatTime
		{
			get
			{
				return this.Record.EndRepeatTime;
			}
			set
			{
				this.Record.EndRepeatTime = value;
			}
		}

		#endregion
	}
}
