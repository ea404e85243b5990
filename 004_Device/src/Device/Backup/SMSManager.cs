/*
 * Serves the SMS side of the backup device, where all messages live in one SmsThreadList.
 * Operations that need no device work, such as the Save case of PrepareSave and ClearAll, return a
 * DummyAsyncTask built with true. Loading goes through the thread list only when it is not already
 * synced. SMSCount uses the cached statistics when they are synced and counts items thread by
 * thread otherwise.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class SMSManager : ISmsManager
	{
		BackupDevice device;

		/// <summary>
		/// Reports to callers that the thread list needs a save step and that new threads can be
		/// saved.
		/// </summary>
		const SmsCapacitabilities capacitabilities =
			SmsCapacitabilities.NeedSaveThreadOperation |
			SmsCapacitabilities.NewThreadCanSave ;

		SmsThreadList threads;

		public SMSManager(BackupDevice device)
		{
			this.device = device;
			this.threads = new SmsThreadList(this);
		}
		internal void Reset()
		{
			threads.Reset();
		}

		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			// Sending is not possible here; any call throws NotSupportedException.
			throw new NotSupportedException();
		}

		internal void OnSmsNotification(SmsNotificationEventArgs e)
		{
			// Raises the event only when there is at least one subscriber.
			if(SmsNotification != null)
				SmsNotification(this, e);
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			// Empties the in-memory list with ListClear; nothing is written until the list is
			// saved.
			threads.ListClear();
			return new DummyAsyncTask(true, completed, userState);
		}
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch(purpose)
			{
			case PurposeOfPrepareSave.Save:
				return new DummyAsyncTask(true, completed, userState);
			case PurposeOfPrepareSave.Load:
				// Skips reloading when the threads are already synced, so repeated Load
				// preparations do not read the file again.
				if(threads.SyncState == SyncState.Synced)
					return new DummyAsyncTask(true, completed, userState);
				else
					return this.threads.Load(completed, userState);
			case PurposeOfPrepareSave.Overwrite:
				// Overwrite starts from an empty list, so the saved content replaces what was
				// there before.
				return this.ClearAll(completed, userState);
			}

			// Any PurposeOfPrepareSave value without a case here ends in this exception.
			throw new ArgumentOutOfRangeException("Purpose");
		}
		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}
		public BackupDevice Device
		{
			get { return this.device; }
		}

		public int SMSCount
		{
			get
			{
				int count = 0;

				// The stat count is filled in by SmsThreadList.OnStatLoaded; without it, every
				// thread's Items is walked, for example 2 threads with 3 and 4 messages give 7.
				if(threads.StatState == SyncState.Synced)
					count = threads.StatItem.Count;
				else
				{
					foreach(SmsThread thread in threads)
					{
						count += thread.Items.Count;
					}
				}

				return count;
			}
		}

		#region ISmsManager Members

		public event SmsNotificationEventHandler SmsNotification;

		ISmsThreadList ISmsManager.Threads
		{
			get { return this.threads; }
		}
		public SmsThreadList Threads
		{
			get { return this.threads; }
		}
		ISmsItemList ISmsManager.AllSms
		{
			get { return null; }
		}
		public SmsCapacitabilities Capacitabilities
		{
			get { return SMSManager.capacitabilities; }
		}

		#endregion
	}
}
