/*
 * Root of a browser-history backup, where Histories holds one BrowserHistoryRecord per entry.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class BrowserHistoryContent
    {
        [Obfuscation]
        public BrowserHistoryRecord[] Histories;
    }
}
