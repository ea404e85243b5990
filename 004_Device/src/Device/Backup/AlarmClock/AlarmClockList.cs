/*
 * Saves the backup's alarm list as the plist AlarmClock.list and tracks the next free alarm Id.
 * OnLoad rebuilds AlarmClock objects from the records and raises maxId to the highest stored Id.
 * Add gives each new alarm the next value.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Misc;
using System.Collections;

namespace ZALRELIN.Device.Backup
{
    internal class AlarmClockList : ReadWriteSyncItemList<AlarmClock, IAlarmClock>, IAlarmClockList
    {
        private const string ListFileName = "AlarmClock.list";

        private AlarmClockManager owner;
        /// <summary>
        /// Highest alarm Id seen so far. It is only ever increased.
        /// </summary>
        private int maxId;

        public AlarmClockList(AlarmClockManager manager)
        {
            owner = manager;
        }

        /// <summary>
        /// Changes are accepted only when the write succeeds, so after a failed save they stay
        /// pending for the next attempt.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            AlarmClockContent content = new AlarmClockContent();
            content.Alarms = GetRecords<AlarmClockRecord>();
            bool ret = owner.Device.FileManager.SavePList(ListFileName, content);
            if (ret)
                AcceptChanges();
            return ret;
        }

        /// <summary>
        /// Each loaded item is accepted right away, so it is not treated as a new change when the
        /// list is next saved.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            AlarmClockContent content = owner.Device.FileManager.LoadPList<AlarmClockContent>(ListFileName);
            if (content != null)
            {
                foreach (AlarmClockRecord source in content.Alarms)
                {
                    AlarmClock newItem = new AlarmClock(owner, source);
                    if (newItem.Id > maxId)
                        maxId = newItem.Id;
                    ListAdd(newItem);
                    newItem.AcceptChanges();
                }
            }
            return true;
        }

        public IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
        {
            AlarmClock newItem = new AlarmClock(owner, label, hour, minutes, repeats, snooze, vibrate);
            // The Id is set before Add. After loading ids 2 and 4, the new alarm gets 5.
            newItem.Id = ++maxId;
            this.Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Linear search that returns the first alarm with this id, or null when none matches.
        /// </summary>
        public IAlarmClock Find(int id)
        {
            using (IEnumerator<IAlarmClock> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IAlarmClock current = enumerator.Current;
                    if (current.Id == id)
                        return current;
                }
            }
            return null;
        }
    }
}
