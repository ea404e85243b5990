/*
 * Exposes a backup's contacts, groups, accounts and property labels as lists, each loaded from and
 * saved to one property list entry through the owner's FileManager. ContactDataList does the work.
 * Load clears the list, reads the entry into a content object, takes its record array through the
 * read delegate and wraps each record with the create delegate. Save builds a new content object,
 * fills it from the current records through the write delegate and writes the whole entry back.
 * The four concrete lists supply only the entry name and these three delegates. The item classes
 * only read from their record.
 */
using System;
using System.Linq;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    /// <summary>A contact data list kept as one entry: the content object holds the records.</summary>
    internal abstract class ContactDataList<T, TI, R, C> : ReadWriteSyncItemList<T, TI>
        where T : DeviceObject<R>, TI
        where TI : class
        where R : DataRecord, new()
        where C : class, new()
    {
        private readonly ContactManager owner;
        private readonly string listName;
        /// <summary>
        /// read and write map between the content object and its record array; create wraps one
        /// record as a list item.
        /// </summary>
        private readonly Func<C, R[]> read;
        private readonly Action<C, R[]> write;
        private readonly Func<R, T> create;

        protected ContactDataList(ContactManager owner, string listName, Func<C, R[]> read, Action<C, R[]> write, Func<R, T> create)
        {
            this.owner = owner;
            this.listName = listName;
            this.read = read;
            this.write = write;
            this.create = create;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Clearing first makes a reload replace the list instead of adding to it. A missing or
            // unreadable entry leaves the list empty and still counts as a successful load.
            ListClear();
            C content = owner.Device.FileManager.LoadPList<C>(listName);
            if (content != null)
            {
                foreach (R record in read(content))
                {
                    T item = create(record);
                    ListAdd(item);
                    // AcceptChanges is called right after each item is added, so freshly loaded
                    // items start with no pending changes.
                    item.AcceptChanges();
                }
            }
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            // Every save writes a new content object holding all records of the list and replaces
            // the whole entry. AcceptChanges runs only when SavePList reports success, so a failed
            // save does not clear pending changes.
            C content = new C();
            write(content, GetRecords<R>());
            bool ret = owner.Device.FileManager.SavePList(listName, content);
            if (ret)
                AcceptChanges();
            return ret;
        }
    }

    internal class ContactList : ContactDataList<Contact, IContact, ContactRecord, ContactContent>, IContactList
    {
        /// <summary>
        /// c.Contacts is both the array read on load and the array set on save; the other lists
        /// pair their delegates the same way.
        /// </summary>
        public ContactList(ContactManager owner)
            : base(owner, "Contacts.list", c => c.Contacts, (c, r) => c.Contacts = r, r => new Contact(r))
        {
        }

        /// <summary>The contact with this phone number (separators ignored).</summary>
        public IContact FindByNumber(string number)
        {
            // The query and each stored number go through the same stripSeparators call, so
            // numbers that differ only in what it strips compare equal.
            string wanted = PhoneNumberUtils.stripSeparators(number);
            // A query that strips to null or empty returns null at once and matches nothing.
            if (string.IsNullOrEmpty(wanted))
                return null;
            // Linear scan in list order: the first contact with a matching number is returned, and
            // contacts with no phone list are skipped.
            foreach (Contact contact in this)
            {
                if (contact.Record.PhoneNumbers == null)
                    continue;
                foreach (ContactRecord.NormalPropertyRecord phone in contact.Record.PhoneNumbers)
                    if (PhoneNumberUtils.stripSeparators(phone.Value) == wanted)
                        return contact;
            }
            return null;
        }
    }

    internal class ContactGroupList : ContactDataList<ContactGroup, IContactGroup, ContactGroupRecord, GroupContent>, IContactGroupList
    {
        public ContactGroupList(ContactManager owner)
            : base(owner, "ContactGroups.list", c => c.Groups, (c, r) => c.Groups = r, r => new ContactGroup(r))
        {
        }
    }

    internal class ContactAccountList : ContactDataList<ContactAccount, IContactAccount, ContactAccountRecord, AccountContent>, IContactAccountList
    {
        public ContactAccountList(ContactManager owner)
            : base(owner, "ContactAccounts.list", c => c.Accounts, (c, r) => c.Accounts = r, r => new ContactAccount(r))
        {
        }
    }

    internal class ContactPropertyLabelList : ContactDataList<ContactPropertyLabel, IContactPropertyLabel, ContactPropertyLabelRecord, LabelContent>, IContactPropertyLabelList
    {
        public ContactPropertyLabelList(ContactManager owner)
            : base(owner, "ContactLabels.list", c => c.Labels, (c, r) => c.Labels = r, r => new ContactPropertyLabel(r))
        {
        }
    }

    internal class Contact : DeviceObject<ContactRecord>, IContact
    {
        public Contact(ContactRecord record)
            : base(record)
        {
        }

        public int Id { get { return Record.Id; } }
        public string GivenName { get { return Record.GivenName; } }
        public string MiddleName { get { return Record.MiddleName; } }
        public string FamilyName { get { return Record.FamilyName; } }

        /// <summary>The full name, or the name parts joined when it is not set.</summary>
        public string FullName
        {
            get
            {
                // A non-empty stored FullName wins. Otherwise, given "Ann", a null middle name and
                // "Lee", the non-empty parts are joined to "Ann Lee"; if all are empty the result
                // is "".
                if (!string.IsNullOrEmpty(Record.FullName))
                    return Record.FullName;
                return string.Join(" ", new[] { Record.GivenName, Record.MiddleName, Record.FamilyName }
                    .Where(s => !string.IsNullOrEmpty(s)));
            }
        }
    }

    internal class ContactGroup : DeviceObject<ContactGroupRecord>, IContactGroup
    {
        public ContactGroup(ContactGroupRecord record)
            : base(record)
        {
        }

        public int Id { get { return Record.Id; } }
        public string Name { get { return Record.Name; } }
        public string Note { get { return Record.Note; } }
        public string AccountName { get { return Record.AccountName; } }
        public string AccountType { get { return Record.AccountType; } }
    }

    internal class ContactAccount : DeviceObject<ContactAccountRecord>, IContactAccount
    {
        public ContactAccount(ContactAccountRecord record)
            : base(record)
        {
        }

        public string Name { get { return Record.Name; } }
        public string Type { get { return Record.Type; } }
        public AccountKind Kind { get { return Record.Kind; } }
        public bool CanAdd { get { return Record.CanAdd; } }
    }

    internal class ContactPropertyLabel : DeviceObject<ContactPropertyLabelRecord>, IContactPropertyLabel
    {
        public ContactPropertyLabel(ContactPropertyLabelRecord record)
            : base(record)
        {
        }

        public int Id { get { return Record.Id; } }
        public string Name { get { return Record.Name; } }
        public string LabelName { get { return Record.LabelName; } }
        public PropertyLabelType LabelType { get { return Record.LabelType; } }
        public PropertyLabelKind Kind { get { return Record.Kind; } }
    }
}
