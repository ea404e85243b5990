/*
 * Manages voicemails in a device backup. A manager owns a list stored in "Voicemails.list" through
 * the device's FileManager, and the items wrap records as playable audio. A new voicemail gets the
 * next id above the highest known one and a file name built from that id inside a "Voicemails"
 * folder under the card root. The manager also reports the accepted file extensions, audio encode
 * parameters and media capabilities.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup
{
    class VoicemailManager : IVoicemailManager
    {
        BackupDevice device;
        VoicemailList voicemailList;

        public VoicemailManager(BackupDevice device)
        {
            this.device = device;
            this.voicemailList = new VoicemailList(this);
        }

        /// <summary>
        /// Unlike an immediate clear, this wraps ClearWork in an AsyncTask. The list is emptied
        /// when that task executes the work.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(this.ClearWork), null, completed, userState);
        }

        /// <summary>
        /// Marks the list Loaded after emptying it, so a following PrepareSave with Save does not
        /// reload the file and bring the old voicemails back.
        /// </summary>
        private bool ClearWork(AsyncTask task, object userState)
        {
            this.voicemailList.ListClear();
            this.voicemailList.SyncState = SyncState.Loaded;
            this.voicemailList.IncVersion();

            return true;
        }
        #region IMobilePrepareSaveSync 成员

        /// <summary>
        /// Save loads only when the list is not yet Loaded, which keeps unsaved edits. ClearToSave
        /// goes through the asynchronous ClearAll. Unknown purposes throw.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.SyncEmptyData:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Save:
                    if (this.voicemailList.SyncState == SyncState.Loaded)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return voicemailList.Load(completed, userState);
                    }

                case PurposeOfPrepareSave.ClearToSave:
                    return ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IVoicemailManager 成员

        public BackupDevice Device
        {
            get
            {
                return this.device;
            }
        }

        public IVoicemailList Voicemails
        {
            get
            {
                return this.voicemailList;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        /// <summary>
        /// One shared static array, and the getter returns this same instance to every caller.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };

        #endregion

        #region IMediaCapacitability 成员

        /// <summary>
        /// Rebuilt on each read from the device's screen size, with audio as the media type and
        /// iPad as the platform id.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Audio, MobilePlatformID.iPad);
            }
        }
        /// <summary>
        /// A fixed set of flags: files can be added, enumerated, removed and renamed.
        /// </summary>
        public MediaCapacitability Capacitabilities
        {
            get
            {
                return (MediaCapacitability.AddFile |
                        MediaCapacitability.Enumerate |
                        MediaCapacitability.Remove |
                        MediaCapacitability.Rename);
            }
        }

        #endregion
    }

    class VoicemailList : ReadWriteSyncItemList<Voicemail, IVoicemail>, IVoicemailList
    {
        const string VoicemailListName = "Voicemails.list";

        VoicemailManager owner;

        /// <summary>
        /// Highest voicemail id seen by OnLoad or handed out by Add; it is raised with Math.Max
        /// while loading.
        /// </summary>
        long maxId;

        public VoicemailList(VoicemailManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            VoicemailContent content = new VoicemailContent();
            content.Voicemails = this.GetRecords<VoicemailRecord>();

            if (this.owner.Device.FileManager.SavePList(VoicemailListName, content))
            {
                AcceptChanges();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears first. A missing file and a file with no voicemail array both leave an empty list
        /// and report success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            base.ListClear();
            VoicemailContent content = owner.Device.FileManager.LoadPList<VoicemailContent>(VoicemailListName);

            if (content != null)
            {
                if (content.Voicemails != null)
                {
                    foreach (VoicemailRecord record in content.Voicemails)
                    {
                        Voicemail voicemail = new Voicemail(owner, record);
                        ListAdd(voicemail);
                        voicemail.AcceptChanges();
                        this.maxId = Math.Max(this.maxId, record.Id);
                    }
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// The caller's file name contributes only its extension. For example, with maxId at 4 and
        /// a name ending in ".amr", the stored name is built from "5" and that extension and is
        /// placed in the Voicemails folder under the card root. The same incremented value becomes
        /// the item's Id.
        /// </summary>
        public IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state)
        {
            fileName = UnixPath.CombineExtension((++this.maxId).ToString(), UnixPath.GetExtensionWithoutDot(fileName));
            string fullFilename = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, "Voicemails", fileName);
            Voicemail voicemail = new Voicemail(owner, fullFilename, number, time, duration, state);
            voicemail.Id = this.maxId;
            this.Add(voicemail);
            return voicemail;
        }

        /// <summary>
        /// Uses object.Equals on the boxed values, so an id boxed as a different numeric type from
        /// Id does not match. Returns null when nothing matches.
        /// </summary>
        public IVoicemail Find(object id)
        {
            foreach (IVoicemail item in this)
            {
                if (object.Equals(item.Id, id))
                {
                    return item;
                }
            }
            return null;
        }
    }

    class Voicemail : PlayableMedia<VoicemailRecord>, IVoicemail
    {
        VoicemailManager owner;

        /// <summary>
        /// On load, the title is taken from the record's Name.
        /// </summary>
        public Voicemail(VoicemailManager owner, VoicemailRecord record)
            : base(record)
        {
            this.owner = owner;
            this.Record.Title = record.Name;
        }

        /// <summary>
        /// A new voicemail uses the caller's number as its Number, Name and Title, records the time
        /// as AddedTime, and is typed as audio.
        /// </summary>
        public Voicemail(VoicemailManager owner, string fileName, string number, DateTime time, double duration, VoicemailState state)
            : base(fileName, MediaCategoryType.Voicemail)
        {
            this.owner = owner;
            this.Record.Number = number;
            this.Record.Name = number;
            this.Record.Title = number;
            this.Record.AddedTime = time;
            this.Record.Duration = duration;
            this.Record.State = state;
            this.MediaType = MediaType.Audio;
        }

        /// <summary>
        /// Copies the voicemail fields, including modified time, only when the source implements
        /// IVoicemail. This runs after the base media fields are copied.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            if (source is IVoicemail)
            {
                IVoicemail v = (IVoicemail)source;
                this.Number = v.Number;
                this.Name = v.Name;
                this.State = v.State;
                this.Duration = v.Duration;
                this.AddedTime = v.AddedTime;
                this.ModifiedTime = v.ModifiedTime;
            }
        }

        public override FileManager FileManager
        {
            get
            {
                return this.owner.Device.FileManager;
            }
        }

        #region IVoicemail 成员

        public string Name
        {
            get
            {
                return Record.Name;
            }
            set
            {
                Record.Name = value;
            }
        }

        public string Number
        {
            get
            {
                return Record.Number;
            }
            set
            {
                Record.Number = value;
            }
        }

        public VoicemailState State
        {
            get
            {
                return Record.State;
            }
            set
            {
                Record.State = value;
            }
        }

        #endregion
    }
}
