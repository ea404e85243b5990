/*
 * Plain data shapes for device backup sections. Each Content class wraps one array of records, and
 * each record class holds only public fields on top of DataRecord or a media record base, so a
 * whole section is read or written as one object graph. Records nest where the data does: apps
 * carry permission pairs, and calendar events carry reminder and attendee arrays. None of the
 * types has behaviour; all logic lives in the code that fills and reads them.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Backup.Serialization
{
    #region AlarmClock
    /// <summary>
    /// Root object for the alarm section; the array is its only member, so the section's whole
    /// payload is the list of alarms.
    /// </summary>
    class AlarmClockContent
    {
        [Obfuscation]
        public AlarmClockRecord[] Alarms;
    }

    /// <summary>
    /// One alarm: Hour and Minute give the ring time and Repeat the repetition. The record carries
    /// both a numeric Id and a string UID, which are separate fields that nothing here keeps in
    /// step.
    /// </summary>
    class AlarmClockRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Label;
        [Obfuscation]
        public string RingTone;
        [Obfuscation]
        public bool Enabled;
        [Obfuscation]
        public int Hour;
        [Obfuscation]
        public int Minute;
        [Obfuscation]
        public AlarmRepeats Repeat;
        [Obfuscation]
        public bool Vibrate;
        [Obfuscation]
        public bool Snooze;
        [Obfuscation]
        public string UID;
    }
    #endregion AlarmClock

    #region AppManager
    class AppContent
    {
        [Obfuscation]
        public AppRecord[] Applications;
    }

    /// <summary>
    /// One installed app. It extends MediaRecord rather than DataRecord, so it also carries the
    /// fields that base defines. CacheSize, DataSize and Memory are stored as long values, and
    /// Permissions nests key/value pairs.
    /// </summary>
    class AppRecord : MediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string PackageName;
        [Obfuscation]
        public string DisplayName;
        [Obfuscation]
        public string Version;
        [Obfuscation]
        public int VersionCode;
        [Obfuscation]
        public long CacheSize;
        [Obfuscation]
        public long DataSize;
        [Obfuscation]
        public long Memory;
        [Obfuscation]
        public bool IsSystem;
        [Obfuscation]
        public PermissionRecord[] Permissions;
        [Obfuscation]
        public string Iconurl;
        [Obfuscation]
        public long Trackid;
    }

    /// <summary>
    /// A single permission entry as a Key and Value string pair; it has no base class, so it lacks
    /// the fields that the other records inherit.
    /// </summary>
    class PermissionRecord
    {
        [Obfuscation]
        public string Key;
        [Obfuscation]
        public string Value;
    }
    #endregion AppManager

    #region AppDataManager
    /// <summary>
    /// Adds only a Directory string to the file media fields inherited from FileMediaRecord.
    /// </summary>
    class AppDataItemRecord : FileMediaRecord
    {
        [Obfuscation]
        public string Directory;
    }

    class AppDataContent
    {
        [Obfuscation]
        public AppDataItemRecord[] Appdatas;
    }
    #endregion AppDataManager

    #region MusicManager
    class MusicContent
    {
        [Obfuscation]
        public AudioRecord[] Musics;
    }

    /// <summary>
    /// Adds no fields: a music entry is exactly what PlayableMediaRecord defines, and the subclass
    /// gives the music section its own record type.
    /// </summary>
    class AudioRecord : PlayableMediaRecord
    {
       
    }

    #endregion MusicManager

    #region BlockedCallManager

    class BlockedCallContent
    {
        [Obfuscation]
        public BlockedCallRecord[] BlockedList;
    }

    /// <summary>
    /// Blocked number entry that keeps Number and UnCanonNumber side by side; nothing here relates
    /// one string to the other.
    /// </summary>
    class BlockedCallRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Number;

        [Obfuscation]
        public string UnCanonNumber;
    }
    #endregion BlockedCallManager

    #region BookmarkManager

    class BookmarkContent
    {
        [Obfuscation]
        public BookmarkRecord[] Bookmarks;
    }

    /// <summary>
    /// Bookmark entry that can form a tree through ParentId pointing at another bookmark's Id.
    /// ChildrenCount and Position are stored values, not computed from the array.
    /// </summary>
    class BookmarkRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public int ParentId;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Url;
        [Obfuscation]
        public BookmarkType Type;
        [Obfuscation]
        public BookmarkSpecialType SpecialType;
        [Obfuscation]
        public BookmarkKind Kind;
        [Obfuscation]
        public int ChildrenCount;
        [Obfuscation]
        public int Position;
        [Obfuscation]
        public bool Read;
    }

    #endregion BookmarkManager

    #region CalendarManager
    class CalendarContent
    {
        [Obfuscation]
        public CalendarRecord[] Calendars;
    }

    /// <summary>
    /// Events are kept in a section of their own, apart from CalendarContent. An event names its
    /// calendar through CalendarId and CalendarName instead of being nested under it.
    /// </summary>
    class CalendarEventContent
    {
        [Obfuscation]
        public CalendarEventRecord[] Events;
    }

    class CalendarRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
        [Obfuscation]
        public string Name;
    }

    class CalendarEventRecord : DataRecord
    {
        /// <summary>
        /// Nested types, so reminders and attendees exist only inside an event; each carries its
        /// own Id besides the event's.
        /// </summary>
        internal class ReminderRecord : DataRecord
        {
            [Obfuscation]
            public int Id;
            [Obfuscation]
            public long Minutes;
        }

        internal class AttendeeRecord : DataRecord
        {
            [Obfuscation]
            public int Id;
            [Obfuscation]
            public string Name;
            [Obfuscation]
            public string Email;
        }
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Description;
        [Obfuscation]
        public string Place;
        /// <summary>
        /// Start, end and RepeatUntilTime are DateTime values, while Duration is a double and
        /// TimeZone a string; each is stored independently of the others.
        /// </summary>
        [Obfuscation]
        public DateTime StartTime;
        [Obfuscation]
        public DateTime EndTime;
        [Obfuscation]
        public DateTime RepeatUntilTime;
        [Obfuscation]
        public CalendarEventRepeatType Repeat;
        [Obfuscation]
        public int Interval;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
        [Obfuscation]
        public string SyncId;
        [Obfuscation]
        public string Notes;
        [Obfuscation]
        public int CalendarId;
        [Obfuscation]
        public string CalendarName;
        [Obfuscation]
        public CalendarEventStatus Status;
        [Obfuscation]
        public bool HasAlarm;
        [Obfuscation]
        public CalendarEventVisibility Visibility;
        [Obfuscation]
        public double Duration;
        [Obfuscation]
        public string TimeZone;
        [Obfuscation]
        public bool AllDay;
        [Obfuscation]
        public CalendarEventTransparency IsTransparency;

        [Obfuscation]
        public ReminderRecord[] Reminders;
        [Obfuscation]
        public AttendeeRecord[] Attendees;

        [Obfuscation]
        public int OriginID;
        [Obfuscation]
        public DateTime OriginDate;
        [Obfuscation]
        public int RepeatCount;
        [Obfuscation]
        public CalendarEventInviteStatus InviteStatus;
    }
    #endregion CalendarManager

    #region CalllogManager

    class CalllogContent
    {
        [Obfuscation]
        public CalllogRecord[] Calllog;
    }

    /// <summary>
    /// Call log entry that stores ContactId and ContactName together with the number and call
    /// types.
    /// </summary>
    class CalllogRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string UID;

        [Obfuscation]
        public string Number;
        [Obfuscation]
        public DateTime Time;
        [Obfuscation]
        public double Duration;
        [Obfuscation]
        public CallType CallType;

        [Obfuscation]
        public ExtCallType ExtCallType;
        
        [Obfuscation]
        public int ContactId;
        
        [Obfuscation]
        public string ContactName;
        [Obfuscation]
        public string Location;
        [Obfuscation]
        public string ServiceProvider;
        [Obfuscation]
        public bool Read;
    }

    #endregion CalllogManager

    #region Contact
    /// <summary>
    /// Contact data is split into four sections (labels, groups, accounts and contacts), each a
    /// separate root holding one array.
    /// </summary>
    class LabelContent
    {
        [Obfuscation]
        public ContactPropertyLabelRecord[] Labels;
    }

    class GroupContent
    {
        [Obfuscation]
        public ContactGroupRecord[] Groups;
    }

    class AccountContent
    {
        [Obfuscation]
        public ContactAccountRecord[] Accounts;
    }

    class ContactContent
    {
        [Obfuscation]
        public ContactRecord[] Contacts;
    }
    #endregion

}
