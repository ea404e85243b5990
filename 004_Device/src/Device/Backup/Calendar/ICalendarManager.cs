/*
 * Declares the calendar data contract: a manager that implements IMobilePrepareSaveSync and
 * IMobileWriteSync and exposes a list of calendars and a list of events. Events point at their
 * calendar through CalendarId and CalendarName. Each event carries its own reminder and attendee
 * lists. Like the top-level lists, these extend IMobileList with an Add, and they also have Find
 * by Id. The enums fix the value sets for repetition, transparency, status, visibility and invite
 * reply.
 */
using System;

namespace ZALRELIN.Device
{
    public interface ICalendarManager : IMobilePrepareSaveSync, IMobileWriteSync
    {
        ICalendarList Calendars { get; }
        ICalendarEventList Events { get; }
    }

    public interface ICalendarList : IMobileList<ICalendar>
    {
        /// <summary>
        /// Add takes no arguments and returns the new item; this interface has no setters, so any
        /// filling is left to the implementing type.
        /// </summary>
        ICalendar Add();
    }

    public interface ICalendar
    {
        int Id { get; }
        string Title { get; }
        string AccountName { get; }
        string AccountType { get; }
    }

    public interface ICalendarEventList : IMobileList<ICalendarEvent>
    {
        /// <summary>
        /// As with calendars, Add takes no arguments and returns the new event.
        /// </summary>
        ICalendarEvent Add();
    }

    public interface ICalendarEvent
    {
        int Id { get; }
        int CalendarId { get; }
        string CalendarName { get; }
        string Title { get; }
        string Place { get; }
        string Description { get; }
        bool AllDay { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        CalendarEventRepeatType Repeat { get; }
        DateTime RepeatUntilTime { get; }
        string AccountName { get; }
        string AccountType { get; }
        TimeSpan Duration { get; }
        bool HasAlarm { get; }
        CalendarEventTransparency IsTransparency { get; }
        string Notes { get; }
        CalendarEventStatus Status { get; }
        CalendarEventVisibility Visibility { get; }
        int OriginID { get; }
        DateTime OriginDate { get; }
        int RepeatCount { get; }
        int Interval { get; }
        CalendarEventInviteStatus InviteStatus { get; }
        ICalendarReminderList Reminders { get; }
        ICalendarAttendeeList Attendees { get; }
        string SyncId { get; }
        string TimeZone { get; }
    }

    public interface ICalendarReminderList : IMobileList<ICalendarReminderItem>
    {
        /// <summary>
        /// The reminder offset is a long number of minutes and is read back as Minutes; Find looks
        /// an item up by its Id.
        /// </summary>
        ICalendarReminderItem Add(long minutes);
        ICalendarReminderItem Find(int id);
    }

    public interface ICalendarReminderItem
    {
        int Id { get; }
        long Minutes { get; }
    }

    public interface ICalendarAttendeeList : IMobileList<ICalendarAttendeeItem>
    {
        /// <summary>
        /// Attendees are added by name and email, and Find looks one up by its Id.
        /// </summary>
        ICalendarAttendeeItem Add(string name, string email);
        ICalendarAttendeeItem Find(int id);
    }

    public interface ICalendarAttendeeItem
    {
        int Id { get; }
        string Name { get; }
        string Email { get; }
    }

    public enum CalendarEventRepeatType
    {
        /// <summary>
        /// None is the first member, so it is the default (0) value of a CalendarEventRepeatType
        /// field.
        /// </summary>
        None,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    public enum CalendarEventTransparency
    {
        /// <summary>
        /// Opaque is the default (0) transparency.
        /// </summary>
        Opaque,
        Transparent
    }

    public enum CalendarEventStatus
    {
        /// <summary>
        /// Tentative is the first member, so it is the default status and not Confirmed.
        /// </summary>
        Tentative,
        Confirmed,
        Canceled
    }

    public enum CalendarEventVisibility
    {
        Default,
        Confidential,
        Private,
        Public
    }

    public enum CalendarEventInviteStatus
    {
        /// <summary>
        /// None is the default (0) invite status, separate from the Tentative reply.
        /// </summary>
        None,
        Accepted,
        Declined,
        Tentative
    }
}
