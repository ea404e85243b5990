/*
 * Root of a chat backup that holds the account, phone number and account name, followed by arrays
 * of WeChatThreadRecord and WeChatContactRecord entries.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class WeChatContent
    {
        [Obfuscation]
        public string Account;
        [Obfuscation]
        public string PhoneNumber;
        [Obfuscation]
        public string AccountName;

        [Obfuscation]
        public WeChatThreadRecord[] Threads;
        [Obfuscation]
        public WeChatContactRecord[] Contacts;
    }
}
