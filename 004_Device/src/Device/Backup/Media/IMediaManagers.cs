/*
 * Declares the video, ringtone and recording managers. Each is a prepare/save sync object that
 * exposes a list whose Add creates an entry. Video folders and items reuse IBaseFolder, IFileMedia
 * and IPlayableMedia. Videos add a pixel resolution, and ringtones add a type.
 */
using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IVideoManager : IMobilePrepareSaveSync
    {
        IVideoFolderList Folders { get; }
    }

    public interface IVideoFolderList : IMobileList<IVideoFolder>
    {
        IVideoFolder CameraFolder { get; }
        IVideoFolder Add(string path, MediaFolderCategory category);
    }

    public interface IVideoFolder : IBaseFolder
    {
        IVideoList Items { get; }
        string Path { get; }
    }

    public interface IVideoList : IMobileList<IVideo>
    {
        IVideo Add(string destFileName);
    }

    public interface IVideo : IObjectIdKeyDataItem, IFileMedia, IPlayableMedia
    {
        Size Resolution { get; }
    }

    public interface IRingtoneManager : IMobilePrepareSaveSync
    {
        IRingtoneList Ringtones { get; }
    }

    public interface IRingtoneList : IMobileList<IRingtone>
    {
        IRingtone Add(string destFileName);
    }

    public interface IRingtone : IObjectIdKeyDataItem, IFileMedia, IPlayableMedia
    {
        RingtoneType Type { get; }
    }

    public enum RingtoneType
    {
        Ringtone,
        TextTone,
        Alert
    }

    public interface IRecordingManager : IMobilePrepareSaveSync
    {
        IRecordingList Recordings { get; }
    }

    public interface IRecordingList : IMobileList<IRecordingMedia>
    {
        /// <summary>
        /// The other Add methods take a single destination name. This one takes the recording's
        /// time and duration along with both a local file path and a device file name.
        /// </summary>
        IRecordingMedia Add(DateTime time, double duration, string filepath, string title, string devfilename);
    }

    public interface IRecordingMedia : IObjectIdKeyDataItem, IFileMedia, IPlayableMedia
    {
    }
}
