/*
 * Declares the shared shape of a file-backed media item with optional playback metadata, the
 * folder shape that photo and video folders build on, and the enums that classify media and
 * describe folder and media abilities. The manager files pair IFileMedia with IPlayableMedia and
 * an id-keyed item base to form each concrete item type. Content moves through Get and Put. Get
 * takes a consumer that opens a write stream, Put takes a provider that opens a read stream, and
 * both report through a completion callback with caller state.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IFileMedia
    {
        string Path { get; }
        long Size { get; }
        string Title { get; }
        MediaType MediaType { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        /// <summary>
        /// The consumer's only member is OpenWrite, so the media's bytes go into whatever stream
        /// the consumer opens.
        /// </summary>
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
        IAsyncTask Put(IFileProvider provider, SyncCompletedHandler completed, object userState);
    }

    public interface IPlayableMedia
    {
        double Duration { get; }
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        int Year { get; }
    }

    public interface IBaseFolder
    {
        string Title { get; }
        MediaFolderCategory Category { get; }
        MediaFolderKind Kind { get; }
    }

    public interface IFavoriteFolders : IMobileList<IBaseFolder>
    {
    }

    public enum MediaType
    {
        None = 0,
        /// <summary>
        /// Unknown and None are the same value 0, so at run time the two names cannot be told
        /// apart.
        /// </summary>
        Unknown = None,
        Image = 1,
        /// <summary>
        /// Photo is the same value as Image (1).
        /// </summary>
        Photo = Image,
        Audio = 2,
        Video = 3,
        Application = 4
    }

    public enum MediaCategoryType
    {
        Music,
        Video,
        Ringtone,
        Recording,
        Voicemail
    }

    public enum MediaFolderCategory
    {
        Others,
        Camera,
        CameraRoll
    }

    [Flags]
    public enum MediaFolderKind
    {
        Smart = 1
    }

    [Flags]
    public enum MediaAttributes
    {
        Readonly = 1,
        Editable = 2,
        Accessible = 4,
        StatAccessible = 8,
        CanAddChild = 16,
        CanRename = 32,
        CanDelete = 64
    }

    /// <summary>
    /// Each member is a distinct power of two, so any set of abilities fits in one int. The highest
    /// member, 65536, is bit 16.
    /// </summary>
    [Flags]
    public enum MediaCapacitability
    {
        Read = 1,
        Write = 2,
        StatLoad = 4,
        Clear = 8,
        Add = 16,
        Delete = 32,
        Category = 64,
        Accessible = 128,
        Editable = 256,
        StatAccessible = 512,
        AddFile = 1024,
        Enumerate = 2048,
        Remove = 4096,
        Rename = 8192,
        UnLimitedEncode = 16384,
        NeedAppendSuffix = 32768,
        NeedConvertWP7File = 65536
    }

    public enum FavoriteSubClass
    {
        None,
        Favorites,
        Hidden,
        Shared
    }
}
