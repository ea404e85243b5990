/*
 * Alarm manager for a backup device. It owns the AlarmClockList and exposes it as Alarms.
 * PrepareSave loads the list for reading, does nothing for edits, and empties the list before a
 * put. Statistics are passed through to the list. Clearing runs inside the completion handler of a
 * DummyAsyncTask rather than as soon as ClearAll is called.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    internal class AlarmClockManager : IAlarmClockManager
    {
        private BackupDevice device;
        private AlarmClockList items;

        public AlarmClockManager(BackupDevice device)
        {
            this.device = device;
            items = new AlarmClockList(this);
        }

        #region IAlarmClockManager 成员

        public BackupDevice Device
        {
            get { return device; }
        }

        #endregion

        #region IMobileResManager 成员

        /// <summary>
        /// OnClear is combined before the caller's callback, so when the task invokes its handler
        /// the list is already empty by the time the caller's code runs.
        /// </summary>
        public IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            return new DummyAsyncTask(true, new SyncCompletedHandler(OnClear) + callback, userState);
        }

        /// <summary>
        /// Setting FullRead keeps a later GetItems from reloading the old plist into the cleared
        /// list.
        /// </summary>
        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            this.items.ListClear();
            this.items.SyncState = SyncState.FullRead;
            this.items.IncVersion();
        }

        #endregion

        #region IMobilePrepareSaveSync 成员

        /// <summary>
        /// GetItems skips loading when the list is already FullRead. PutItems goes through
        /// ClearAll. Unknown purposes throw ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
                case PurposeOfPrepareSave.EditItem:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.GetItems:
                    if (this.items.SyncState == SyncState.FullRead)
                        return new DummyAsyncTask(true, completed, userState);
                    return items.Load(completed, userState);
                case PurposeOfPrepareSave.PutItems:
                    return this.ClearAll(completed, userState);
            }
        }
        /// <summary>
        /// Returns null, not a task.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IMobileStatistics 成员

        public IStatItem StatItem
        {
            get { return items.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return items.LoadStat(completed, userState);
        }

        #endregion

        #region IAlarmClockManager 成员

        public IAlarmClockList Alarms
        {
            get { return items; }
        }

        #endregion
    }
}
