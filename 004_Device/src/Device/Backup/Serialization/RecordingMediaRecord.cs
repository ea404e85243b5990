/*
 * A playable recording that also stores an int FolderId.
 */
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class RecordingMediaRecord : PlayableMediaRecord
    {
        [Obfuscation]
        public int FolderId;
    }
}
