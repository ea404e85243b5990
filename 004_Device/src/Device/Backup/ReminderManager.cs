using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
	class ReminderManager : IReminderManager
	{
		internal BackupDevice device;

		/// <summary>
		/// The manager's own state, kept apart from the list's; Load, OnLoaded and ClearAll set it.
		/// </summary>
		SyncState syncState;
		RemindersList remindersList;

		public ReminderManager(BackupDevice device)
		{
			this.device = device;
			remindersList = new RemindersList(this);
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			syncState = SyncState.Loading;
			// OnLoaded maps the load result to the manager state; the caller's handler is passed
			// along as well.
			MultiAsyncTask mat = new MultiAsyncTask(OnLoaded, completed, null, userState);
			mat.Add(remindersList.GetLoadTask(null, null));

			mat.Start();
			return mat;
		}
		void OnLoaded(object sender, SyncCompletedEventArgs e)
		{
			// Any result other than Success leaves the state NotSync.
			if(e.Result == SyncResult.Success)
				syncState = SyncState.Synced;
			else
				syncState = SyncState.NotSync;
		}

		public SyncState SyncState
		{
			get { return syncState; }
		}
		public int SyncVersion
		{
			get { return remindersList.SyncVersion; }
		}
		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.NeedsSyncItem | MobileSyncSupports.NewItemCanSave; }
		}
		/// <summary>
		/// Empties memory only. Marking both the list and the manager Synced makes
		/// PrepareSave(Load) skip a reload over the cleared list, and the version bump signals the
		/// change.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
		{
			remindersList.ListClear();
			remindersList.SyncState = SyncState.Synced;
			remindersList.IncVersion();
			syncState = SyncState.Synced;

			return new DummyAsyncTask(true, callback, userState);
		}
		/// <summary>
		/// Save needs no preparation, Load reloads only when not yet synced, and Overwrite clears
		/// first. Any other value throws.
		/// </summary>
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch(purpose)
			{
			case PurposeOfPrepareSave.Save:
				return new DummyAsyncTask(true, completed, userState);
			case PurposeOfPrepareSave.Load:
				if(this.SyncState == SyncState.Synced)
					return new DummyAsyncTask(true, completed, userState);
				else
					return this.Load(completed, userState);
			case PurposeOfPrepareSave.Overwrite:
				return this.ClearAll(completed, userState);
			}

			throw new ArgumentOutOfRangeException("Purpose");
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// Returns no task at all.
			return null;
		}
		public IReminderList Reminders
		{
			get { return remindersList; }
		}
		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.SyncItem; }
		}
		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			// The list save runs as the only sub-task, so the caller's handler is tied to the
			// wrapping task.
			MultiAsyncTask mat = new MultiAsyncTask(completed, userState);
			mat.Add(remindersList.Save(null, null));
			mat.Start();
			return mat;
		}

		public IStatItem StatItem
		{
			get { return remindersList.StatItem; }
		}

		/// <summary>
		/// Stats come straight from the reminder list.
		/// </summary>
		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
		{
			return remindersList.LoadStat(completed, userState);
		}
	}
}
