/*
 * Root of a notes backup, where Folders holds NoteFolderRecord entries with their notes.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class NotesContent
    {
        [Obfuscation]
        public NoteFolderRecord[] Folders;
    }
}
