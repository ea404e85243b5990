/*
 * One alarm entry in a backup, whose properties read and write an AlarmClockRecord. It is built
 * from a stored record when AlarmClockList loads, or from separate values when the list adds a new
 * alarm. Assign copies another IAlarmClock onto it.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Misc;

namespace ZALRELIN.Device.Backup
{
    internal class AlarmClock : DeviceObject<AlarmClockRecord>, IAlarmClock
    {
        private AlarmClockManager owner;
        public AlarmClock(AlarmClockManager owner, AlarmClockRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Fills only the values passed in. Id is set afterwards by AlarmClockList.Add, and
        /// RingTone, Enabled and UID keep the record's defaults.
        /// </summary>
        public AlarmClock(AlarmClockManager owner, string label, int hour, int minutes, AlarmRepeats repeats, bool snooze,
            bool vibrate)
        {
            this.owner = owner;
            this.Record.Label = label;
            this.Record.Hour = hour;
            this.Record.Minute = minutes;
            this.Record.Repeat = repeats;
            this.Record.Snooze = snooze;
            this.Record.Vibrate = vibrate;
        }
        /// <summary>
        /// Copies through the public setters, so every value ends up in Record. Id is not set by
        /// these lines.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IAlarmClock src = source as IAlarmClock;
            if (src != null)
            {
                this.Label = src.Label;
                this.Vibrate = src.Vibrate;
                this.RingTone = src.RingTone;
                this.Repeat = src.Repeat;
                this.Hour = src.Hour;
                this.Minutes = src.Minutes;
                this.Snooze = src.Snooze;
                this.Enabled = src.Enabled;
                this.UID = src.UID;
            }
        }
        #region IAlarmClock 成员

        public string Label
        {
            get { return Record.Label; }
            set { Record.Label = value; }
        }

        public string RingTone
        {
            get { return Record.RingTone; }
            set { Record.RingTone = value; }
        }

        public bool Enabled
        {
            get { return Record.Enabled; }
            set { Record.Enabled = value; }
        }

        public int Hour
        {
            get { return Record.Hour; }
            set { Record.Hour = value; }
        }

        /// <summary>
        /// Maps to Record.Minute: the interface name and the record field differ.
        /// </summary>
        public int Minutes
        {
            get { return Record.Minute; }
            set { Record.Minute = value; }
        }

        public AlarmRepeats Repeat
        {
            get { return Record.Repeat; }
            set { Record.Repeat = value; }
        }

        public bool Vibrate
        {
            get { return Record.Vibrate; }
            set { Record.Vibrate = value; }
        }

        public bool Snooze
        {
            get { return Record.Snooze; }
            set { Record.Snooze = value; }
        }

        #endregion

        #region IRWIntIdKeyDataItem 成员

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        #endregion

        #region IIntIdKeyDataItem 成员

        public string UID
        {
            get { return Record.UID; }
            set { Record.UID = value; }
        }

        #endregion
    }
}
