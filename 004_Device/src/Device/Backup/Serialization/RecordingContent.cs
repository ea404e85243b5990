/*
 * Root of a recordings backup, where Recordings holds one RecordingMediaRecord per recording.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class RecordingContent
    {
        [Obfuscation]
        public RecordingMediaRecord[] Recordings;
    }
}
