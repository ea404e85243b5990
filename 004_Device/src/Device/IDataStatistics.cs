/*
 * Declares per-type statistics and storage-space reporting. Stats enumerates items that carry a
 * count, dirty flag, name, data type and size. The storage infos describe memory, card and
 * external card with total, available and used amounts, medium and mount state.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IDataStatistics
    {
        IStatItems Stats { get; }
    }

    /// <summary>
    /// Adds no members to IDataStatistics.
    /// </summary>
    public interface IDataStatistics2 : IDataStatistics
    {
    }

    public interface IStatItem
    {
        int Count { get; }
        bool IsDirtied { get; }
    }

    public interface IStatItem2 : IStatItem
    {
        string Name { get; }
        MobileDataType Type { get; }
        long Size { get; }
    }

    /// <summary>
    /// Enumerates IStatItem2, so callers get name, type and size without casting from IStatItem.
    /// </summary>
    public interface IStatItems : IEnumerable<IStatItem2>
    {
    }

    public interface IStorageSpaceInfos
    {
        IStorageSpaceInfo Card { get; }
        IStorageSpaceInfo ExternalCard { get; }
        IStorageSpaceInfo Memory { get; }
    }

    public interface IStorageSpaceInfo
    {
        string RootPath { get; }
        string Name { get; }
        long Total { get; }
        long Available { get; }
        long Used { get; }
        StoreMedium StoreMedium { get; }
        StorageMountState MountState { get; }
    }

    public enum MobileDataType
    {
        Contacts,
        Sms,
        MMS,
        Msg,
        AppInfo,
        Photos,
        Musics,
        Movies,
        Calllog,
        Events,
        Playlists,
        Medias,
        Books,
        Recordings,
        Ringtones,
        Cameras,
        UserData,
        Pictures
    }

    public enum StoreMedium
    {
        None,
        Memory,
        Card,
        ExternalCard
    }

    public enum StorageMountState
    {
        Mounted
    }
}
