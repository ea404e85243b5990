/*
 * Holds the phone numbers of message threads and the base lists for threads, messages and
 * attachments. MsgNumberList stores each number stripped of separators next to its raw form, and
 * it fills contact names lazily through the InfoInit event. BaseMsgThreadList matches threads by
 * their set of numbers. The message and attachment lists derive from OwnedItemList, whose own load
 * and save do nothing because the thread list handles their data. The sort and Find helpers read
 * the lists without marking any item changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZALRELIN.Device
{
    /// <summary>A number of a message thread with the contact name found for it.</summary>
    public class SmsContactName
    {
        public SmsContactName(string number, string name)
        {
            Number = number;
            Name = name;
        }

        public string Number { get; private set; }
        public string Name { get; private set; }
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>Asks the owner to fill in a number's contact name.</summary>
    public delegate void MsgNumberInfoInit(IMsgNumber number);

    public class MsgNumber : IMsgNumber
    {
        /// <summary>
        /// Set once InfoInit has been raised for this number, so the event is raised at most once
        /// per number; the copies made by Assign start unset.
        /// </summary>
        internal bool infoInited;

        public MsgNumber()
        {
        }

        public MsgNumber(string number, string unCanonNumber, string country)
        {
            Number = number;
            UnCanonNumber = unCanonNumber;
            Country = country;
        }

        public string Number { get; set; }
        public string UnCanonNumber { get; set; }
        public string Country { get; set; }
        public string ContactName { get; set; }
    }

    /// <summary>The numbers of a thread; InfoInit is raised once per number when its name is first wanted.</summary>
    public class MsgNumberList : IMsgNumberList, IEnumerable<MsgNumber>
    {
        private readonly List<MsgNumber> numbers = new List<MsgNumber>();

        public event MsgNumberInfoInit InfoInit;

        public int Count
        {
            get { return numbers.Count; }
        }

        public IMsgNumber this[int index]
        {
            get { return numbers[index]; }
        }

        public void Add(MsgNumber number)
        {
            numbers.Add(number);
        }

        public void Add(string number)
        {
            if (number == null)
                return;
            string n = PhoneNumberUtils.stripSeparators(number);
            // Number holds the stripped form used for matching and UnCanonNumber the text as
            // given, while Country is left empty.
            Add(new MsgNumber(n, number, string.Empty));
        }

        public void Add(string[] numbers)
        {
            if (numbers != null)
                foreach (string number in numbers)
                    Add(number);
        }

        public void Clear()
        {
            numbers.Clear();
        }

        public string[] ToNumbers()
        {
            return numbers.ConvertAll(n => n.Number).ToArray();
        }

        public SmsContactName[] ToNames()
        {
            return numbers.ConvertAll(n => new SmsContactName(n.Number, NameOf(n))).ToArray();
        }

        private string NameOf(MsgNumber number)
        {
            MsgNumberInfoInit init = InfoInit;
            // The flag is set before the handler runs, so a handler that reads names again does
            // not recurse, and a handler that throws is not retried. With no subscriber the flag
            // stays unset, so a later subscriber is still asked.
            if (!number.infoInited && init != null)
            {
                number.infoInited = true;
                init(number);
            }
            return number.ContactName;
        }

        public void Assign(IMsgNumberList source)
        {
            // Without the self check, Clear would empty the source before it was copied.
            if (source == null || ReferenceEquals(source, this))
                return;
            numbers.Clear();
            for (int i = 0; i < source.Count; i++)
            {
                IMsgNumber n = source[i];
                // New MsgNumber objects are created, so editing a copy leaves the source
                // unchanged.
                MsgNumber copy = new MsgNumber(n.Number, n.UnCanonNumber, n.Country);
                copy.ContactName = n.ContactName;
                numbers.Add(copy);
            }
        }

        public IEnumerator<MsgNumber> GetEnumerator()
        {
            return numbers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Threads of messages, found by their set of numbers.</summary>
    public abstract class BaseMsgThreadList<T, TI> : ReadWriteSyncItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, IMsgThread
    {
        /// <summary>The thread whose numbers are the same set (separators and order ignored).</summary>
        public TI Find(string[] numbers)
        {
            HashSet<string> wanted = NumberSet(numbers);
            foreach (TI thread in this)
            {
                // The set comparison ignores order and duplicates, so the numbers 111, 222, 222
                // match a thread that lists 222 and 111. A null array on either side counts as no
                // numbers.
                if (wanted.SetEquals(NumberSet(thread.Numbers)))
                    return thread;
            }
            return null;
        }

        private static HashSet<string> NumberSet(string[] numbers)
        {
            HashSet<string> set = new HashSet<string>();
            if (numbers != null)
                foreach (string n in numbers)
                    set.Add(PhoneNumberUtils.stripSeparators(n));
            return set;
        }

        public bool Remove(IMsgThread item)
        {
            // A thread that is not a TI is passed on as null.
            return base.Remove(item as TI);
        }
    }

    public abstract class BaseSmsThreadList<T, TI> : BaseMsgThreadList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, ISmsThread
    {
        public TI Find(int id)
        {
            return this.FirstOrDefault(thread => thread.Id == id);
        }

        /// <summary>Forgets the loaded threads.</summary>
        public void Reset()
        {
            // Clears the list silently, marks it unsynced and bumps the version, so a caller that
            // compares SyncVersion sees the change.
            ListClear();
            syncState = SyncState.None;
            IncVersion();
        }
    }

    /// <summary>A list stored inside its owner's entry: the owner's list loads and saves it.</summary>
    public abstract class OwnedItemList<T, TI> : ReadWriteSyncItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class
    {
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Reports success without doing any work, so the list's contents stay as the owner's
            // load left them.
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }
    }

    /// <summary>The messages of a thread; they are loaded and saved with the thread list.</summary>
    public abstract class BaseMsgItemList<T, TI> : OwnedItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, IMsgItem
    {
        public bool Remove(IMsgItem item)
        {
            return base.Remove(item as TI);
        }

        /// <summary>Orders the messages by time, without marking anything changed.</summary>
        public void SortByTime()
        {
            // Comparing in UTC orders times of different kinds by instant, and the stable Sort
            // keeps messages with equal times in their current order.
            Sort((a, b) => a.Time.ToUniversalTime().CompareTo(b.Time.ToUniversalTime()));
        }
    }

    public abstract class BaseSmsItemList<T, TI> : BaseMsgItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, ISmsItem
    {
        public TI Find(int id)
        {
            return this.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>Adds a sent message.</summary>
        public IMsgItem Add(string number, string body)
        {
            // Goes through the explicit ISmsItemList.Add, passing SmsType.Sent.
            return ((ISmsItemList)this).Add(SmsType.Sent, number, body);
        }
    }

    /// <summary>The attachments of a message; they are loaded and saved with the thread list.</summary>
    public abstract class BaseAttachmentList<T, TI> : OwnedItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, IAttachment
    {
        public TI Find(object id)
        {
            // object.Equals compares boxed ids by value, so an Id of 5 matches 5 but not 5L, and a
            // null id matches items whose Id is null.
            return this.FirstOrDefault(item => Equals(item.Id, id));
        }

        public bool Remove(IAttachment item)
        {
            return base.Remove(item as TI);
        }
    }
}
