/*
 * Holds one device's sound preferences in a SoundSettingRecord and stores them in a property-list
 * file through the device's FileManager. Load and Save wrap private workers in AsyncTasks: the
 * load worker passes the file's record to Load(SoundSettingRecord), which copies the fields into
 * the existing record and marks the state Archive, and the save worker writes that record back.
 * The properties read and write the record directly, so Assign and the property setters change
 * what the next save writes. MarkDirted sets the Dirted state, which a later load or the SyncState
 * setter replaces.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Mobile SoundSetting Manager
    /// </summary>
    internal class SoundSettingManager : ISoundSetting, IMobileReadSync, IMobileWriteSync
    {
        #region construct members

        public SoundSettingManager(BackupDevice device)
        {
            this.device = device;
            // The record is created once here and never replaced; loading copies into it, so a
            // reference obtained from GetRecord stays current.
            this.record = new SoundSettingRecord();
        }
        #endregion

        #region various mark changed

        /// <summary>
        /// Changes only the state; the record and the version are untouched.
        /// </summary>
        public void MarkDirted()
        {
            this.syncState = SyncState.Dirted;
        }
        #endregion

        #region ISoundSetting Members
        #region public ISoundSetting Members

        public virtual void Assign(object source)
        {
            // Copies fourteen settings through the property setters, ten ringtone names and four
            // sound flags. RingerVolume and MediaVolume are not copied, the sync state is not
            // changed, and a source that is not an ISoundSetting leaves everything as it was.
            ISoundSetting setting = source as ISoundSetting;
            if (setting != null)
            {
                this.CallRingtone = setting.CallRingtone;
                this.SmsRingtone = setting.SmsRingtone;
                this.NewmailRingtone = setting.NewmailRingtone;
                this.VoicemailRingtone = setting.VoicemailRingtone;
                this.SentMailRingtone = setting.SentMailRingtone;
                this.SentTweetRingtone = setting.SentTweetRingtone;
                this.CalendarAlartRingtone = setting.CalendarAlartRingtone;
                this.ReminderAlertRingtone = setting.ReminderAlertRingtone;
                this.FacebookPostRingtone = setting.FacebookPostRingtone;
                this.AirDropRingtone = setting.AirDropRingtone;
                this.SilentVibrate = setting.SilentVibrate;
                this.RingVibrate = setting.RingVibrate;
                this.LockSound = setting.LockSound;
                this.KeyboardSound = setting.KeyboardSound;
     
            }
        }
        #endregion

        #region Local load and save

        public void Load(SoundSettingRecord newRecord)
        {
            // A null record skips the copy but the state is still set to Archive, so an empty load
            // counts as loaded.
            if (newRecord != null)
            {
                this.record.CallRingtone = newRecord.CallRingtone;
                this.record.SmsRingtone = newRecord.SmsRingtone;
                this.record.NewmailRingtone = newRecord.NewmailRingtone;
                this.record.VoicemailRingtone = newRecord.VoicemailRingtone;
                this.record.SentMailRingtone = newRecord.SentMailRingtone;
                this.record.SentTweetRingtone = newRecord.SentTweetRingtone;
                this.record.CalendarAlartRingtone = newRecord.CalendarAlartRingtone;
                this.record.ReminderAlertRingtone = newRecord.ReminderAlertRingtone;
                this.record.FacebookPostRingtone = newRecord.FacebookPostRingtone;
                this.record.AirDropRingtone = newRecord.AirDropRingtone;
                this.record.SilentVibrate = newRecord.SilentVibrate;
                this.record.RingVibrate = newRecord.RingVibrate;
                this.record.LockSound = newRecord.LockSound;
                this.record.KeyboardSound = newRecord.KeyboardSound;
                
            }
            this.syncState = SyncState.Archive;
        }

        public SoundSettingRecord GetRecord()
        {
            // Returns the live record, not a copy; changes made through it show up in the
            // properties and in the next save.
            return this.record;
        }
        #endregion
        #endregion

        #region ISoundSetting Members

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Starts the load task with ExpectTaskState.Async and returns whatever Start returns,
            // whereas Save starts its task and returns the task itself.
            return GetLoadTask(completed, userState).Start(ExpectTaskState.Async);
        }

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // Builds the load task without starting it; Load is what starts it.
            return AsyncTask.NewTask(String.Empty, new AsyncTaskFunc(LoadWorker),
                completed, userState);
        }

        private bool LoadWorker(AsyncTask task)
        {
            // When LoadPList returns null, Load(SoundSettingRecord) is not called, so neither the
            // record nor the state changes. The worker returns true in both cases.
            SoundSettingContent soundSettingContent = device.FileManager.LoadPList<SoundSettingContent>(SoundSettingFileName);
            if(soundSettingContent != null)
            {
                // Only the SoundSetting member of the loaded content is used.
                this.Load(soundSettingContent.SoundSetting);
            }
            return true;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);

            task.Start();

            return task;
        }

        internal AsyncTask GetSaveTask(SyncCompletedHandler completed, object userState)
        {
            // Builds the save task without starting it; Save is what starts it.
            return AsyncTask.NewTask(String.Empty, new AsyncTaskFunc(SaveWorker),
                completed, userState);
        }

        /// <summary>
        /// Returns the result of SavePList, so a failed write makes the task report failure; the
        /// sync state is not updated on either outcome.
        /// </summary>
        private bool SaveWorker(AsyncTask task)
        {
            SoundSettingContent content = new SoundSettingContent();
            // The content references the live record rather than a copy, so the values written are
            // those present when the worker runs.
            content.SoundSetting = this.record;

            return device.FileManager.SavePList(SoundSettingFileName, content);
        }

        #endregion

        #region IMobileSync Members

        /// <summary>
        /// The owning device, whose FileManager both workers use.
        /// </summary>
        public BackupDevice Device
        {
            get { return this.device; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            // The public setter lets callers set any state directly, including the Archive and
            // Dirted states otherwise set by Load and MarkDirted.
            set { this.syncState = value; }
        }

        public int SyncVersion
        {
            // Nothing in this class changes the version, so it stays at the int default of 0.
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            // Reports both directions, matching IMobileReadSync and IMobileWriteSync.
            get { return MobileSyncSupports.Both; }
        }

        #endregion

        public MobileSyncMethods SupportSyncMethods
        {
            // Whole-record overwrite is the only sync method offered.
            get { return MobileSyncMethods.Overwrite; }
        }

        #region ISoundSetting Members

        public string NewmailRingtone
        {
            get
            {
                // Every record-backed property below checks the record for null. Ringtone getters
                // then fall back to an empty string, flag getters fall back to true, and setters
                // drop the value.
                if(this.record != null)
                {
                    return this.record.NewmailRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.NewmailRingtone = value;
                }  
            }
        }

        public string CallRingtone
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.CallRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.CallRingtone = value;
                }
            }
        }

        public string SmsRingtone
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.SmsRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.SmsRingtone = value;
                }
            }
        }

        /// <summary>
        /// The voicemail, sent mail, calendar, reminder, tweet, Facebook and AirDrop ringtones
        /// follow the same pass-through pattern, each mapping onto the record field of the same
        /// name.
        /// </summary>
        public string VoicemailRingtone
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.VoicemailRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.VoicemailRingtone = value;
                }
            }
        }

        public string SentMailRingtone
        {
            get
            {
                if (this.record != null)
                {
                    return this.record.SentMailRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if (this.record != null)
                {
                    this.record.SentMailRingtone = value;
                }
            }
        }

        public string CalendarAlartRingtone
        {
            get
            {
                if (this.record != null)
                {
                    return this.record.CalendarAlartRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if (this.record != null)
                {
                    this.record.CalendarAlartRingtone = value;
                }
            }
        }

        public string ReminderAlertRingtone
        {
            get
            {
                if (this.record != null)
                {
                    return this.record.ReminderAlertRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if (this.record != null)
                {
                    this.record.ReminderAlertRingtone = value;
                }
            }
        }

        public string SentTweetRingtone
        {
            get
            {
                if (this.record != null)
                {
                    return this.record.SentTweetRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if (this.record != null)
                {
                    this.record.SentTweetRingtone = value;
                }
            }
        }

        public string FacebookPostRingtone
        {
            get
            {
                if (this.record != null)
                {
                    return this.record.FacebookPostRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if (this.record != null)
                {
                    this.record.FacebookPostRingtone = value;
                }
            }
        }

        public string AirDropRingtone
        {
            get
            {
                if (this.record != null)
                {
                    return this.record.AirDropRingtone;
                }
                else
                {
                    return String.Empty;
                }
            }

            set
            {
                if (this.record != null)
                {
                    this.record.AirDropRingtone = value;
                }
            }
        }

        public int RingerVolume
        {
            // The two volume levels are auto-properties held only on this object. They are not in
            // the record, so Load, Save and Assign do not carry them.
            get;
            set;
        }

        public int MediaVolume
        {
            get;
            set;
        }

        public bool SilentVibrate
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.SilentVibrate;
                }
                else
                {
                    // A missing record reads as vibrate enabled, the same fallback the other flag
                    // getters use.
                    return true;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.SilentVibrate = value;
                }
            }
        }

        public bool RingVibrate
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.RingVibrate;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.RingVibrate = value;
                }
            }
        }

        /// <summary>
        /// LockSound and KeyboardSound, like the vibrate flags, are stored in the record and copied
        /// by both Assign and Load.
        /// </summary>
        public bool LockSound
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.LockSound;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.LockSound = value;
                }
            }
        }

        public bool KeyboardSound
        {
            get
            {
                if(this.record != null)
                {
                    return this.record.KeyboardSound;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                if(this.record != null)
                {
                    this.record.KeyboardSound = value;
                }
            }
        }
        #endregion

        #region field members

        /// <summary>
        /// Both workers use this name, so a load reads what a save wrote.
        /// </summary>
        private const string SoundSettingFileName = "SoundsSetting.list";   

        // private fields
        private BackupDevice device;
        private SoundSettingRecord record;
        /// <summary>
        /// Holds the enum default until MarkDirted, a load or the setter changes it.
        /// </summary>
        private SyncState syncState;
        private int syncVersion;
        #endregion
    }
}
