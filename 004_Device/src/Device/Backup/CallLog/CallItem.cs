/*
 * Wraps one CalllogRecord as a call-log entry exposed through ICallItem, and each property reads
 * and writes that record directly instead of keeping its own copy. Time is kept in the record as
 * UTC and shown as local time. Duration is kept in the record as a count of seconds, so the record
 * holds the stored form that gets serialized.
 */
using System;

using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    partial class CallItem : DeviceObject<CalllogRecord>, ICallItem
    {
        private CalllogManager owner;

        /// <summary>
        /// Used when loading: the record comes from the saved list and is wrapped as is, with no
        /// time or duration conversion.
        /// </summary>
        public CallItem(CalllogManager owner, CalllogRecord callLog)
            : base(callLog)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Used for new entries: the local time is converted to UTC and the TimeSpan to seconds
        /// before they reach the record. Id is left for the caller to set, which CallItemList.Add
        /// does right after.
        /// </summary>
        public CallItem(CalllogManager owner, String number, DateTime time,
            TimeSpan duration, CallType calltype)
        {
            this.owner = owner;
            this.Record.Number = number;
            this.Record.Time = DateTimeUtility.LocalToUtc(time);
            this.Record.Duration = duration.TotalSeconds;
            this.Record.CallType = calltype;
        }

        /// <summary>
        /// Copies the call fields only when the source implements ICallItem. Id is not among them,
        /// so the target keeps its own Id while UID is taken from the source.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            ICallItem src = source as ICallItem;
            if (src != null)
            {
                this.ContactId = src.ContactId;
                this.Number = src.Number;
                this.Time = src.Time;
                this.CallType = src.CallType;
                this.Duration = src.Duration;
                this.ContactName = src.ContactName;
                this.Location = src.Location;
                this.ServiceProvider = src.ServiceProvider;
                this.ExtCallType = src.ExtCallType;
                this.Read = src.Read;
                this.UID = src.UID;
            }
        }

        #region ICallItem member
        public String Number
        {
            get { return this.Record.Number; }
            set { this.Record.Number = value; }
        }

        /// <summary>
        /// Round-trips through DateTimeUtility: setting a local time stores its UTC value, and
        /// reading converts it back to local.
        /// </summary>
        public DateTime Time
        {
            get { return DateTimeUtility.UtcToLocal(this.Record.Time); }
            set { this.Record.Time = DateTimeUtility.LocalToUtc(value); }
        }

        /// <summary>
        /// Stored as fractional seconds, so a span of 1 minute 30 seconds is saved as 90 and read
        /// back as the same span.
        /// </summary>
        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(this.Record.Duration); }
            set { this.Record.Duration = value.TotalSeconds; }
        }

        public CallType CallType
        {
            get { return this.Record.CallType; }
            set { this.Record.CallType = value; }
        }

        public int ContactId
        {
            get { return this.Record.ContactId; }
            set { this.Record.ContactId = value; }
        }

        public string ContactName
        {
            get { return this.Record.ContactName; }
            set { this.Record.ContactName = value; }
        }

        public string Location
        {
            get { return this.Record.Location; }
            set { this.Record.Location = value; }
        }

        public string ServiceProvider
        {
            get { return this.Record.ServiceProvider; }
            set { this.Record.ServiceProvider = value; }
        }

        public ExtCallType ExtCallType
        {
            get { return this.Record.ExtCallType; }
            set { this.Record.ExtCallType = value; }
        }

        public Int32 Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        public string UID
        {
            get
            {
                return this.Record.UID;
            }
            set
            {
                Record.UID = value;
            }
        }


        public Boolean Read
        {
            get { return this.Record.Read; }
            set { this.Record.Read = value; }
        }
        #endregion
    }
}
