/*
 * Keeps the attachments of one SmsItem, creating new ones bound to that item and numbering them
 * from a running counter.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Attachment List
    /// </summary>
    internal class AttachmentList : ReadWriteSyncItemList<Attachment, IAttachment>, IAttachmentList
    {
        public AttachmentList(SmsItem smsItem)
        {
            this.smsItem = smsItem;
        }

        #region ReadWriteSyncItemList override members

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        #endregion

        #region public IAttachment Members

        public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
        {
            Attachment attachment = new Attachment(this.smsItem, title, fileName, mimeType, mediaType);
            // Ids come from the pre-incremented counter, so the first attachment added here gets 1
            // and the next gets 2; attachments added by other routes do not advance it.
            attachment.Id = ++this.maxId;
            this.Add(attachment);
            return attachment;
        }

        public IAttachment Find(object id)
        {
            // Linear scan using object.Equals; returns the first match, or null when none matches.
            foreach (IAttachment attachment in this)
            {
                if (object.Equals(attachment.Id, id))
                {
                    return attachment;
                }
            }
            return null;
        }

        #endregion

        private SmsItem smsItem;
        private int maxId = 0;
    }
}
