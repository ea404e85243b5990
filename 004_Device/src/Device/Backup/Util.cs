/*
 * Maps a device path to the storage medium whose root path it begins with.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// some static method to get some info from device
    /// </summary>
    internal static class Util
    {
        public static StoreMedium GetStoreMedium(IStorageSpaceInfos storageInfos, string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Roots are tested card first, then external card, then memory, and the first
                // prefix match wins. With roots "Card", "ExternalCard" and "Phone", "Card/a.jpg"
                // gives Card and "ExternalCard/a.jpg" gives ExternalCard. An empty root matches
                // every path.
                if (path.StartsWith(storageInfos.Card.RootPath))
                {
                    return StoreMedium.Card;
                }
                else if (path.StartsWith(storageInfos.ExternalCard.RootPath))
                {
                    return StoreMedium.ExternalCard;
                }
                else if (path.StartsWith(storageInfos.Memory.RootPath))
                {
                    return StoreMedium.Memory;
                }
                else
                {
                    return StoreMedium.None;
                }
            }
            return StoreMedium.None;
        }
    }
}
