/*
 * Declares a device's reminders as read-only data. A manager exposes one list, and that list adds
 * only one new member: creating a reminder from a title and a due time. Each reminder is get-only
 * and carries its dates, priority, location and repeat settings, which are coded by the enums
 * below.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IReminderManager : IMobilePrepareSaveSync
    {
        IReminderList Reminders { get; }
    }

    public interface IReminderList : IMobileList<IReminder>
    {
        IReminder Add(string title, DateTime dueTime);
    }

    public interface IReminder
    {
        int Id { get; }
        string Title { get; }
        string Description { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        DateTime CompletionTime { get; }
        DateTime DueTime { get; }
        ReminderPriorityLevel Priority { get; }
        string List { get; }
        string Location { get; }
        string LocationTitle { get; }
        ReminderRepeatType Repeat { get; }
        int RepeatCount { get; }
        int RepeatInterval { get; }
        ReminderRepeatWeekOfMonth RepeatWeekOfMonth { get; }
        DayOfWeek RepeatWeekDay { get; }
        int[] RepeatDays { get; }
        DateTime EndRepeatTime { get; }
        bool IsFlagged { get; }
    }

    /// <summary>
    /// None is 0, and High, Medium and Low are 1, 5 and 9, so among set priorities a smaller number
    /// ranks higher. A numeric comparison must treat 0 apart.
    /// </summary>
    public enum ReminderPriorityLevel
    {
        None,
        High = 1,
        Medium = 5,
        Low = 9
    }

    public enum ReminderRepeatType
    {
        None,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    public enum ReminderRepeatWeekOfMonth
    {
        None,
        First,
        Second,
        Third,
        Fourth,
        /// <summary>
        /// Last is -1 rather than 5, so it sorts below None (0), while First to Fourth are 1 to 4.
        /// </summary>
        Last = -1
    }
}
