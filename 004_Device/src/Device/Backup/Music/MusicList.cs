/*
 * Audio list keyed by a 64-bit id that grows with each add; a file name given without a directory
 * is placed under the card's Music folder.
 */
using System;

namespace ZALRELIN.Device.Backup {
    internal class MusicList : ObjectKeyMediaList<Music, IAudio>, IAudioList {
        private const String musicFolder = "Music";
        MusicManager owner;
        internal MusicList(MusicManager owner) {
            this.owner = owner;
        }

        /// <summary>
        /// Highest id seen so far, raised by OnAddItem for loaded items so that new ids continue
        /// after them.
        /// </summary>
        private long maxId = 0;

        protected override void OnAddItem(Music item) {
            base.OnAddItem(item);
            if(item.Record.Id > maxId)
                maxId = item.Record.Id;
        }

        public IAudio Add(String destFileName) {
            return Add(destFileName, MediaCategoryType.Music);
        }

        /// <summary>
        /// Example: with maxId 7, Add("a.mp3") combines the card's root path with "Music/a.mp3"
        /// after replacing invalid file-name characters, and the item gets id 8. A name that has a
        /// directory keeps its path, with invalid path characters replaced by spaces.
        /// </summary>
        public IAudio Add(String destFileName, MediaCategoryType category) {
            String fullPath;
            if(String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
                fullPath = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(musicFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            else
                fullPath = PathUtils.ReplacePathInvalidChars(destFileName, ' ');
            Music audio = new Music(this.owner, ++maxId, fullPath, category);
            this.Add(audio);
            return audio;
        }

        public long TotalSize {
            get {
                long ret = 0;
                foreach(IAudio item in this) {
                    ret += item.Size;
                }
                return ret;
            }
        }
    }


}
