/*
 * Declares the music library as a list of audio items and a list of playlists, where playlist
 * items point at media by id. A playlist item keeps the raw MediaId next to an IPlayableMedia
 * view. Playlists can be normal, smart or folder lists and carry a ParentId. Smart lists hold
 * their criteria and info as opaque byte arrays.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IMusicManager : IMobilePrepareSaveSync
    {
        IAudioList Musics { get; }
        IPlaylists Playlists { get; }
    }

    public interface IAudioList : IMobileList<IAudio>
    {
        IAudio Add(string destFileName);
    }

    public interface IAudio : IObjectIdKeyDataItem, IFileMedia, IPlayableMedia
    {
    }

    public interface IAudioCategoryList
    {
    }

    public interface IPlaylists : IMobileList<IPlaylist>
    {
        IPlaylist Find(object id);
        IPlaylist Add(string name);
    }

    public interface IPlaylist : IObjectIdKeyDataItem
    {
        IPlaylistItems Items { get; }
        object ParentId { get; }
        string Title { get; }
        int PlayOrder { get; }
        MediaFolderCategory Category { get; }
        PlaylistType Type { get; }
        MediaFolderKind Kind { get; }
        byte[] SmartCriteria { get; }
        byte[] SmartInfo { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
    }

    public interface IPlaylistItems : IMobileList<IPlaylistItem>
    {
        /// <summary>
        /// Items are added by the id of a media entry, not by a file name.
        /// </summary>
        IPlaylistItem Add(object mediaId);
    }

    public interface IPlaylistItem : IObjectIdKeyDataItem
    {
        object MediaId { get; }
        int Order { get; }
        IPlayableMedia Media { get; }
    }

    public enum PlaylistType
    {
        Normal,
        Smart,
        Folder
    }
}
