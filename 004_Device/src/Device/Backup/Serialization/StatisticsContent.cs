/*
 * Carries per-type data statistics in a backup. StatRecord's constructor copies the name, type,
 * count and size from an IStatItem2. Fill writes those four values back into a StatItem, then
 * clears its IsDirtied flag and sets its statState to SyncState.Complete.
 */
using System;
using System.Reflection;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup.Serialization
{
    class StatisticsContent
    {
        public StatRecord[] Stats;
    }

    class StatRecord
    {
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public MobileDataType Type;
        [Obfuscation]
        public int Count;
        [Obfuscation]
        public long Size;

        public StatRecord(IStatItem2 item)
        {
            Name = item.Name;
            Type = item.Type;
            Count = item.Count;
            Size = item.Size;
        }

        public void Fill(StatItem item)
        {
            item.Name = Name;
            item.Type = Type;
            item.Count = Count;
            item.Size = Size;
            item.IsDirtied = false;
            item.statState = SyncState.Complete;
        }
    }
}
