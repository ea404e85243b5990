/*
 * Holds one text message in an SmsItemRecord that belongs to an SmsThread, together with its
 * attachments. A message is built empty, from send values, or from a record read from the file,
 * and the last of these also rebuilds its attachment list. Time is kept in UTC in the record and
 * shown in local time through the Time property. The contact name is looked up once through the
 * thread's owner and then cached.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class SmsItem : DataItem<SmsItemRecord>, ISmsItem, IIOSSmsItem
	{
		SmsThread thread;
		AttachmentList attachmentList;
		string contactName;

		/// <summary>
		/// The thread must be non-null, because its Id is copied into the record straight away.
		/// </summary>
		internal SmsItem(SmsThread thread)
		{
			this.thread = thread;
			this.attachmentList = new AttachmentList(this);

			this.Record.ThreadId = thread.Id;
		}
		internal SmsItem(SmsThread thread, string toNumber, string content, SmsType smsType)
			: this(thread)
		{
			this.Record.Number = toNumber;
			this.Record.Content = content;
			this.Record.SmsType = smsType;
		}

		internal SmsItem(SmsThread thread, SmsItemRecord record)
			: this(thread)
		{
			// Replaces the record made by the chained constructor, so the loaded record keeps its
			// own ThreadId rather than the one set there.
			this.Record = record;

			// The stored time is taken as local and turned into UTC here, matching the record's
			// UTC convention that the Time property undoes on read.
			this.Record.Time = ZALRELIN.Device.Base.Utility.DateTimeUtility.LocalToUtc(record.Time);

			if(record.Attachments != null)
			{
				foreach(SmsAttachmentRecord sar in record.Attachments)
				{
					Attachment at = new Attachment(this, sar);
					this.attachmentList.ListAdd(at);
					// Each loaded attachment is marked unchanged, so reading the file does not
					// make the message look edited.
					at.AcceptChanges();
				}
			}
		}
		/// <summary>
		/// Copies the common SMS fields and the iOS fields independently; a source that implements
		/// only one interface fills only that group.
		/// </summary>
		public void Assign(object source)
		{
			ISmsItem item = source as ISmsItem;
			if(item != null)
			{
				this.Number = item.Number;
				this.Body = item.Body;
				this.Time = item.Time;
				this.Subject = item.Subject;
				this.SmsType = item.SmsType;
				this.SendState = item.SendState;
				this.Read = item.Read;
				this.Locked = item.Locked;
			}
			// The iOS fields are copied even when the source is not an ISmsItem.
			IIOSSmsItem iosItem = source as IIOSSmsItem;
			if(iosItem != null)
			{
				this.UID = iosItem.UID;
				this.MimeType = iosItem.MimeType;
				this.Payload = iosItem.Payload;
			}
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState, this);
		}

		#region ISmsItem Members
		public int Id
		{
			get
			{
				return Record.Id;
			}
			internal set
			{
				Record.Id = value;
			}
		}
		public string UID
		{
			get
			{
				return this.Record.UID;
			}
			set
			{
				this.Record.UID = value;
			}
		}
		public SmsThread Thread
		{
			get { return this.thread; }
		}
		public string Number
		{
			get
			{
				return this.Record.Number;
			}
			set
			{
				this.Record.Number = value;
			}
		}

		public string Body
		{
			get
			{
				return this.Record.Content;
			}
			set
			{
				this.Record.Content = value;
			}
		}
		public SmsType SmsType
		{
			get
			{
				return this.Record.SmsType;
			}
			set
			{
				this.Record.SmsType = value;
			}
		}
		public DateTime Time
		{
			get
			{
				// The getter converts to local time and the setter converts back, so callers
				// always work in local time.
				return DateTimeUtility.UtcToLocal(this.Record.Time);
			}
			set
			{
				this.Record.Time = DateTimeUtility.LocalToUtc(value);
			}
		}
		public SmsSendState SendState
		{
			get
			{
				return this.Record.SendState;
			}
			set
			{
				this.Record.SendState = value;
			}
		}

		public string ContactId
		{
			get
			{
				return this.Record.ContactId;
			}
			set
			{
				this.Record.ContactId = value;
			}
		}

		public string ContactName
		{
			get
			{
				// The name is cached only once a contact is found; while none matches the number,
				// each read searches the contacts again.
				if(this.contactName == null && this.thread != null)
				{
					IContact contact = this.thread.Owner.Device.ContactManager.Contacts.FindByNumber(this.Number);
					if(contact != null)
						this.contactName = contact.FullName;
				}
				return this.contactName;
			}
		}

		public int ThreadId
		{
			get
			{
				// Gives 0 when there is no thread instead of reading the record's ThreadId.
				if(this.thread != null)
					return this.thread.Id;
				return 0;
			}
		}

		public bool Locked
		{
			get
			{
				return this.Record.Locked;
			}
			set
			{
				this.Record.Locked = value;
			}
		}
		public bool Read
		{
			get
			{
				return this.Record.Read;
			}
			set
			{
				this.Record.Read = value;
			}
		}
		#endregion

		#region IMsgItem Members

		IAttachmentList IMsgItem.Attachments
		{
			get { return this.attachmentList; }
		}
		public AttachmentList Attachments
		{
			get { return this.attachmentList; }
		}
		#endregion

		#region IIOSSmsItem Members

		public string Subject
		{
			get
			{
				return this.Record.Subject;
			}
			set
			{
				this.Record.Subject = value;
			}
		}

		public string MimeType
		{
			get
			{
				return this.Record.MimeType;
			}
			set
			{
				this.Record.MimeType = value;
			}
		}

		public byte[] Payload
		{
			get
			{
				return this.Record.Payload;
			}
			set
			{
				this.Record.Payload = value;
			}
		}

		#endregion
	}
}
