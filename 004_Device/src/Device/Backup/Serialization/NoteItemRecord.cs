/*
 * One note in a backup: title, content, summary, author, added and modified times, an Encryption
 * flag, attachment files and a snippet. Attachments are NoteAttachmentRecord entries, each with
 * its own Id and ParentId.
 */
using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class NoteItemRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Content;
        [Obfuscation]
        public string Summary;
        [Obfuscation]
        public string Author;
        [Obfuscation]
        public DateTime AddedTime;
        [Obfuscation]
        public DateTime ModifiedTime;
        [Obfuscation]
        public bool Encryption;
        [Obfuscation]
        public NoteAttachmentRecord[] Attachments;
        [Obfuscation]
        public string Snippet;
    }
}
