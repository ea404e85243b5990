/*
 * A contact group in a backup, with its id, name and note, and the name and type of its account.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class ContactGroupRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string Note;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
    }
}
