/*
 * Declares the photo library as folders by path and category, with a camera-folder shortcut and a
 * separate favorite-folder list. Photos carry orientation, GPS coordinates and pixel resolution on
 * top of the file media fields.
 */
using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IPhotoManager : IMobilePrepareSaveSync
    {
        IPhotoFolderList Folders { get; }
        IFavoriteFolders FavoriteFolders { get; }
    }

    public interface IPhotoFolderList : IMobileList<IPhotoFolder>
    {
        IPhotoFolder CameraFolder { get; }
        IPhotoFolder Add(string path, MediaFolderCategory category);
    }

    public interface IPhotoFolder : IBaseFolder
    {
        IPhotoList Items { get; }
        string Path { get; }
    }

    public interface IPhotoList : IMobileList<IPhoto>
    {
        IPhoto Add(string destFileName);
    }

    public interface IPhoto : IObjectIdKeyDataItem, IFileMedia
    {
        PhotoOrientation Orientation { get; }
        double Latitude { get; }
        double Longitude { get; }
        Size Resolution { get; }
    }

    public enum PhotoOrientation
    {
        /// <summary>
        /// Normal is the only orientation defined.
        /// </summary>
        Normal
    }
}
