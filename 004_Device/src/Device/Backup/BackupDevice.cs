/*
 * Presents a backup archive as a mobile device. One Connection, built from a path and password or
 * from an ArchiveInfo, carries the archive, and each supported manager is created on first access,
 * handed this device and cached in its field. Connect blocks on the connection's task, while
 * Dispose releases the file manager, if one was created, and then the connection. The media,
 * WhatsApp and app list managers throw NotSupportedException, and the daemon manager and
 * screenshot return null, so callers must handle both.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using ZALRELIN.Device;
using WUL.Zip;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup.Archive;


namespace ZALRELIN.Device.Backup
{
    using ZALRELIN.Device.Backup.Serialization;
    using ZALRELIN.Device.Backup;
    using ZALRELIN.Device.Backup.Archive;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.Base.Utility;
    using System.Drawing;

    class BackupDevice : IMobileDevice
    {
        private Connection connection;
        private DeviceInfo deviceInfo;
        private BackupStatistics statistics;
        private StorageSpaceInfos storageSpaceInfos;
        private FileManager fileManager;

        private PhotoManager photoManager;
        private VideoManager videoManager;
        private AppManager appManager;

        private CalllogManager callLogManager;
        private ContactManager contactManager;
        private SMSManager smsManager;
        private MusicManager musicManager;

        private CalendarManager calendarManager;
        private RingtoneManager ringtoneManager;
        private NotesManager notesManager;
        private BookmarkManager bookmarkManager;
        private RecordingManager voiceMemoManager;
        private VoicemailManager voicemailManager;
        private ReminderManager reminderManager;
        private AppDocumentManager appDocumentManager;

        private BrowserHistoryManager browserHistoryManager;
        private AlarmClockManager alarmClockManager;
        private BlockedListManager blockedListManager;
        private WeChatManager wechatManager;
        private DeviceSettingManager settingManager;

        public BackupDevice(string path, string password, BackupRestoreMode mode)
        {
            // The connection receives this device together with the archive path, password and
            // mode; the archive and device info are reached through it.
            this.connection = new Connection(this, path, password, mode);
        }

        public BackupDevice(ArchiveInfo archiveInfo, BackupRestoreMode mode)
        {
            this.connection = new Connection(this, archiveInfo, mode);
        }
        /// <summary>
        /// The finalizer passes false, so no managed member is touched during finalization.
        /// </summary>
        ~BackupDevice()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer is suppressed, as its work is already done.
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a file manager that was actually created is disposed; the other cached
                // managers are left as they are.
                if (fileManager != null) fileManager.Dispose();
                this.connection.Dispose();
            }
        }

        #region IDevice 成员
        public bool Connect()
        {
            // Asks for the Connected status with a zero handle, no options and no callback, then
            // blocks on WaitDone and returns its result as the connect outcome.
            return connection.BeginConnect(DeviceConnectionToStatus.Connected, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone();
        }

        public void DisConnect()
        {
            connection.DisConnect(null, null);
        }
        public Bitmap GetScreenshot()
        {
            // No screenshot is produced for a backup; callers get null.
            return null;
        }

        /// <summary>
        /// Reports storage as present regardless of the archive.
        /// </summary>
        public bool IsStorageExists { get { return true; } }

        /// <summary>
        /// Explicit interface member returning the same connection as the public typed property.
        /// </summary>
        IDeviceConnection IMobileDevice.Connection
        {
            get { return connection; }
        }

        public Connection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Wraps the connection's device info once and reuses the wrapper; Capacitabilities reads
        /// it on every call.
        /// </summary>
        public DeviceInfo DeviceInfo { get { if (this.deviceInfo == null) this.deviceInfo = new DeviceInfo(this, this.connection.DeviceInfo); return this.deviceInfo; } }

        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get { return this.DeviceInfo; }
        }

        public IDaemonManager DaemonManager
        {
            // No daemon manager exists for this device; callers get null.
            get { return null; }
        }

        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                // Full system management and full browsing are granted to every backup.
                DeviceCapacitabilities cap = DeviceCapacitabilities.AppFullSystemManagement | DeviceCapacitabilities.AppFullBrowse;
                // Partial browse and full operation are added for any non-iOS platform or for iOS
                // below major version 13: an iOS 12 backup gets all four flags, an iOS 13 backup
                // only the first two. The second half of the test only decides the iOS case.
                if (this.DeviceInfo.OSPlatform != MobilePlatformID.IOS || (this.DeviceInfo.OSPlatform == MobilePlatformID.IOS && this.DeviceInfo.OSVersionCode.Major < 13))
                {
                    cap |= DeviceCapacitabilities.AppPartialBrowse;
                    cap |= DeviceCapacitabilities.AppFullOperation;
                }
                return cap;
            }
        }


        public DeviceSettingManager Settings
        {
            // Created on first use and kept for the device's lifetime, like the other managers
            // below.
            get { if(settingManager==null) settingManager=new DeviceSettingManager(this);return settingManager; }
        }


        IDeviceSettings IMobileDevice.Settings
        {
            get { return Settings; }
        }

        #endregion
        #region Stat
        public IDataStatistics Statistics
        {
            get
            {
                if (this.statistics == null) this.statistics = new BackupStatistics(this);
                return this.statistics;
            }
        }
        public IStorageSpaceInfos StorageInfos
        {
            // Storage space info is built over this device on first request.
            get { if (this.storageSpaceInfos == null) this.storageSpaceInfos = new StorageSpaceInfos(this); return this.storageSpaceInfos; }
        }
        internal FileManager FileManager
        {
            // Internal typed access used by the managers, for example the blocked list's plist
            // load and save; the interface member below returns the same instance.
            get { if (this.fileManager == null) this.fileManager = new FileManager(this); return this.fileManager; }
        }

        IFileManager IMobileDevice.FileManager
        {
            get { return this.FileManager; }
        }
        #endregion

        #region DataItem Manager
        public IContactManager ContactManager
        {
            get { if (this.contactManager == null) this.contactManager = new ContactManager(this); return this.contactManager; }
        }

        public ISmsManager SmsManager
        {
            get { if (this.smsManager == null) this.smsManager = new SMSManager(this); return this.smsManager; }
        }

        public IPhotoManager PhotoManager
        {
            get { if (this.photoManager == null) this.photoManager = new PhotoManager(this); return this.photoManager; }
        }

        public IMusicManager MusicManager
        {
            get { if (this.musicManager == null) this.musicManager = new MusicManager(this); return this.musicManager; }
        }

        public IVideoManager VideoManager
        {
            get { if (this.videoManager == null) this.videoManager = new VideoManager(this); return this.videoManager; }
        }

        public IAppManager AppManager
        {
            get { if (this.appManager == null) this.appManager = new AppManager(this); return appManager; }
        }

        public IMediaLibManager MediaManager
        {
            // Not available for a backup device; reading this property throws.
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region Document Manager
        public ICallManager CallManager
        {
            get { if (this.callLogManager == null) this.callLogManager = new CalllogManager(this); return this.callLogManager; }
        }

        public IBlockedListManager BlockedListManager
        {
            get { if (blockedListManager == null) blockedListManager = new BlockedListManager(this); return blockedListManager; }
        }
        public ICalendarManager CalendarManager
        {
            get { if (this.calendarManager == null) this.calendarManager = new CalendarManager(this); return this.calendarManager; }
        }

        public IRingtoneManager RingtoneManager
        {
            get { if (this.ringtoneManager == null) this.ringtoneManager = new RingtoneManager(this); return this.ringtoneManager; }
        }

        public INotesManager NotesManager
        {
            get { if (this.notesManager == null) this.notesManager = new NotesManager(this); return this.notesManager; }
        }

        public IBrowserMarkManager BrowserMarkManager
        {
            get { if (this.bookmarkManager == null) this.bookmarkManager = new BookmarkManager(this); return this.bookmarkManager; }
        }

        public IBrowserHistoryManager BrowserHistoryManager
        {
            get { if (this.browserHistoryManager == null) this.browserHistoryManager = new BrowserHistoryManager(this); return this.browserHistoryManager; }
        }

        public IRecordingManager RecordingManager
        {
            get { if (this.voiceMemoManager == null) this.voiceMemoManager = new RecordingManager(this); return this.voiceMemoManager; }
        }

        public IVoicemailManager VoicemailManager
        {
            get { if (this.voicemailManager == null) this.voicemailManager = new VoicemailManager(this); return this.voicemailManager; }
        }

        public IReminderManager ReminderManager
        {
            get { if (this.reminderManager == null) this.reminderManager = new ReminderManager(this); return this.reminderManager; }
        }
        public IAppDocumentManager AppDocumentManager
        {
            get { if (this.appDocumentManager == null) this.appDocumentManager = new AppDocumentManager(this); return appDocumentManager; }
        }

        public IWhatsappManager WhatsappManager
        {
            // WhatsApp data is not exposed from a backup and the getter throws
            // NotSupportedException, unlike WeChat, which has a manager.
            get { throw new NotSupportedException(); }
        }
        public IWeChatManager WeChatManager
        {
            get { if (this.wechatManager == null) wechatManager = new WeChatManager(this); return this.wechatManager; }
        }
        #endregion
        /// <summary>
        /// Passes through the archive held by the connection rather than keeping its own reference.
        /// </summary>
        internal ArchiveInfo Archive
        {
            get { return this.connection.Archive; }
        }

        public IAlarmClockManager AlarmManager
        {
            get { if (alarmClockManager == null) alarmClockManager = new AlarmClockManager(this); return alarmClockManager; }
        }


        public IAppListManager AppListManager
        {
            // App list access throws NotSupportedException for backups.
            get { throw new NotSupportedException(); }
        }
    }
}
