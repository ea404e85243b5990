/*
 * A media-library folder of videos that adds only its VideoRecord items.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class VideoFolderRecord : MediaFolderRecord
    {
        [Obfuscation]
        public VideoRecord[] Items;
    }
}
