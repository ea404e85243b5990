/*
 * Presents a backup device's call history as one call item list with clear and load preparation,
 * but no live call features: hang-up throws and incoming-call subscriptions are discarded.
 */
using System;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// バックアップデバイスの発受信履歴コレクションのクラスです。
	/// </summary>
	class CalllogManager : ICallManager
	{
		private BackupDevice device;
		private CallItemList callList;

		/// <summary>
		/// 発受信履歴コレクションのマネージャを使用して、CalllogManagerクラスの
		/// 新しいインスタンスを初期化します。
		/// </summary>
		public CalllogManager(BackupDevice device)
		{
			this.device = device;
			callList = new CallItemList(this);
		}

		#region ICallManager メンバ

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			// Clearing is wrapped in an AsyncTask with ClearWork as its work callback rather than
			// done in place.
			return new AsyncTask(new AsyncTaskWorkCallback(this.ClearWork), null, completed, userState);

		}

		/// <summary>
		/// Empties the list, marks it normal and increments its version; it always reports success.
		/// </summary>
		bool ClearWork(AsyncTask task, object userState)
		{
			this.callList.ListClear();
			this.callList.SyncState = SyncState.Normal;
			this.callList.IncVersion();
			return true;
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch( purpose )
			{
				case PurposeOfPrepareSave.Download:
					return new DummyAsyncTask(true, completed, userState);

				case PurposeOfPrepareSave.LoadRef:
					// Here the list's own sync state decides: only Normal skips reloading the call
					// list.
					if( this.callList.SyncState == SyncState.Normal )
					{
						return new DummyAsyncTask(true, completed, userState);
					}
					else
					{
						return this.callList.Load(completed, userState);
					}
				case PurposeOfPrepareSave.ClearAll:
					return this.ClearAll(completed, userState);

				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}


		public BackupDevice Device
		{
			get { return this.device; }
		}

		public ICallItemList CallLog
		{
			get { return this.callList; }
		}

		public IAsyncTask Hangup(SyncCompletedHandler completed)
		{
			throw new NotSupportedException();
		}

		public event CallInEventHandler CallInNotification
		{
			// Empty accessors: added handlers are not kept, so the event never reaches
			// subscribers.
			add { }
			remove { }
		}

		public CallCapacitabilities Capacitabilities
		{
			get { return CallCapacitabilities.CallLog; }
		}

		#endregion
	}
}
