/*
 * A label that contact properties can use, stored with an id, a name, a LabelName, a
 * PropertyLabelType and a PropertyLabelKind.
 */
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class ContactPropertyLabelRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string LabelName;
        [Obfuscation]
        public PropertyLabelType LabelType;
        [Obfuscation]
        public PropertyLabelKind Kind;
    }
}
