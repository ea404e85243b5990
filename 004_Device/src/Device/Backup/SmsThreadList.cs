/*
 * Reads and writes all SMS threads and their messages and attachments as one property list file.
 * Loading rebuilds threads, then each thread's messages, marks everything unchanged and sorts
 * messages by time. Saving copies the current messages and attachments into each thread's record
 * before writing the file. After statistics load, it totals message count and attachment size for
 * SMSManager.SMSCount.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class SmsThreadList : BaseSmsThreadList<SmsThread, ISmsThread>, ISmsThreadList
	{
		const string SMSListName = "Messages.list";

		SMSManager owner;
		int maxId;

		internal SmsThreadList(SMSManager owner)
		{
			this.owner = owner;
		}

		void LoadContent(MessageContent content)
		{
			// Clears before reading, so a missing file leaves an empty list rather than old
			// threads.
			this.ListClear();

			if(content != null)
			{
				foreach(SmsThreadRecord threadRecord in content.Threads)
				{
					SmsThread thread = new SmsThread(owner, threadRecord);
					if(thread.Id > this.maxId)
						this.maxId = thread.Id;
					this.ListAdd(thread);
					// Accepted before its messages are added, so the thread starts unchanged along
					// with the messages loaded into it.
					thread.AcceptChanges();
					foreach(SmsItemRecord itemRecord in threadRecord.Items)
					{
						SmsItem item = new SmsItem(thread, itemRecord);
						thread.Items.ListAdd(item);
						item.AcceptChanges();
					}
					// Sorting after all messages are added keeps each thread's messages in time
					// order whatever order the file used.
					thread.Items.SortByTime();
				}
			}
		}
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			MessageContent mc = owner.Device.FileManager.LoadPList<MessageContent>(SMSListName);
			this.LoadContent(mc);
			return true;
		}
		protected override void OnStatLoaded(object sender, SyncCompletedEventArgs e)
		{
			// Totals are only recomputed when the base step reports success; otherwise the earlier
			// stat values stay.
			base.OnStatLoaded(sender, e);
			if(e.IsSuccessCompleted)
			{
				int count = 0;
				long size = 0;
				foreach(SmsThread thread in this)
				{
					count += thread.Items.Count;
					foreach(SmsItem si in thread.Items)
					{
						foreach(Attachment a in si.Attachments)
						{
							size += a.Size;
						}
					}
				}
				this.statItem.Count = count;
				this.statItem.Size = size;
			}
		}
		protected override bool OnSave(AsyncTask task, object userState)
		{
			MessageContent mc = new MessageContent();
			mc.Threads = this.GetRecords<SmsThreadRecord>();
			foreach(SmsThread thread in this)
			{
				SmsThreadRecord threadRecord = thread.Record;
				// Sorting before GetRecords writes each thread's messages to the file in time
				// order.
				thread.Items.SortByTime();
				threadRecord.Items = thread.Items.GetRecords<SmsItemRecord>();
				foreach(SmsItem i in thread.Items)
				{
					i.Record.Attachments = i.Attachments.GetRecords<SmsAttachmentRecord>();
				}
				// Thread summary fields are worked out from the live items, for example 4 messages
				// with none unread gives MessageCount 4 and AllRead true.
				threadRecord.MessageCount = thread.Items.Count;
				threadRecord.AllRead = thread.UnReadCount == 0;
			}

			bool res = owner.Device.FileManager.SavePList(SMSListName, mc);
			// Changes are accepted only after a successful write, so after a failure they remain
			// pending.
			if(res)
				this.AcceptChanges();
			return res;
		}

		#region ISmsThreadList Members

		public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
		{
			SmsThread thread = new SmsThread(owner, id, numbers, lastTime);
			// The id argument goes to the constructor, but the thread's Id is then set to maxId +
			// 1 whatever was passed.
			thread.Id = ++this.maxId;
			base.Add(thread);
			return thread;
		}
		public IMsgThread Add(string[] numbers, DateTime lastTime)
		{
			return this.Add(0, numbers, lastTime);
		}
		ISmsThread ISmsThreadList.Add(int id)
		{
			// Creates a thread with empty number, name and content, contact id 0 and the current
			// time.
			return Add(id, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
		}
		public SmsThread Add(int id, string number, int contactId, string name, string content, DateTime time)
		{
			SmsThread thread = new SmsThread(owner, id, number, contactId, name, content, time);
			thread.Id = ++this.maxId;
			base.Add(thread);
			return thread;
		}
		ISmsThread ISmsThreadList.Find(int id)
		{
			return base.Find(id);
		}

		ISmsThread ISmsThreadList.Find(string[] numbers)
		{
			return base.Find(numbers);
		}

		#endregion

		#region IMsgThreadList Members

		IMsgThread IMsgThreadList.Find(string[] numbers)
		{
			return base.Find(numbers);
		}

		bool IMobileList<IMsgThread>.Remove(IMsgThread item)
		{
			return base.Remove(item);
		}

		IMsgThread IMobileList<IMsgThread>.this[int index]
		{
			get { return base[index]; }
		}
		#endregion
	}
}
