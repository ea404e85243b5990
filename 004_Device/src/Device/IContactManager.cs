/*
 * Declares the contact side of the device model: contacts with name parts, groups tied to an
 * account, accounts with a kind and an add permission, and the labels used for phone, email and
 * other properties. It also declares the call log manager, whose items link to a contact by id and
 * name and record number, time, duration and direction. ExtCallType separates ordinary calls from
 * FaceTime audio and video. Both managers follow the prepare/save sync pattern and expose their
 * data as mobile lists.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactManager : IMobilePrepareSaveSync
    {
        IContactList Contacts { get; }
        IContactGroupList Groups { get; }
        IContactAccountList Accounts { get; }
        IContactPropertyLabelList Labels { get; }
    }

    public interface IContactList : IMobileList<IContact>
    {
        IContact FindByNumber(string number);
    }

    public interface IContact
    {
        string FullName { get; }
        int Id { get; }
        string GivenName { get; }
        string MiddleName { get; }
        string FamilyName { get; }
    }

    public interface IContactGroupList : IMobileList<IContactGroup>
    {
    }

    public interface IContactGroup
    {
        int Id { get; }
        string Name { get; }
        string Note { get; }
        string AccountName { get; }
        string AccountType { get; }
    }

    public interface IContactAccountList : IMobileList<IContactAccount>
    {
    }

    public interface IContactAccount
    {
        string Name { get; }
        string Type { get; }
        AccountKind Kind { get; }
        bool CanAdd { get; }
    }

    public interface IContactPropertyLabelList : IMobileList<IContactPropertyLabel>
    {
    }

    public interface IContactPropertyLabel
    {
        int Id { get; }
        string Name { get; }
        string LabelName { get; }
        /// <summary>
        /// LabelType says whether a label is System or Custom, while Kind says which sort of
        /// property the label belongs to.
        /// </summary>
        PropertyLabelType LabelType { get; }
        PropertyLabelKind Kind { get; }
    }

    public enum ContactCapacitabilities
    {
        All
    }

    public enum AccountKind
    {
        Local,
        Exchange,
        CardDAV,
        Other
    }

    public enum PropertyLabelType
    {
        Custom,
        System
    }

    public enum PropertyLabelKind
    {
        Phone,
        Email,
        Url,
        Address,
        Date,
        RelatedName,
        InstantMessage,
        SocialProfile
    }

    public interface ICallManager : IMobilePrepareSaveSync
    {
        ICallItemList CallLog { get; }
    }

    public interface ICallItemList : IMobileList<ICallItem>
    {
        /// <summary>
        /// Only the number, time, duration and direction are passed in. The contact id, name,
        /// location and other item fields are not arguments.
        /// </summary>
        ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype);
    }

    public interface ICallItem
    {
        int Id { get; }
        int ContactId { get; }
        string Number { get; }
        DateTime Time { get; }
        CallType CallType { get; }
        TimeSpan Duration { get; }
        string ContactName { get; }
        string Location { get; }
        string ServiceProvider { get; }
        ExtCallType ExtCallType { get; }
        bool Read { get; }
        /// <summary>
        /// A string identifier kept apart from the integer Id.
        /// </summary>
        string UID { get; }
    }

    public enum CallType
    {
        Incoming,
        Outgoing,
        Missed,
        Unanswered
    }

    public enum ExtCallType
    {
        Phone,
        FaceTimeAudio,
        FaceTimeVideo
    }

    public enum CallCapacitabilities
    {
        CallLog
    }

    /// <summary>
    /// The handler takes plain EventArgs, so the event itself carries no call details in its
    /// arguments.
    /// </summary>
    public delegate void CallInEventHandler(object sender, EventArgs e);
}
