/*
 * Declares the contracts of an app manager. It holds a list of apps that can be added from a file
 * name or found by package name. Each app carries its metadata and a list of its data folders.
 * Flag enums describe app attributes and install options.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IAppManager : IMobilePrepareSaveSync
    {
        IAppItemList Applications { get; }
    }

    public interface IAppItemList : IMobileList<IDeviceAppItem>
    {
        IDeviceAppItem Add(string fileName);
        IDeviceAppItem Find(string packageName);
    }

    public interface IAppDataAppItem
    {
        IAppDataItemList Appdatas { get; }
    }

    public interface IDeviceAppItem : IAppDataAppItem, IFileMedia
    {
        int Id { get; }
        string PackageName { get; }
        string DisplayName { get; }
        string Version { get; }
        int VersionCode { get; }
        long CacheSize { get; }
        long DataSize { get; }
        long Memory { get; }
        IDictionary<string, string> Permissions { get; }
        string DataPath { get; }
        bool IsSystem { get; }
        AppAttributes AppAttributes { get; }
        string IconUrl { get; }
    }

    public interface IAppDataItemList : IMobileList<IAppDataItem>
    {
        IAppDataItem Add(string directory, string fullName, StoreMedium storeMedium);
    }

    public interface IAppDataItem : IFileMedia
    {
        string Directory { get; }
    }

    /// <summary>
    /// Values are single bits and combine: System | Hidden is 3, and None (0) means no attribute is
    /// set.
    /// </summary>
    [Flags]
    public enum AppAttributes
    {
        None = 0,
        System = 1,
        Hidden = 2,
        FileSharing = 4
    }

    public enum AppInstallMedia
    {
        Internal,
        External
    }

    /// <summary>
    /// Options combine as bits, so Replace | KeepData is 3.
    /// </summary>
    [Flags]
    public enum AppInstallOptions
    {
        None = 0,
        Replace = 1,
        KeepData = 2
    }

    public delegate void SyncAppListHandle(object sender, EventArgs e);
}
