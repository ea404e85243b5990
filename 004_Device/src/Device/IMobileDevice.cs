/*
 * Declares the device facade: one disposable object that gives access to the connection, info,
 * settings, files, statistics, storage and one manager per data area, plus the small interfaces
 * those members use. IFileProvider and IFileConsumer are the two ends of a transfer, and
 * MemoryStreamConsumer implements both together. IEncodeParams carries the resolution, media type
 * and platform that EPEncodeParams packages.
 */
using System;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IMobileDevice : IDisposable
    {
        IDeviceConnection Connection { get; }
        IDeviceInfo DeviceInfo { get; }
        IDeviceSettings Settings { get; }
        IFileManager FileManager { get; }
        /// <summary>
        /// Returns a plain bool, unlike DeviceConnection.BeginConnect, which returns an async task.
        /// </summary>
        bool Connect();
        void DisConnect();
        IDataStatistics Statistics { get; }
        IStorageSpaceInfos StorageInfos { get; }
        IContactManager ContactManager { get; }
        ISmsManager SmsManager { get; }
        IPhotoManager PhotoManager { get; }
        IMusicManager MusicManager { get; }
        IVideoManager VideoManager { get; }
        IAppManager AppManager { get; }
        ICallManager CallManager { get; }
        IBlockedListManager BlockedListManager { get; }
        ICalendarManager CalendarManager { get; }
        IRingtoneManager RingtoneManager { get; }
        INotesManager NotesManager { get; }
        IBrowserMarkManager BrowserMarkManager { get; }
        IBrowserHistoryManager BrowserHistoryManager { get; }
        IRecordingManager RecordingManager { get; }
        IVoicemailManager VoicemailManager { get; }
        IReminderManager ReminderManager { get; }
        IAppDocumentManager AppDocumentManager { get; }
        IWeChatManager WeChatManager { get; }
        IAlarmClockManager AlarmManager { get; }
    }

    public interface IDeviceConnection
    {
    }

    public interface IDeviceInfo
    {
    }

    public interface IDeviceSettings
    {
        ISoundSetting Sound { get; }
        IWallpaperSetting Wallpaper { get; }
    }

    public interface IFileManager
    {
    }

    public interface IDaemonManager
    {
    }

    public interface IMediaLibManager
    {
    }

    public interface IWhatsappManager
    {
    }

    public interface IAppListManager
    {
    }

    public interface IFileProvider
    {
        /// <summary>
        /// MemoryStreamConsumer reports here the byte count of the content it currently holds.
        /// </summary>
        long Length { get; }
        Stream OpenRead();
    }

    public interface IFileConsumer
    {
        Stream OpenWrite();
    }

    public interface IEncodeParams
    {
        Size Resolution { get; }
        MediaType MediaType { get; }
        MobilePlatformID Platform { get; }
    }

    public interface IThumbnailImage
    {
    }

    /// <summary>
    /// The four capabilities are separate bits, so 3 means full system management together with
    /// full browse.
    /// </summary>
    [Flags]
    public enum DeviceCapacitabilities
    {
        AppFullSystemManagement = 1,
        AppFullBrowse = 2,
        AppPartialBrowse = 4,
        AppFullOperation = 8
    }

    /// <summary>
    /// The members have no explicit numbers, so they take 0 through 6 in declaration order;
    /// reordering them changes their numeric values.
    /// </summary>
    public enum MobilePlatformID
    {
        Unknown,
        All,
        IOS,
        iPad,
        MobileFeature,
        Backup,
        BackupDevice
    }
}
