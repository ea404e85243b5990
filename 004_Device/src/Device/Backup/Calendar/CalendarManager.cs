/*
 * Manages a backup device's calendars and calendar events as two lists that are loaded, saved and
 * cleared together, with one sync state for both. Load and Save combine the two lists' tasks into
 * one MultiAsyncTask; Load sets the state to in progress and OnLoaded sets it to normal or error.
 * PrepareSave picks the work for each purpose, reusing Load and ClearAll.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// バックアップデバイスのカレンダー管理コレクションのクラスです。
	/// </summary>
	class CalendarManager : ICalendarManager
	{
		private BackupDevice device;
		private SyncState syncState;
		private CalendarList calendarList;
		private CalendarEventList calendarEventList;

		public CalendarManager(BackupDevice device)
		{
			this.device = device;
			this.calendarList = new CalendarList(this);
			this.calendarEventList = new CalendarEventList(this);
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			this.syncState = SyncState.InProgress;
			MultiAsyncTask multiTask = new MultiAsyncTask(this.OnLoaded, completed, null, userState);
			multiTask.Add(this.calendarList.GetLoadTask(null, null));
			multiTask.Add(this.calendarEventList.GetLoadTask(null, null));

			multiTask.Start();
			return multiTask;
		}


		/// <summary>
		/// Any result other than Success leaves the manager in the Error state, so the next LoadRef
		/// preparation loads again.
		/// </summary>
		void OnLoaded(object sender, SyncCompletedEventArgs e)
		{
			if( e.Result == SyncResult.Success )
				this.syncState = SyncState.Normal;
			else
			this.syncState = SyncState.Error;

		}

		#region ICalendarManager メンバ

		public BackupDevice Device
		{
			get { return this.device; }
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
		}

		public int SyncVersion
		{
			// The sum of both lists' versions, so a version change in either list changes it;
			// ClearAll calls IncVersion on both.
			get { return this.calendarList.SyncVersion + this.calendarEventList.SyncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.LoadAndSave; }
		}

		public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
		{
			// Both lists are cleared, marked normal and given a new version before returning, so
			// the work is done synchronously and the returned DummyAsyncTask is built with a true
			// result.
			this.calendarList.ListClear();
			this.calendarList.SyncState = SyncState.Normal;
			this.calendarList.IncVersion();

			this.calendarEventList.ListClear();
			this.calendarEventList.SyncState = SyncState.Normal;
			this.calendarEventList.IncVersion();

			this.syncState = SyncState.Normal;
			return new DummyAsyncTask(true, callback, userState);
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose,
			SyncCompletedHandler completed, object userState)
		{
			switch( purpose )
			{
				// A download needs no preparation here.
				case PurposeOfPrepareSave.Download:
					return new DummyAsyncTask(true, completed, userState);

				case PurposeOfPrepareSave.LoadRef:
					// Data already in the Normal state is reused; any other state, including Error
					// after a failed load, triggers a full Load.
					if( this.SyncState == SyncState.Normal )
					{
						return new DummyAsyncTask(true, completed, userState);
					}
					else
					{
						return this.Load(completed, userState);
					}
				case PurposeOfPrepareSave.ClearAll:
					return this.ClearAll(completed, userState);

				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose,
			SyncCompletedHandler completed, object userState)
		{
			// No save check is done; callers get null rather than a task.
			return null;
		}


		#region ICalendarManager メンバ

		public ICalendarList Calendars
		{
			get { return this.calendarList; }
		}

		public ICalendarEventList Events
		{
			get { return this.calendarEventList; }
		}
		#endregion

		#region IMobileResManager メンバ

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.List; }
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			MultiAsyncTask multiTask = new MultiAsyncTask(completed, userState);

			multiTask.Add(this.calendarList.Save(null, null));
			multiTask.Add(this.calendarEventList.Save(null, null));

			multiTask.Start();
			return multiTask;
		}
		#endregion

		#region ICalendarManager メンバ


		public IStatItem StatItem
		{
			// Statistics come from the event list only; calendars are not counted.
			get { return this.calendarEventList.StatItem; }
		}

		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
		{
			return this.calendarEventList.LoadStat(completed, userState);
		}
		#endregion

		#endregion


	}
}
