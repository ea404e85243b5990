/*
 * Root of a message backup, where Threads holds SmsThreadRecord entries that each carry their own
 * items.
 */
using System.Reflection;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Serialization
{
    class MessageContent
    {
        [Obfuscation]
        public SmsThreadRecord[] Threads;
    }
}
