/*
 * Root of an app-documents backup, holding one AppDocumentRecord per app in Apps.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class AppDocumentContent
    {
        [Obfuscation]
        public AppDocumentRecord[] Apps;
    }
}
