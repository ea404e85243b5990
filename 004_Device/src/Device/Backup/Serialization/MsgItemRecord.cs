/*
 * One message in a thread backup: number, subject, content, time, send state, read flag, linked
 * contact id and name, message type and notice type. SmsItemRecord builds on it with SMS-specific
 * ids and a payload.
 */
using System;
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class MsgItemRecord : DataRecord
    {
        [Obfuscation]
        public string Number;
        [Obfuscation]
        public string Subject;
        [Obfuscation]
        public string Content;
        [Obfuscation]
        public DateTime Time;
        [Obfuscation]
        public SmsSendState SendState;
        [Obfuscation]
        public bool Read;
        [Obfuscation]
        public string ContactId;
        [Obfuscation]
        public string ContactName;
        [Obfuscation]
        [Obfuscation]
        public MsgType MsgType;
        [Obfuscation]
        public MsgNoticeType NoticeType;
    }
}
