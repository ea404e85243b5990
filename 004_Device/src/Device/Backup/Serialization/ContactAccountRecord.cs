/*
 * Describes an account for contact backup by name, type and AccountKind, together with a CanAdd
 * flag.
 */
using System;
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class ContactAccountRecord : DataRecord
    {
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string Type;
        [Obfuscation]
        public AccountKind Kind;
        [Obfuscation]
        public bool CanAdd;
    }
}
