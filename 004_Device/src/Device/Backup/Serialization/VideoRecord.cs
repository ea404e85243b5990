/*
 * A playable video that adds a System.Drawing.Size Resolution.
 */
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Backup.Serialization
{
    class VideoRecord : PlayableMediaRecord
    {
        [Obfuscation]
        public System.Drawing.Size Resolution;
    }
}
