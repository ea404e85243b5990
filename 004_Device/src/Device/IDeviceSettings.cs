/*
 * Declares device settings for wallpapers and sounds. Wallpapers are file media with a screen
 * target and a still, dynamic or live kind. The sound setting names the tone for each event and
 * holds the vibration and click toggles.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IWallpaperSetting
    {
        IWallpaperList Items { get; }
    }

    public interface IWallpaperList : IMobileList<IWallpaper>
    {
        /// <summary>
        /// The category parameter is a WallpaperType, so Both is one of its accepted values.
        /// </summary>
        IWallpaper Add(string fileName, WallpaperType category);
    }

    public interface IWallpaper : IFileMedia
    {
        WallpaperType Type { get; }
        WallpaperKind Kind { get; }
    }

    public enum WallpaperType
    {
        HomeScreen,
        LockScreen,
        Both
    }

    public enum WallpaperKind
    {
        Still,
        Dynamic,
        Live
    }

    public interface ISoundSetting
    {
        string CallRingtone { get; }
        string SmsRingtone { get; }
        string NewmailRingtone { get; }
        string VoicemailRingtone { get; }
        string SentMailRingtone { get; }
        string SentTweetRingtone { get; }
        string CalendarAlartRingtone { get; }
        string ReminderAlertRingtone { get; }
        string FacebookPostRingtone { get; }
        string AirDropRingtone { get; }
        bool SilentVibrate { get; }
        bool RingVibrate { get; }
        bool LockSound { get; }
        bool KeyboardSound { get; }
    }
}
