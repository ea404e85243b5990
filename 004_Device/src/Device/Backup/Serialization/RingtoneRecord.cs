/*
 * A playable ringtone that adds a string UID and a RingtoneType to PlayableMediaRecord.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class RingtoneRecord : PlayableMediaRecord
    {
        [Obfuscation]
        public string UID;
        [Obfuscation]
        public RingtoneType Type;
    }
}
