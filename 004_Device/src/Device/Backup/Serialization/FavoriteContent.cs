/*
 * Root of a favorites backup, where each FavoriteFolderRecord in Folders carries its own items.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class FavoriteContent
    {
        [Obfuscation]
        public FavoriteFolderRecord[] Folders;
    }
}
