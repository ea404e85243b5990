/*
 * One reminder in a backup. It holds a title and description, added, modified, due, completion and
 * end-repeat times, repeat settings, priority, list name, location fields and a flag. The repeat
 * settings are spread over several fields: a ReminderRepeatType, an interval and a count, an int
 * array of days, a week of month and a DayOfWeek.
 */
using System;
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class ReminderRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Description;
        [Obfuscation]
        public DateTime AddedTime;
        [Obfuscation]
        public DateTime ModifiedTime;
        [Obfuscation]
        public DateTime DueTime;
        [Obfuscation]
        public DateTime CompletionTime;
        [Obfuscation]
        public DateTime EndRepeatTime;
        [Obfuscation]
        public ReminderRepeatType Repeat;
        [Obfuscation]
        public int RepeatInterval;
        [Obfuscation]
        public int RepeatCount;
        [Obfuscation]
        public int[] RepeatDays;
        [Obfuscation]
        public ReminderRepeatWeekOfMonth RepeatWeekOfMonth;
        [Obfuscation]
        public DayOfWeek RepeatWeekDay;
        [Obfuscation]
        public ReminderPriorityLevel Priority;
        [Obfuscation]
        public string List;
        /// <summary>
        /// locationTitle keeps its lowercase name and is a separate field from Location.
        /// </summary>
        [Obfuscation]
        public string locationTitle;
        [Obfuscation]
        public string Location;
        [Obfuscation]
        public bool IsFlagged;
    }
}
