/*
 * Root of a video backup, where each VideoFolderRecord in Folders carries its videos.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class VideoContent
    {
        [Obfuscation]
        public VideoFolderRecord[] Folders;
    }
}
