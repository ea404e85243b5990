/*
 * Holds one contact for backup and restore as a flat set of name fields, picture, ringtone and
 * timestamps, plus arrays of typed property records for emails, phones, addresses and more. The
 * property records are nested classes in a small hierarchy. PropertyRecord gives each entry an Id
 * and NamedPropertyRecord adds a Name. NormalPropertyRecord then adds a label, a string value and
 * a Primary number, and the address, IM and organization records extend it. Several arrays share
 * one element type, so a reader tells their entries apart by the field they sit in, not by the
 * record type.
 */
using System;
using ZALRELIN.Common;
using System.ComponentModel;
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    // 备份与恢复的 联系人资料 不可完全完全使用其他类型
    class ContactRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
        [Obfuscation]
        public string GivenName;
        [Obfuscation]
        public string MiddleName;
        [Obfuscation]
        public string FamilyName;
        [Obfuscation]
        public string MaidenName;
        [Obfuscation]
        public string FullName;
        [Obfuscation]
        public string FormalName;
        /// <summary>
        /// The picture is kept two ways, as raw bytes in PictureData and as a Picture string, and
        /// each is a separate field that may be null on its own.
        /// </summary>
        [Obfuscation]
        public byte[] PictureData;
        [Obfuscation]
        public string Picture;
        [Obfuscation]
        public string RingTone;
        /// <summary>
        /// The declared DateTime defaults let XmlSerializer omit these times from the output when
        /// they equal that default.
        /// </summary>
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime CreateTime;
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        [Obfuscation]
        public string Prefix;
        [Obfuscation]
        public string Suffix;
        [Obfuscation]
        public string GivenPronunciation;
        [Obfuscation]
        public string FamilyPronunciation;
        [Obfuscation]
        public string MiddlePronunciation;
        [Obfuscation]
        public bool Favorited;
        /// <summary>
        /// Group membership refers to groups by GroupId and does not embed group records.
        /// </summary>
        [Obfuscation]
        public GroupPropertyRecord[] Groups;
        /// <summary>
        /// Emails, phone numbers, websites, SIP entries and related names all use
        /// NormalPropertyRecord, so only the array an entry sits in tells them apart.
        /// </summary>
        [Obfuscation]
        public NormalPropertyRecord[] Emails;
        [Obfuscation]
        public NormalPropertyRecord[] PhoneNumbers;
        [Obfuscation]
        public IMAddressPropertyRecord[] IMAddresses;
        [Obfuscation]
        public AddressPropertyRecord[] Addresses;
        [Obfuscation]
        public OrganizationPropertyRecord[] Organizations;
        [Obfuscation]
        public NormalPropertyRecord[] Websites;
        /// <summary>
        /// Nicknames and notes carry only an Id and a plain Value, with no label or Primary field.
        /// </summary>
        [Obfuscation]
        public StringPropertyRecord[] NickNames;
        [Obfuscation]
        public StringPropertyRecord[] Notes;
        [Obfuscation]
        public NormalPropertyRecord[] Sips;
        /// <summary>
        /// Dates keep a Name and a DateTime Value but no label, because DatePropertyRecord derives
        /// from NamedPropertyRecord and not from NormalPropertyRecord.
        /// </summary>
        [Obfuscation]
        public DatePropertyRecord[] Dates;
        /// <summary>
        /// Social profiles reuse the IM address record, so they also have a ServiceProvider field.
        /// </summary>
        [Obfuscation]
        public IMAddressPropertyRecord[] SocialProfiles;
        [Obfuscation]
        public NormalPropertyRecord[] RelatedNames;
        /// <summary>
        /// The lowercase guid is a string kept alongside the integer Id.
        /// </summary>
        [Obfuscation]
        public string guid;

        /// <summary>
        /// Base of all contact property entries, so every entry in the arrays above carries at
        /// least this Id.
        /// </summary>
        internal class PropertyRecord : DataRecord
        {
            [Obfuscation]
            public int Id;
        }

        internal class GroupPropertyRecord : PropertyRecord
        {
            [Obfuscation]
            public int GroupId;
        }

        internal class StringPropertyRecord : PropertyRecord
        {
            [Obfuscation]
            public string Value;
        }

        internal class NamedPropertyRecord : PropertyRecord
        {
            [Obfuscation]
            public string Name;
        }

        /// <summary>
        /// Primary is stored as an int, not a bool, and every derived record inherits LabelName,
        /// Value and Primary.
        /// </summary>
        internal class NormalPropertyRecord : NamedPropertyRecord
        {
            [Obfuscation]
            public string LabelName;
            [Obfuscation]
            public string Value;
            [Obfuscation]
            public int Primary;
        }

        internal class IMAddressPropertyRecord : NormalPropertyRecord
        {
            [Obfuscation]
            public string ServiceProvider;
        }

        /// <summary>
        /// An address keeps both its split parts, from country to PO box, and a whole Address
        /// string, besides the inherited Value and LabelName.
        /// </summary>
        internal class AddressPropertyRecord : NormalPropertyRecord
        {
            [Obfuscation]
            public string Country;
            [Obfuscation]
            public string Province;
            [Obfuscation]
            public string City;
            [Obfuscation]
            public string SubLocality;
            [Obfuscation]
            public string Street;
            [Obfuscation]
            public string Address;
            [Obfuscation]
            public string PostalCode;
            [Obfuscation]
            public string POBox;
            [Obfuscation]
            public string ExtendedData;
            [Obfuscation]
            public string CountryCode;
        }

        /// <summary>
        /// Organization entries add company, department, job, title, symbol, company pronunciation
        /// and office location on top of the inherited label and value.
        /// </summary>
        internal class OrganizationPropertyRecord : NormalPropertyRecord
        {
            [Obfuscation]
            public string Company;
            [Obfuscation]
            public string Department;
            [Obfuscation]
            public string Job;
            [Obfuscation]
            public string Title;
            [Obfuscation]
            public string Symbol;
            [Obfuscation]
            public string CompanyPronunciation;
            [Obfuscation]
            public string OfficeLocation;
        }

        /// <summary>
        /// Unlike the string records, the Value here is a DateTime, and there is no label or
        /// Primary field.
        /// </summary>
        internal class DatePropertyRecord : NamedPropertyRecord
        {
            [Obfuscation]
            public DateTime Value;
        }
    }
}
