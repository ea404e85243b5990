/*
 * Represents one audio recording of a backup device as playable media over a record. It reaches
 * file access through its RecordingManager and finds the storage medium that holds it from the
 * device's storage list and the item's path.
 */
using System.IO;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class RecordingMedia : PlayableMedia<RecordingMediaRecord>, IRecordingMedia
    {
        RecordingManager owner;

        /// <summary>
        /// Record is set before StoreMedium is computed so that Path is read from the loaded
        /// record.
        /// </summary>
        public RecordingMedia(RecordingManager owner, RecordingMediaRecord record)
        {
            this.owner = owner;
            this.Record = record;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        /// <summary>
        /// Builds a new recording from a full name and category, forces the media type to audio,
        /// and then resolves the storage medium from the path.
        /// </summary>
        public RecordingMedia(RecordingManager owner, long id, string fullName, MediaCategoryType category)
            : base(fullName, category)
        {
            this.owner = owner;
            this.Id = id;
            this.MediaType = MediaType.Audio;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        public override void Assign(object source)
        {
            base.Assign(source);
        }

        public override FileManager FileManager
        {
            get 
            {
                return this.owner.Device.FileManager;
            }
        }

        public int FolderId
        {
            get
            {
                return this.Record.FolderId;
            }
            set
            {
                this.Record.FolderId = value;
            }
        }
    }
}
