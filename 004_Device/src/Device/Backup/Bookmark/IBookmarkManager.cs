/*
 * Declares the contracts for two device data sets: blocked call numbers and browser bookmarks.
 * Each is reached through a manager that implements IMobilePrepareSaveSync and exposes one list
 * extending IMobileList with a typed Add. Bookmarks form a tree through ParentId, and each entry
 * has a Type of bookmark or folder.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IBlockedListManager : IMobilePrepareSaveSync
    {
        IBlockedCallList BlockedList { get; }
    }

    public interface IBlockedCallList : IMobileList<IBlockedCallItem>
    {
        /// <summary>
        /// Both number forms passed in come back on the returned item as Number and UnCanonNumber.
        /// </summary>
        IBlockedCallItem Add(string number, string unCanonNumber);
    }

    public interface IBlockedCallItem
    {
        string Number { get; }
        string UnCanonNumber { get; }
        int Id { get; }
    }

    public interface IBrowserMarkManager : IMobilePrepareSaveSync
    {
        IBookmarkList Bookmarks { get; }
    }

    public interface IBookmarkList : IMobileList<IBookmark>
    {
        /// <summary>
        /// parentid places the new entry under the item with that Id, and type chooses bookmark or
        /// folder.
        /// </summary>
        IBookmark Add(string title, string url, int parentid, BookmarkType type);
    }

    public interface IBookmark
    {
        int Id { get; }
        string Title { get; }
        string Url { get; }
        BookmarkType Type { get; }
        BookmarkSpecialType SpecialType { get; }
        BookmarkKind Kind { get; }
        int ChildrenCount { get; }
        int Position { get; }
        bool Read { get; }
        int ParentId { get; }
    }

    public enum BookmarkType
    {
        /// <summary>
        /// Bookmark is the first member, so it is the default (0) value of a BookmarkType.
        /// </summary>
        Bookmark,
        Folder
    }

    public enum BookmarkSpecialType
    {
        None,
        BookmarksBar,
        BookmarksMenu,
        ReadingList
    }

    public enum BookmarkKind
    {
        Normal,
        Special
    }
}
