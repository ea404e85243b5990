/*
 * Declares the WeChat side of the message model. The manager is both a message resource manager
 * and a prepare-save-sync manager, and it adds an account and a contact list. WeChat threads,
 * items and attachments extend the shared interfaces with string chat ids, table and server ids,
 * and file paths.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IWeChatManager : IMsgResManager, IMobilePrepareSaveSync
    {
        IWeChatAccount Account { get; }
        IWeChatContactItemList Contacts { get; }
    }

    public interface IWeChatAccount
    {
        string Id { get; }
        string PhoneNumber { get; }
        string Name { get; }
        string HeadImage { get; }
    }

    public interface IWeChatThreadList : IMsgThreadList
    {
        /// <summary>
        /// Add returns the base IMsgThread, unlike Find, so reading Id or HeadImage needs a cast.
        /// The manager's Threads is typed as IMsgThreadList, so reaching these members needs a cast
        /// too.
        /// </summary>
        IMsgThread Add(string[] numbers, DateTime lastTime);
        IWeChatThread Find(string chatid);
    }

    public interface IWeChatThread : IMsgThread
    {
        string[] HeadImage { get; }
        string Id { get; }
    }

    public interface IWeChatMsgItemList : IMsgItemList
    {
        IWeChatMsgItem Add(MsgType type, string number, string body, DateTime time);
    }

    public interface IWeChatMsgItem : IMsgItem
    {
        int Id { get; }
        int TableId { get; }
        long ServerId { get; }
        MsgType MsgType { get; }
        MsgNoticeType NoticeType { get; }
        string ToNumber { get; }
        string ToName { get; }
    }

    public interface IWeChatAttachmentList : IAttachmentList
    {
    }

    public interface IWeChatAttachment : IAttachment
    {
        string PreviewPath { get; }
        string LocalPath { get; }
        string FileName { get; }
    }

    public interface IWeChatContactItemList : IMobileList<IWeChatContactItem>
    {
        IWeChatContactItem Add(string wechatid, string userName, WechatContactType type, int flag, string encodename);
        IWeChatContactItem Find(string userName);
    }

    public interface IWeChatContactItem
    {
        string WeChatId { get; }
        string UserName { get; }
        WechatContactType Type { get; }
        int CertificationFlag { get; }
        string EncodeUserName { get; }
        string Alias { get; }
        string Description { get; }
    }

    public enum MsgNoticeType
    {
        None,
        System,
        Revoke
    }

    /// <summary>
    /// Friend is 0, so a default contact type reads as Friend.
    /// </summary>
    public enum WechatContactType
    {
        Friend,
        ChatRoom,
        Official
    }
}
