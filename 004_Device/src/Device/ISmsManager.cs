/*
 * Declares the message model that SMS and chat sources share. A resource manager holds threads,
 * each thread holds items and number details, and items hold attachments. The Sms interfaces
 * narrow the generic ones by redeclaring Items, Find and the indexer with `new` to return Sms
 * types, and they add integer ids and SMS-only fields. IMsgThread2, ISmsThread2, IIOSAttachment
 * and IIOSSmsItem inherit nothing, so callers reach them only by casting an item or thread.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IMsgResManager
    {
        IMsgThreadList Threads { get; }
    }

    public interface IMsgThreadList : IMobileList<IMsgThread>
    {
        IMsgThread Find(string[] numbers);
    }

    public interface IMsgThread : IMobileItemSync
    {
        IMsgItemList Items { get; }
        IMsgNumberList NumberInfos { get; }
        string Snippet { get; }
        DateTime Time { get; }
        string DisplayName { get; }
        int MessageCount { get; }
        string ChatName { get; }
        SmsChatType ChatType { get; }
        string[] Numbers { get; }
    }

    public interface IMsgThread2
    {
        IThumbnailImage ChatIcon { get; }
        bool Hidden { get; }
    }

    public interface IMsgNumberList
    {
        int Count { get; }
        IMsgNumber this[int index] { get; }
    }

    public interface IMsgNumber
    {
        string Number { get; }
        string ContactName { get; set; }
        string UnCanonNumber { get; }
        string Country { get; }
    }

    public interface IMsgItemList : IMobileList<IMsgItem>
    {
        IMsgItem Add(string number, string body);
    }

    public interface IMsgItem
    {
        IAttachmentList Attachments { get; }
        string Number { get; }
        string Body { get; }
        DateTime Time { get; }
        SmsSendState SendState { get; }
        bool Read { get; }
        string ContactName { get; }
    }

    public interface IAttachmentList : IMobileList<IAttachment>
    {
        IAttachment Find(object id);
        IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType);
    }

    public interface IAttachment : IObjectIdKeyDataItem, IFileMedia
    {
    }

    public interface IIOSAttachment
    {
        string UID { get; }
    }

    public interface ISmsManager : IMobilePrepareSaveSync
    {
        ISmsThreadList Threads { get; }
        ISmsItemList AllSms { get; }
    }

    public interface ISmsThreadList : IMsgThreadList
    {
        ISmsThread Add(int id);
        ISmsThread Find(int id);
        /// <summary>
        /// This hides IMsgThreadList.Find(string[]). A call through an IMsgThreadList reference
        /// binds to the base declaration, so an implementer has to provide both.
        /// </summary>
        new ISmsThread Find(string[] numbers);
        ISmsThread Add(int id, string[] numbers, DateTime lastTime);
    }

    public interface ISmsThread : IMsgThread
    {
        new ISmsItemList Items { get; }
        bool AllRead { get; }
        int UnReadCount { get; }
        int Id { get; }
    }

    public interface ISmsThread2
    {
        string UID { get; }
    }

    public interface ISmsItemList : IMsgItemList
    {
        ISmsItem Add(SmsType smsType, string number, string body);
        ISmsItem Find(int id);
        new ISmsItem this[int index] { get; }
    }

    public interface ISmsItem : IMsgItem
    {
        SmsType SmsType { get; }
        string Subject { get; }
        bool Locked { get; }
        int Id { get; }
    }

    public interface IIOSSmsItem
    {
        string UID { get; }
        string MimeType { get; }
        byte[] Payload { get; }
    }

    public enum MsgType
    {
        Sms,
        Picture,
        Video,
        GifPicture
    }

    /// <summary>
    /// Unknown is 0, so a default SmsType value reads as Unknown.
    /// </summary>
    public enum SmsType
    {
        Unknown,
        Received,
        Sent,
        Draft,
        Outbox,
        Failed,
        Queued
    }

    public enum SmsChatType
    {
        Single,
        Group
    }

    /// <summary>
    /// Successful is the only value and equals 0, so an unset SendState also reads as Successful.
    /// </summary>
    public enum SmsSendState
    {
        Successful
    }

    /// <summary>
    /// The values are distinct bits so they can be combined: Send | NewThreadCanSave is 5, and
    /// NeedSaveThreadOperation is tested through bit value 2.
    /// </summary>
    [Flags]
    public enum SmsCapacitabilities
    {
        Send = 1,
        NeedSaveThreadOperation = 2,
        NewThreadCanSave = 4
    }

    public delegate void SmsNotificationEventHandler(object sender, SmsNotificationEventArgs e);

    /// <summary>
    /// Holds nothing beyond EventArgs, so a handler learns only that a notification was raised and
    /// by which sender.
    /// </summary>
    public class SmsNotificationEventArgs : EventArgs
    {
    }
}
