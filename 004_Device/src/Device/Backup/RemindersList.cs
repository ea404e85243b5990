/*
 * Loads and saves the device's reminders as one property list file and gives new reminders
 * ascending Ids. OnLoad rebuilds the list from the file and notes the highest Id seen, and Add
 * numbers new entries above it.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class RemindersList : ReadWriteSyncItemList<Reminder, IReminder>, IReminderList
	{
		const string RemindersListName = "Reminders.list";

		ReminderManager owner;
		int maxId;

		public RemindersList(ReminderManager owner)
		{
			this.owner = owner;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			RemindersContent content = new RemindersContent();
			content.Reminders = GetRecords<ReminderRecord>();
			// AcceptChanges runs only after a successful save, so after a failed write the changes
			// are still pending for the next attempt.
			bool res = owner.device.FileManager.SavePList(RemindersListName, content);
			if(res)
				this.AcceptChanges();
			return res;
		}
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			this.ListClear();
			RemindersContent content = owner.device.FileManager.LoadPList<RemindersContent>(RemindersListName);

			if(content != null)
			{
				foreach(ReminderRecord rr in content.Reminders)
				{
					Reminder r = new Reminder(owner, rr);
					// Notes the highest loaded Id; if the file holds Ids 3 and 7, the next Add
					// gets 8.
					if(r.Id > this.maxId)
						this.maxId = r.Id;
					this.ListAdd(r);
					// Marks each loaded reminder as unchanged, so only edits made after loading
					// count as changes.
					r.AcceptChanges();
				}
			}
			return true;
		}
		
		#region IReminderList Members

		public IReminder Add(string title, DateTime dueTime)
		{
			Reminder r = new Reminder(owner, title, dueTime);
			r.Id = ++this.maxId;
			base.Add(r);
			return r;
		}

		/// <summary>
		/// Scans the list in order and returns the first reminder whose Id matches, or null if none
		/// does.
		/// </summary>
		public IReminder Find(int id)
		{
			IReminder r = null;
			foreach(IReminder i in this)
			{
				if(i.Id == id)
				{
					r = i;
					break;
				}
			}
			return r;
		}

		#endregion
	}
}
