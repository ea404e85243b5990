/*
 * Root of a photo backup, where each PhotoFolderRecord in Folders carries its photos.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class PhotoContent
    {
        [Obfuscation]
        public PhotoFolderRecord[] Folders;
    }
}
