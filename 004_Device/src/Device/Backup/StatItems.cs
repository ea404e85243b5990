/*
 * A list of statistics items searched by data type; each search is a linear scan that returns the
 * first match.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    internal class StatItems : List<IStatItem2>, IStatItems
    {
        /// <summary>
        /// A shared placeholder that Get returns for absent types. One instance serves every
        /// StatItems list, so it should be treated as read-only.
        /// </summary>
        private static readonly StatItem empty = new StatItem();

        public IStatItem2 Find(MobileDataType type)
        {
            foreach (IStatItem2 item in this)
            {
                if (item.Type == type)
                {
                    return item;
                }
            }
            // Find returns null for an absent type, whereas Get returns the placeholder.
            return null;
        }

        public bool Contains(MobileDataType type)
        {
            foreach (IStatItem2 item in this)
            {
                if (item.Type == type)
                {
                    return true;
                }
            }
            return false;
        }

        public IStatItem2 Get(MobileDataType type)
        {
            foreach (IStatItem2 item in this)
            {
                if (item.Type == type)
                {
                    return item;
                }
            }
            return empty;
        }
    }
}
