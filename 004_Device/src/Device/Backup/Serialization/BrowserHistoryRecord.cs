/*
 * One browsed page in a browser-history backup: title, URL, a visit time, a visit count and a
 * load-success flag, plus an inherited thumbnail.
 */
using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class BrowserHistoryRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Url;
        [Obfuscation]
        public DateTime VisitTime;
        [Obfuscation]
        public int VisitCount;
        [Obfuscation]
        public bool LoadSuccessful;
    }
}
