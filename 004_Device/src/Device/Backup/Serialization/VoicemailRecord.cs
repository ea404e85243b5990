/*
 * A playable voicemail that adds a name, a number and a VoicemailState.
 */
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class VoicemailRecord : PlayableMediaRecord
    {
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string Number;
        [Obfuscation]
        public VoicemailState State;
    }
}
