/*
 * Round-trip tests for record kinds: contacts with their accounts, groups and property labels,
 * text threads named from contacts, voicemails with audio, the call log, and calendars with
 * events. Each test goes through MediaKindsTests.RoundTrip wrapped in InZone with the
 * America/New_York zone id. The devices are cast to BackupDevice to reach concrete lists and
 * FileManager. Times are compared as UTC instants through SameTime. Several tests check that
 * records added after a load take the next id. The call-log test runs twice, once with a recorded
 * manufacturer and once without, to show how stored call types are read in each case.
 */
using System;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;
using Xunit;
using static DrFone.Tests.BackupDeviceTests;

namespace DrFone.Tests
{
    /// <summary>Contacts, voicemail, call log and calendars written to a backup, then read back.</summary>
    public class RecordKindsTests
    {
        /// <summary>
        /// A Local-kind time. It is compared through SameTime.
        /// </summary>
        static readonly DateTime When = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Local);
        /// <summary>
        /// This uses the same formula as MediaKindsTests.Picture, cut at 700 bytes.
        /// </summary>
        static readonly byte[] Greeting = Enumerable.Range(0, 700).Select(i => (byte)(i * 3)).ToArray();

        /// <summary>fill runs on a new archive in Backup mode, check on it in Restore mode; local time is off UTC.</summary>
        static void RoundTrip(Action<BackupDevice> fill, Action<BackupDevice> check)
        {
            // The lambdas cast the IMobileDevice back to BackupDevice, which is the type
            // MediaKindsTests.RoundTrip creates. That run uses the password pw.
            InZone("America/New_York", () => MediaKindsTests.RoundTrip(d => fill((BackupDevice)d), d => check((BackupDevice)d)));
        }

        static void Done(IAsyncTask task)
        {
            // This is equivalent to MediaKindsTests.Ok.
            Assert.True(task.WaitDone());
        }

        static void SameTime(DateTime expected, DateTime actual)
        {
            // Both sides go to UTC so the Kind of the value read back does not matter, only the
            // instant.
            Assert.Equal(expected.ToUniversalTime(), actual.ToUniversalTime());
        }

        [Fact]
        public void ContactsGroupsAccountsLabelsRoundTripAndNameMessages()
        {
            RoundTrip(device =>
            {
                IContactManager contacts = device.ContactManager;
                ((ContactAccountList)contacts.Accounts).Add(new ContactAccount(new ContactAccountRecord
                { Name = "ann@example.com", Type = "CardDAV", Kind = AccountKind.CardDAV, CanAdd = true }));
                ((ContactGroupList)contacts.Groups).Add(new ContactGroup(new ContactGroupRecord
                { Id = 3, Name = "Family", Note = "close", AccountName = "ann@example.com", AccountType = "CardDAV" }));
                ((ContactPropertyLabelList)contacts.Labels).Add(new ContactPropertyLabel(new ContactPropertyLabelRecord
                { Id = 5, Name = "_$!<Mobile>!$_", LabelName = "mobile", LabelType = PropertyLabelType.System, Kind = PropertyLabelKind.Phone }));
                // The contact lists are cast to their concrete types so records with fixed ids can
                // be added directly.
                ContactList list = (ContactList)contacts.Contacts;
                // The group entry refers to group Id 3, added above. The phone's LabelName matches
                // the LabelName of the label added above.
                list.Add(new Contact(new ContactRecord
                {
                    Id = 7, GivenName = "Ann", MiddleName = "B", FamilyName = "Lee", CreateTime = When,
                    Groups = new[] { new ContactRecord.GroupPropertyRecord { GroupId = 3 } },
                    PhoneNumbers = new[] { new ContactRecord.NormalPropertyRecord { LabelName = "mobile", Value = "+1 (555) 0100" } },
                }));
                // This record has no name parts, only FullName, which reads back unchanged.
                list.Add(new Contact(new ContactRecord { Id = 8, FullName = "Dr. Bob", Emails = new[] { new ContactRecord.NormalPropertyRecord { Value = "bob@example.com" } } }));
                // The four lists are saved one at a time, in this order.
                foreach (object part in new object[] { contacts.Accounts, contacts.Groups, contacts.Labels, contacts.Contacts })
                    Done(((IMobileWriteSync)part).Save(null, null));

                // The thread's number is the first contact's number without spaces or parentheses.
                // On restore, its name and the item's ContactName read back as that contact's full
                // name.
                ISmsThread thread = device.SmsManager.Threads.Add(0, new[] { "+15550100" }, When);
                thread.Items.Add(SmsType.Received, "+15550100", "Hi");
                Done(((IMobileWriteSync)device.SmsManager.Threads).Save(null, null));
            }, device =>
            {
                IContactManager contacts = device.ContactManager;
                // This purpose fills all four lists, and each one is read below.
                Done(contacts.PrepareSave(PurposeOfPrepareSave.UpdateToDeviceConnectioin, null, null));
                IContactAccount account = Assert.Single(contacts.Accounts.Cast<IContactAccount>());
                Assert.Equal(new object[] { "ann@example.com", "CardDAV", AccountKind.CardDAV, true }, new object[] { account.Name, account.Type, account.Kind, account.CanAdd });
                IContactGroup group = Assert.Single(contacts.Groups.Cast<IContactGroup>());
                Assert.Equal(new object[] { 3, "Family", "close", "ann@example.com", "CardDAV" }, new object[] { group.Id, group.Name, group.Note, group.AccountName, group.AccountType });
                IContactPropertyLabel label = Assert.Single(contacts.Labels.Cast<IContactPropertyLabel>());
                Assert.Equal(new object[] { 5, "_$!<Mobile>!$_", "mobile", PropertyLabelType.System, PropertyLabelKind.Phone }, new object[] { label.Id, label.Name, label.LabelName, label.LabelType, label.Kind });
                // The first FullName is the given, middle and family names joined by single
                // spaces. The second was stored as given.
                Assert.Equal(new[] { "Ann B Lee", "Dr. Bob" }, contacts.Contacts.Cast<IContact>().Select(c => c.FullName));

                // The query has spaces where the stored value has parentheses, yet it finds the
                // contact.
                IContact ann = contacts.Contacts.FindByNumber("+1 555 0100");
                Assert.Equal(new object[] { 7, "Ann", "B", "Lee" }, new object[] { ann.Id, ann.GivenName, ann.MiddleName, ann.FamilyName });
                ContactRecord record = ((Contact)ann).Record;
                Assert.Equal(3, Assert.Single(record.Groups).GroupId);
                SameTime(When, record.CreateTime);
                // A number with no matching contact gives null.
                Assert.Null(contacts.Contacts.FindByNumber("+15550199"));
                // The second contact's email list comes back with its single entry.
                Assert.Equal("bob@example.com", Assert.Single(((Contact)contacts.Contacts[1]).Record.Emails).Value);

                ISmsManager sms = device.SmsManager;
                // The threads are loaded after the contacts in this callback.
                Done(sms.PrepareSave(PurposeOfPrepareSave.Load, null, null));
                // Find takes the thread's numbers as an array.
                ISmsThread thread = sms.Threads.Find(new[] { "+15550100" });
                Assert.Equal("Ann B Lee", Assert.Single(((SmsThread)thread).Names).Name);
                Assert.Equal("Ann B Lee", Assert.Single(thread.Items.Cast<ISmsItem>()).ContactName);
            });
        }

        [Fact]
        public void VoicemailsRoundTripWithTheirFiles()
        {
            RoundTrip(device =>
            {
                IVoicemailList voicemails = device.VoicemailManager.Voicemails;
                // Add takes a file name, number, time, duration and state. The file name supplies
                // only the extension of the stored path.
                IVoicemail first = voicemails.Add("greeting.m4a", "+15550100", When, 12.5, VoicemailState.Unheard);
                Done(first.Put(new BackupDeviceTests.Bytes(Greeting), null, null));
                IVoicemail second = voicemails.Add("x.amr", "+15550142", When.AddHours(1), 3, VoicemailState.Heard);
                Done(second.Put(new BackupDeviceTests.Bytes(new byte[] { 9, 8, 7 }), null, null));
                // Ids are long and numbered from 1 in add order. The expected array holds boxed
                // longs, so the comparison matches on type as well as value.
                Assert.Equal(new object[] { 1L, 2L }, new[] { first.Id, second.Id });
                Done(((IMobileWriteSync)voicemails).Save(null, null));
            }, device =>
            {
                IVoicemailManager manager = device.VoicemailManager;
                Done(manager.PrepareSave(PurposeOfPrepareSave.Save, null, null));
                IVoicemail[] items = manager.Voicemails.Cast<IVoicemail>().ToArray();
                Assert.Equal(new object[] { 1L, 2L }, items.Select(v => v.Id));
                // Paths are Card/Voicemails/ followed by the id and the extension: greeting.m4a
                // became 1.m4a and x.amr became 2.amr.
                Assert.Equal(new[] { "Card/Voicemails/1.m4a", "Card/Voicemails/2.amr" }, items.Select(v => v.Path));
                Assert.Equal(new[] { "+15550100", "+15550142" }, items.Select(v => v.Number));
                // This archive has no contacts, and Name reads back as the number.
                Assert.Equal(new[] { "+15550100", "+15550142" }, items.Select(v => v.Name));
                Assert.Equal(new[] { VoicemailState.Unheard, VoicemailState.Heard }, items.Select(v => v.State).ToArray());
                // 3 becomes 3.0 in this double array.
                Assert.Equal(new[] { 12.5, 3 }, items.Select(v => v.Duration));
                Assert.Equal(new[] { MediaType.Audio, MediaType.Audio }, items.Select(v => v.MediaType).ToArray());
                SameTime(When, items[0].AddedTime);
                Assert.Equal(Greeting.Length, items[0].Size);
                // Content comes from BackupDeviceTests and returns the stored bytes of each
                // voicemail.
                Assert.Equal(Greeting, Content(items[0]));
                Assert.Equal(new byte[] { 9, 8, 7 }, Content(items[1]));

                // A voicemail added after the load takes the next number, for its Id and its file.
                IVoicemail next = manager.Voicemails.Add("y.m4a", "+15550100", When, 1, VoicemailState.Unheard);
                // The next id after 1 and 2 is 3.
                Assert.Equal(3L, next.Id);
                // The path follows the new id, and the extension comes from y.m4a.
                Assert.Equal("Card/Voicemails/3.m4a", next.Path);
            });
        }

        [Fact]
        public void CallLogRoundTripsAndReadsOtherPhonesCallTypes()
        {
            // null stands for a phone whose manufacturer was not recorded. Each value runs a full
            // round trip.
            foreach (string maker in new[] { "Apple", null })
            {
                RoundTrip(device =>
                {
                    // The backup records the phone it was made from; a phone of unknown make leaves it out.
                    if (maker != null)
                        Assert.True(device.FileManager.SavePList("DeviceInfo.list", new DeviceInfoContent { OSPlatform = MobilePlatformID.IOS, Manufacturer = maker }));
                    ICallItemList calls = device.CallManager.CallLog;
                    // Add takes a number, time, duration and type. The cast reaches ContactName,
                    // Read and ExtCallType.
                    CallItem incoming = (CallItem)calls.Add("+15550100", When, TimeSpan.FromSeconds(65), CallType.Incoming);
                    incoming.ContactName = "Ann";
                    incoming.Read = true;
                    incoming.ExtCallType = ExtCallType.FaceTimeAudio;
                    calls.Add("+15550142", When.AddHours(1), TimeSpan.FromSeconds(30), CallType.Missed);
                    calls.Add("+15550199", When.AddHours(2), TimeSpan.FromSeconds(20), CallType.Unanswered);
                    Done(((IMobileWriteSync)calls).Save(null, null));
                }, device =>
                {
                    ICallManager manager = device.CallManager;
                    // LoadRef is the purpose that fills the call log on restore.
                    Done(manager.PrepareSave(PurposeOfPrepareSave.LoadRef, null, null));
                    ICallItem[] calls = manager.CallLog.Cast<ICallItem>().ToArray();
                    // Ids run 1 to 3 in add order.
                    Assert.Equal(new[] { 1, 2, 3 }, calls.Select(c => c.Id));
                    Assert.Equal(new[] { "+15550100", "+15550142", "+15550199" }, calls.Select(c => c.Number));
                    // With a manufacturer recorded, the types read back as written. Without one,
                    // the same stored values are read under another mapping: Incoming reads as
                    // Unanswered, Missed as Incoming and Unanswered as Outgoing.
                    Assert.Equal(maker != null
                        ? new[] { CallType.Incoming, CallType.Missed, CallType.Unanswered }
                        : new[] { CallType.Unanswered, CallType.Incoming, CallType.Outgoing }, calls.Select(c => c.CallType).ToArray());
                    // TotalSeconds is a double, so 30 and 20 become 30.0 and 20.0.
                    Assert.Equal(new[] { 65.0, 30, 20 }, calls.Select(c => c.Duration.TotalSeconds));
                    SameTime(When, calls[0].Time);
                    // The call time comes back as a Local-kind value, not only the same instant.
                    Assert.Equal(DateTimeKind.Local, calls[0].Time.Kind);
                    Assert.Equal(new object[] { "Ann", true, ExtCallType.FaceTimeAudio }, new object[] { calls[0].ContactName, calls[0].Read, calls[0].ExtCallType });
                    // After three loaded calls, the next one gets Id 4.
                    Assert.Equal(4, manager.CallLog.Add("+15550100", When, TimeSpan.Zero, CallType.Outgoing).Id);
                });
            }
        }

        [Fact]
        public void CalendarsAndEventsRoundTripWithRemindersAndAttendees()
        {
            RoundTrip(device =>
            {
                ICalendarManager manager = device.CalendarManager;
                // The first calendar added gets Id 1, which is used below as the event's
                // CalendarId.
                Calendar home = (Calendar)manager.Calendars.Add();
                home.Title = "Home";
                home.AccountName = "ann@example.com";
                home.AccountType = "CalDAV";
                ((Calendar)manager.Calendars.Add()).Title = "Work";
                CalendarEvent party = (CalendarEvent)manager.Events.Add();
                party.Title = "Party";
                party.Place = "Garden";
                party.Description = "Bring cake";
                party.Notes = "Gate code 42";
                party.CalendarId = home.Id;
                // CalendarName is set explicitly next to CalendarId, and both are checked on
                // restore.
                party.CalendarName = home.Title;
                party.StartTime = When;
                party.EndTime = When.AddHours(3);
                // Duration is set on its own, alongside StartTime and EndTime.
                party.Duration = TimeSpan.FromHours(3);
                party.Repeat = CalendarEventRepeatType.Weekly;
                party.Interval = 2;
                party.RepeatUntilTime = When.AddDays(60);
                party.RepeatCount = 4;
                party.Status = CalendarEventStatus.Confirmed;
                party.Visibility = CalendarEventVisibility.Private;
                party.IsTransparency = CalendarEventTransparency.Transparent;
                party.HasAlarm = true;
                party.TimeZone = "America/New_York";
                // Reminders are given in minutes and read back as long values, 15 then 60.
                party.Reminders.Add(15);
                party.Reminders.Add(60);
                party.Attendees.Add("Bob", "bob@example.com");
                CalendarEvent holiday = (CalendarEvent)manager.Events.Add();
                holiday.Title = "Holiday";
                holiday.AllDay = true;
                // The all-day event starts at midnight local time on that day.
                holiday.StartTime = When.Date;
                // One Save on the manager writes the calendars and the events, with each event's
                // reminders and attendees.
                Done(((IMobileWriteSync)manager).Save(null, null));
            }, device =>
            {
                ICalendarManager manager = device.CalendarManager;
                // LoadRef fills both calendars and events.
                Done(manager.PrepareSave(PurposeOfPrepareSave.LoadRef, null, null));
                ICalendar[] calendars = manager.Calendars.Cast<ICalendar>().ToArray();
                Assert.Equal(new[] { 1, 2 }, calendars.Select(c => c.Id));
                Assert.Equal(new[] { "Home", "Work" }, calendars.Select(c => c.Title));
                Assert.Equal(new[] { "ann@example.com", "CalDAV" }, new[] { calendars[0].AccountName, calendars[0].AccountType });

                ICalendarEvent[] events = manager.Events.Cast<ICalendarEvent>().ToArray();
                Assert.Equal(new[] { 1, 2 }, events.Select(e => e.Id));
                ICalendarEvent party = events[0];
                // 1 is the Id of the first calendar.
                Assert.Equal(new object[] { "Party", "Garden", "Bring cake", "Gate code 42", 1, "Home", "America/New_York" },
                    new object[] { party.Title, party.Place, party.Description, party.Notes, party.CalendarId, party.CalendarName, party.TimeZone });
                SameTime(When, party.StartTime);
                SameTime(When.AddHours(3), party.EndTime);
                SameTime(When.AddDays(60), party.RepeatUntilTime);
                Assert.Equal(TimeSpan.FromHours(3), party.Duration);
                // The event's AllDay, never set, reads false.
                Assert.Equal(new object[] { CalendarEventRepeatType.Weekly, 2, 4, CalendarEventStatus.Confirmed, CalendarEventVisibility.Private, CalendarEventTransparency.Transparent, true, false },
                    new object[] { party.Repeat, party.Interval, party.RepeatCount, party.Status, party.Visibility, party.IsTransparency, party.HasAlarm, party.AllDay });
                Assert.Equal(new long[] { 15, 60 }, party.Reminders.Cast<ICalendarReminderItem>().Select(r => r.Minutes));
                ICalendarReminderItem reminder = party.Reminders[1];
                // Find by a reminder's Id returns the same object held in the list.
                Assert.Same(reminder, party.Reminders.Find(reminder.Id));
                ICalendarAttendeeItem bob = Assert.Single(party.Attendees.Cast<ICalendarAttendeeItem>());
                Assert.Equal(new[] { "Bob", "bob@example.com" }, new[] { bob.Name, bob.Email });
                Assert.Same(bob, party.Attendees.Find(bob.Id));
                Assert.True(events[1].AllDay);
                SameTime(When.Date, events[1].StartTime);
                // The all-day event was given no reminders and reads back none.
                Assert.Empty(events[1].Reminders.Cast<ICalendarReminderItem>());

                // Items added after the load take new ids.
                Assert.Equal(3, manager.Calendars.Add().Id);
                // Calendars and events each have their own numbering, so both next ids are 3.
                Assert.Equal(3, manager.Events.Add().Id);
                // Assigned twice, an event holds one copy of the reminders and attendees.
                CalendarEvent copy = (CalendarEvent)manager.Events.Add();
                copy.Assign(party);
                copy.Assign(party);
                // After the second Assign, the minutes are 15, 60, not 15, 60, 15, 60. The single
                // attendee stays single.
                Assert.Equal(new long[] { 15, 60 }, copy.Reminders.Cast<ICalendarReminderItem>().Select(r => r.Minutes));
                Assert.Single(copy.Attendees.Cast<ICalendarAttendeeItem>());
            });
        }
    }
}
