/*
 * Audio item bound to a MusicManager, from which it takes the device's file manager and, at
 * construction, a storage medium derived from the item's path.
 */
using System;

namespace ZALRELIN.Device.Backup {

    internal class Music : PlayableMedia<Serialization.AudioRecord>, IAudio {

        /// <summary>
        /// Used when loading: the record is assigned after the default base constructor runs rather
        /// than being passed to it.
        /// </summary>
        public Music(MusicManager owner, Serialization.AudioRecord record) {
            this.owner = owner;
            Record = record;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        public Music(MusicManager owner, long id, String fullName, MediaCategoryType category)
            : base(fullName, category) {
            this.owner = owner;
            this.Id = id;
            this.MediaType = MediaType.Audio;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        private MusicManager owner;

        public override FileManager FileManager {
            get { return owner.Device.FileManager; }
        }

    }
}
