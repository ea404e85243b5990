/*
 * Declares an alarm manager's list of alarms and the fields of each alarm, with the repeat days
 * kept as bit flags.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IAlarmClockManager : IMobilePrepareSaveSync
    {
        IAlarmClockList Alarms { get; }
    }

    public interface IAlarmClockList : IMobileList<IAlarmClock>
    {
        IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate);
    }

    public interface IAlarmClock
    {
        int Id { get; }
        string Label { get; }
        bool Vibrate { get; }
        string RingTone { get; }
        AlarmRepeats Repeat { get; }
        int Hour { get; }
        int Minutes { get; }
        bool Snooze { get; }
        bool Enabled { get; }
        string UID { get; }
    }

    /// <summary>
    /// Each weekday is its own bit: Monday through Friday is 1+2+4+8+16 = 31, and every day is 127.
    /// </summary>
    [Flags]
    public enum AlarmRepeats
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }
}
