/*
 * Defines the thread-level message records. MsgThreadRecord keeps its participants in the
 * numberInfos list and exposes them twice: Numbers gives plain strings and NumberInfos gives
 * MsgNumberRecord copies. Each getter builds a fresh array from the list, and each setter replaces
 * the list. SmsThreadRecord adds the thread's items, and MsgNumberRecord is the flat per-number
 * form used by NumberInfos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Serialization
{
    class MsgThreadRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string UID;
        [Obfuscation]
        public string[] Numbers
        {
            get { return numberInfos.ToNumbers(); }
            // A non-empty array replaces the whole list, with separators stripped from each
            // number, while an empty array leaves the existing list unchanged and a null array
            // throws when Length is read. For example, setting two strings clears the list and
            // adds two MsgNumber entries built from the stripped strings.
            set
            {
                if (value.Length > 0)
                {
                    numberInfos.Clear();
                    foreach (var item in value)
                    {
                        var number = PhoneNumberUtils.stripSeparators(item);
                        var numberInfo = new MsgNumber(number, number, string.Empty);
                        numberInfos.Add(numberInfo);
                    }
                }
            }
        }
        /// <summary>
        /// This backing list is shared by Numbers and NumberInfos, so whichever setter receives a
        /// non-empty array last decides its contents.
        /// </summary>
        [NonSerialized]
        public MsgNumberList numberInfos = new MsgNumberList();
        [Obfuscation]
        public MsgNumberRecord[] NumberInfos
        {
            // Copies each list entry into a new MsgNumberRecord, leaving ThumbnailPath unset, and
            // changes to the returned array do not reach the list.
            get
            {
                var records = new List<MsgNumberRecord>();
                foreach (var item in numberInfos)
                {
                    var nr = new MsgNumberRecord();
                    nr.Number = item.Number;
                    nr.ContactName = item.ContactName;
                    nr.Country = item.Country;
                    nr.UnCanonNumber = item.UnCanonNumber;
                    records.Add(nr);
                }
                return records.ToArray();
            }
            // Follows the same rule as Numbers, replacing the list only when the array is
            // non-empty, but copies numbers without stripping them and does not carry over
            // ThumbnailPath.
            set
            {
                if (value.Length > 0)
                {
                    numberInfos.Clear();
                    foreach (var item in value)
                    {
                        var numberInfo = new MsgNumber();
                        numberInfo.Number = item.Number;
                        numberInfo.ContactName = item.ContactName;
                        numberInfo.Country = item.Country;
                        numberInfo.UnCanonNumber = item.UnCanonNumber;
                        numberInfos.Add(numberInfo);
                    }
                }
            }
        }
        [Obfuscation]
        public int MessageCount;
        [Obfuscation]
        public int UnReadCount;
        [Obfuscation]
        public bool AllRead;
        [Obfuscation]
        public bool IsFiltered;
        [Obfuscation]
        public string Snippet;
        [Obfuscation]
        public DateTime Time;
        [Obfuscation]
        public SmsChatType ChatType;
        [Obfuscation]
        public string ChatName;
        [Obfuscation]
        public bool Hidden;
    }

    class SmsThreadRecord : MsgThreadRecord
    {
        [Obfuscation]
        public SmsItemRecord[] Items;
    }

    class MsgNumberRecord
    {
        [Obfuscation]
        public string Number;
        [Obfuscation]
        public string UnCanonNumber;
        [Obfuscation]
        public string Country;
        [Obfuscation]
        public string ContactName;
        [Obfuscation]
        public string ThumbnailPath;
    }


}
