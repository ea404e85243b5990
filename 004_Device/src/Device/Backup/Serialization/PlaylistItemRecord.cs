/*
 * One playlist entry that points at a media item by MediaId, with Order left out of the XML when
 * it is 0.
 */
using System.ComponentModel;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class PlaylistItemRecord : DataRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public long MediaId;
        [Obfuscation, DefaultValue(0)]
        public int Order;
    }
}
