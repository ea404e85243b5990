/*
 * Wraps one SMS media attachment around a SmsAttachmentRecord and ties it to the SmsItem that owns
 * it. Constructors either adopt a stored record and normalize its path, or build a new record from
 * a title, file name and MIME type, deriving the media type and a unique storage path. Thumbnails
 * come from bytes kept in the record or, failing that, from a file fetched through the device's
 * FileManager.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// media attachment for sms
    /// </summary>
    internal class Attachment : FileMedia<SmsAttachmentRecord>, IAttachment, IIOSAttachment
    {
        #region construct members

        public Attachment(SmsItem owner)
        {
            this.owner = owner;
        }

        public Attachment(SmsItem owner, SmsAttachmentRecord record)
            : this(owner)
        {
            this.Record = record;
            if (!string.IsNullOrEmpty(this.Record.Path))
            {
                // Leading slashes are stripped, so a stored "/Attachments/x/a.jpg" becomes
                // "Attachments/x/a.jpg", the relative form the other constructor builds.
                this.Record.Path = this.Record.Path.TrimStart(new char[] { '/' });
            }
        }

        public Attachment(SmsItem owner, string title, string fileName, string mimeType, MediaType mediaType) 
            : base(UnixPath.ReplaceFileNameInvalidChars(fileName))
        {
            this.owner = owner;
            this.Record.Title = title;
            // An Unknown media type is inferred from the MIME type when one is given, otherwise
            // from the unsanitized file name; any other type passed in is kept.
            if (mediaType == MediaType.Unknown)
            {
                if (!string.IsNullOrEmpty(mimeType))
                {
                    mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
                }
                else
                {
                    mediaType = MediaTypeHelper.MediaTypeByFileName(fileName);
                }
            }
            this.Record.MimeType = mimeType;
            this.Record.MediaType = mediaType;

            if (!string.IsNullOrEmpty(fileName))
            {
                // Each attachment gets its own folder under Attachments, named by a fresh GUID in
                // "N" format (32 hex digits, no hyphens), so two attachments with the same file
                // name never share a path. Without a file name the path stays unset.
                this.Record.Path = UnixPath.Combine(basicPath, Guid.NewGuid().ToString("N"), this.Record.FileName);
            }
        }
        #endregion

        #region public members

        private static readonly string basicPath = "Attachments";

        public Image GetThumbnailImage(System.Drawing.Size resolution)
        {
            if(this.Record.Thumbnail != null && this.Record.Thumbnail.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(this.Record.Thumbnail))
                using (Image image = Image.FromStream(stream))
                {
                    // The image is copied into a new Bitmap because an Image built from a stream
                    // needs that stream for its whole lifetime; the copy outlives both disposed
                    // streams.
                    return new Bitmap(image);
                }
            }
            else if(!string.IsNullOrEmpty(this.Record.ThumbnailPath))
            {
                using (MemoryStreamConsumer consumer = new MemoryStreamConsumer())
                {
                    if(this.FileManager.GetFile(this.Record.ThumbnailPath, consumer, null, null).WaitDone() && consumer.Length > 0)
                    {
                        using (Stream stream = IFileProviderHelper.OpenRead(consumer))
                        using (Image image = Image.FromStream(stream))
                        {
                            return new Bitmap(image);
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region IMobileAssignable Members

        public override void Assign(object source)
        {
            base.Assign(source);
            IIOSAttachment att = source as IIOSAttachment;
            if (att != null)
            {
                this.UID = att.UID;
            }
        }
        #endregion

        public override FileManager FileManager
        {
            // Resolved on every access through owner, its Thread, that thread's Owner and its
            // Device, so all of them must be set.
            get { return owner.Thread.Owner.Device.FileManager; }
        }

        #region IObjectIdKeyDataItem Members

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.Id; }
        }

        public long Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        #endregion

        public string UID
        {
            get { return this.Record.UID; }
            set { this.Record.UID = value; }
        }

        private SmsItem owner;
    }
}
