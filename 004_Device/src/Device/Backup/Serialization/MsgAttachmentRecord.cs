/*
 * Adds no members, so a message attachment is stored with every FileMediaRecord field.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class MsgAttachmentRecord : FileMediaRecord
    {
    }
}
