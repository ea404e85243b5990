/*
 * Root of a voicemail backup, where Voicemails holds one VoicemailRecord per message.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class VoicemailContent
    {
        [Obfuscation]
        public VoicemailRecord[] Voicemails;
    }
}
