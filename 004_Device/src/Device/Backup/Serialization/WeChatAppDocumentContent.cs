/*
 * Root of an app-documents backup of this kind, where Apps holds one WeChatAppDocumentRecord per
 * app.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class WeChatAppDocumentContent
    {
        [Obfuscation]
        public WeChatAppDocumentRecord[] Apps;
    }
}
