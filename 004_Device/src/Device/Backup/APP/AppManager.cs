/*
 * Application manager for a backup device. It owns the AppItemList and exposes it as Applications,
 * and app items reach device storage through its Device property. For each purpose, PrepareSave
 * either does nothing, loads the list from storage, or empties the list before new items are put.
 * The capability members describe which package files the backup accepts.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Misc;

namespace ZALRELIN.Device.Backup
{
    internal class AppManager : IAppManager
    {
        private BackupDevice device;
        private AppItemList appItemList;

        public AppManager(BackupDevice device)
        {
            this.device = device;
            appItemList = new AppItemList(this);
        }

        #region IMobileResManager 成员

        /// <summary>
        /// The list is cleared at once. Marking it FullRead stops the next GetItems from reloading
        /// old entries from the plist, and IncVersion bumps the list's version.
        /// </summary>
        public IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            appItemList.ListClear();
            appItemList.SyncState = SyncState.FullRead;
            appItemList.IncVersion();
            return new DummyAsyncTask(true, callback, userState);
        }
        #endregion
        #region IMobilePrepareSaveSync 成员

        /// <summary>
        /// EditItem needs no preparation. GetItems loads only when the list is not already fully
        /// read. PutItems starts from an empty list. Any other purpose throws
        /// ArgumentOutOfRangeException.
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
                    if (this.appItemList.SyncState == SyncState.FullRead)
                        return new DummyAsyncTask(true, completed, userState);
                    return appItemList.Load(completed, userState);
                case PurposeOfPrepareSave.PutItems:
                    return this.ClearAll(completed, userState);
            }
        }

        /// <summary>
        /// Returns null instead of a task, so callers must handle a null result.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IAppListTrans 成员

        /// <summary>
        /// Transferring the app list to another device throws NotSupportedException.
        /// </summary>
        public IAsyncTask TransferAppList(IMobileDevice destDevice, List<IDeviceAppItem> srcAppList, SyncAppListHandle callbackFailedHandle, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IAppManager 成员

        public BackupDevice Device
        {
            get { return device; }
        }

        public IAppItemList Applications
        {
            get { return appItemList; }
        }

        public bool IsAllowUnMarketInstall
        {
            get { return true; }
        }

        #endregion

        #region IMediaCapacitability 成员

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        /// <summary>
        /// Every read of SupportFileExtensions returns this same static array instance, so a change
        /// to it affects all callers.
        /// </summary>
        private static readonly string[] supportFileExtensions = new string[] { "*", "ipa", "apk" };

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.UnLimitedEncode | MediaCapacitability.NeedAppendSuffix | MediaCapacitability.NeedConvertWP7File; }
        }
        #endregion
    }
}
