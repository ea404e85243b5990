/*
 * Root of a sound-settings backup, holding a single SoundSettingRecord rather than an array.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class SoundSettingContent
    {
        [Obfuscation]
        public SoundSettingRecord SoundSetting;
    }
}
