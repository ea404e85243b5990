/*
 * Holds the messages of one SmsThread and gives new messages Ids above the highest already added.
 * Its own load and save do nothing, because SmsThreadList reads and writes the messages as part of
 * each thread's record. Any insert, update or delete here marks the parent thread modified, so the
 * thread list knows to save it.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class SmsItemList : BaseSmsItemList<SmsItem, ISmsItem>, ISmsItemList
	{
		SmsThread thread;
		int maxId;

		internal SmsItemList(SmsThread thread)
		{
			this.thread = thread;
		}
		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);

			switch(e.Action)
			{
			case DataItemAction.Insert:
			case DataItemAction.Update:
			case DataItemAction.Delete:
				// Only a thread in the Unchanged state is switched to modified, so a thread
				// already marked in another state keeps that state.
				if(thread.ItemState == DataItemState.Unchanged)
					thread.SetModified();
				break;
			}
		}

		protected override void OnAddItem(SmsItem item)
		{
			// Every item added through this hook raises maxId if needed, so numbering continues
			// above both loaded and new messages.
			base.OnAddItem(item);
			if(item.Id > this.maxId)
				this.maxId = item.Id;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			return true;
		}
		protected override bool OnSave(AsyncTask task, object userState)
		{
			return true;
		}

		/// <summary>
		/// Gives the new message the next Id, for example 6 when the highest so far is 5.
		/// </summary>
		public SmsItem Add()
		{
			SmsItem item = new SmsItem(thread);
			item.Id = ++this.maxId;

			base.Add(item);
			return item;
		}

		public SmsItem Add(SmsType smsType, string number, string body)
		{
			SmsItem item = this.Add();

			item.SmsType = smsType;
			item.Number = number;
			item.Body = body;

			// Stamps the current time and a successful send state, so the new message looks like
			// one already delivered.
			item.Time = DateTimeUtility.LocalToUtc(DateTime.Now);
			item.SendState = SmsSendState.Successful;

			return item;
		}

		ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
		{
			return this.Add(smsType, number, body);
		}

		#region IMsgItemList Members

		/// <summary>
		/// Counts messages whose Read flag is false; an empty list gives 0.
		/// </summary>
		public int UnreadCount
		{
			get
			{
				int res = 0;
				foreach(ISmsItem i in this)
				{
					if(!i.Read)
						res++;
				}
				return res;
			}
		}

		ISmsItem ISmsItemList.Find(int id)
		{
			return base.Find(id);
		}

		#endregion

		#region ISmsItemList Members

		ISmsItem ISmsItemList.this[int index]
		{
			get { return base[index]; }
		}
		#endregion
		#region IMsgItemList Members

		IMsgItem IMsgItemList.Add(string number, string body)
		{
			return base.Add(number, body);
		}

		bool IMobileList<IMsgItem>.Remove(IMsgItem item)
		{
			return base.Remove(item);
		}

		IMsgItem IMobileList<IMsgItem>.this[int index]
		{
			get { return base[index]; }
		}
		#endregion
	}
}
