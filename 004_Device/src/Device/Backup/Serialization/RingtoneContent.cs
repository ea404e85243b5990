/*
 * Root of a ringtone backup, where Ringtones holds one RingtoneRecord per tone.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class RingtoneContent
    {
        [Obfuscation]
        public RingtoneRecord[] Ringtones;
    }
}
