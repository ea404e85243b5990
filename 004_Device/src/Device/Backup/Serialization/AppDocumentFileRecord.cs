/*
 * Adds no members, so a document file inside an app carries every FileMediaRecord field.
 */
namespace ZALRELIN.Device.Backup.Serialization
{
    class AppDocumentFileRecord : FileMediaRecord
    {
    }
}
