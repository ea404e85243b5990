/*
 * A media-library folder of photos that adds only the PhotoRecord items it contains.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class PhotoFolderRecord : MediaFolderRecord
    {
        [Obfuscation]
        public PhotoRecord[] Items;
    }
}
