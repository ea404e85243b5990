/*
 * Declares notes as folders of items. Each item has a title, content, author, summary and times,
 * plus a list of attachments that are IFileMedia and so move through Get and Put. The manager
 * supports both prepare/save and write sync. Folders and items carry integer ids rather than the
 * object ids used by media items.
 */
using System;

namespace ZALRELIN.Device
{
    public interface INotesManager : IMobilePrepareSaveSync, IMobileWriteSync
    {
        INoteFolderList Folders { get; }
    }

    public interface INoteFolderList : IMobileList<INoteFolder>
    {
        INoteFolder Add(string folderName);
    }

    public interface INoteFolder
    {
        INoteItemList Items { get; }
        string Title { get; }
        MediaFolderCategory Category { get; }
        MediaFolderKind Kind { get; }
        int Id { get; }
    }

    public interface INoteItemList : IMobileList<INoteItem>
    {
        INoteItem Add(string title, string content);
    }

    public interface INoteItem
    {
        INoteAttachmentList Attachments { get; }
        int Id { get; }
        string Title { get; }
        string Author { get; }
        string Content { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        string Summary { get; }
    }

    public interface INoteAttachmentList : IMobileList<INoteAttachment>
    {
        INoteAttachment Add(string fileName);
    }

    public interface INoteAttachment : IFileMedia
    {
    }
}
