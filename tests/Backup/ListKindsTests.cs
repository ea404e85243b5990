/*
 * Round-trip tests for five list kinds of a backup archive. Each test fills one list through a
 * BackupDevice opened in Backup mode, saves it, and then disconnects and disposes the device. A
 * second BackupDevice then opens the same path in Restore mode. There the test first checks that
 * the archive holds the kind's entry and then reads the items back through the manager. Every test
 * calls PrepareSave on the manager before it touches the list, on both sides, with a different
 * purpose each time. A last test reads three managers that the backup device refuses to give out.
 */
using System;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using Xunit;

namespace DrFone.Tests
{
    /// <summary>Reminders, bookmarks, browser history, alarms and blocked numbers written to a backup, then read back.</summary>
    public class ListKindsTests
    {
        /// <summary>
        /// A Local-kind time. Times read back are compared through AssertSameTime, so a value
        /// returned with a different DateTimeKind still matches if it is the same instant.
        /// </summary>
        static readonly DateTime Due = new DateTime(2024, 3, 4, 18, 30, 0, DateTimeKind.Local);

        /// <summary>Makes a new archive: connect in Backup mode, add (and save), disconnect.</summary>
        static string Backup(Action<IMobileDevice> add)
        {
            string path = BackupDeviceTests.NewArchivePath();
            // The archive has a null password. The device is disposed when the using block ends,
            // after DisConnect has already run.
            using (BackupDevice device = new BackupDevice(path, null, BackupRestoreMode.Backup))
            {
                // A failed Connect fails the test here, before the callback reaches any manager.
                Assert.True(device.Connect());
                add(device);
                // DisConnect is called explicitly before Dispose. The Restore helper below never
                // calls it and leaves the device to Dispose alone.
                device.DisConnect();
            }
            // The path is returned so the caller can open the same archive again in Restore mode.
            return path;
        }

        /// <summary>Opens the archive in Restore mode and asserts that entry is in it.</summary>
        static void Restore(string path, string entry, Action<IMobileDevice> read)
        {
            // The entry is checked with SharpZipLib directly, whose GetEntry returns null for a
            // missing name. This proves the kind was written under that entry name, not only that
            // the device can read it back. The ZipFile is disposed before BackupDevice opens the
            // same path.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path))
                Assert.NotNull(zip.GetEntry(entry));
            using (BackupDevice device = new BackupDevice(path, null, BackupRestoreMode.Restore))
            {
                // In Restore mode, Connect must also succeed before the read callback runs.
                Assert.True(device.Connect());
                read(device);
            }
        }

        static void Prepare(IMobilePrepareSaveSync manager, PurposeOfPrepareSave purpose)
        {
            // The task's WaitDone result is asserted, so a preparation that fails or does not
            // finish stops the test at this step.
            Assert.True(manager.PrepareSave(purpose, null, null).WaitDone());
        }

        static void Save(object list)
        {
            // The list comes in as object and is cast to IMobileWriteSync. A list type that lacks
            // that interface throws InvalidCastException here rather than failing an assertion.
            Assert.True(((IMobileWriteSync)list).Save(null, null).WaitDone());
        }

        static void AssertSameTime(DateTime expected, DateTime actual)
        {
            // DateTime equality compares ticks and ignores Kind. A value read back as UTC would
            // therefore differ from the Local original by the zone offset. Converting both sides
            // to UTC compares instants instead.
            Assert.Equal(expected.ToUniversalTime(), actual.ToUniversalTime());
        }

        [Fact]
        public void RemindersRoundTrip()
        {
            string path = Backup(device =>
            {
                // Overwrite is the purpose used on the new archive before the reminder list is
                // filled.
                Prepare(device.ReminderManager, PurposeOfPrepareSave.Overwrite);
                IReminderList list = device.ReminderManager.Reminders;
                // Add returns the interface type. The cast to Reminder reaches the setters used
                // below.
                Reminder milk = (Reminder)list.Add("Milk", Due);
                milk.Description = "2 litres";
                milk.Priority = ReminderPriorityLevel.High;
                milk.Repeat = ReminderRepeatType.Weekly;
                // RepeatDays must come back with the same values in the same order, 1 then 3.
                milk.RepeatDays = new[] { 1, 3 };
                milk.RepeatWeekDay = DayOfWeek.Friday;
                milk.EndRepeatTime = Due.AddDays(30);
                milk.List = "Home";
                milk.IsFlagged = true;
                // The second reminder keeps every default. The restore side checks two of them:
                // IsFlagged is false, and RepeatDays is an empty array, not null, since
                // Assert.Empty rejects null.
                list.Add("Call", Due.AddHours(1));
                Save(list);
            });

            Restore(path, "Reminders.list", device =>
            {
                IReminderManager manager = device.ReminderManager;
                // Load is the purpose that fills the reminder list from the archive.
                Prepare(manager, PurposeOfPrepareSave.Load);
                IReminder[] items = manager.Reminders.Cast<IReminder>().ToArray();
                Assert.Equal(new[] { "Milk", "Call" }, items.Select(r => r.Title));
                // After the load, ids are 1 and 2 in the order the reminders were added.
                Assert.Equal(new[] { 1, 2 }, items.Select(r => r.Id));
                AssertSameTime(Due, items[0].DueTime);
                AssertSameTime(Due.AddHours(1), items[1].DueTime);
                AssertSameTime(Due.AddDays(30), items[0].EndRepeatTime);
                Assert.Equal("2 litres", items[0].Description);
                Assert.Equal(ReminderPriorityLevel.High, items[0].Priority);
                Assert.Equal(ReminderRepeatType.Weekly, items[0].Repeat);
                Assert.Equal(new[] { 1, 3 }, items[0].RepeatDays);
                Assert.Equal(DayOfWeek.Friday, items[0].RepeatWeekDay);
                Assert.Equal("Home", items[0].List);
                // Only the first reminder was flagged, so the pair reads back as true, false.
                Assert.Equal(new[] { true, false }, items.Select(r => r.IsFlagged));
                Assert.Empty(items[1].RepeatDays);
                // a reminder added after the load gets an id of its own
                Assert.Equal(3, manager.Reminders.Add("New", Due).Id);
            });
        }

        [Fact]
        public void BookmarksRoundTrip()
        {
            string path = Backup(device =>
            {
                // Clear is the purpose used before the two bookmarks are added.
                Prepare(device.BrowserMarkManager, PurposeOfPrepareSave.Clear);
                IBookmarkList list = device.BrowserMarkManager.Bookmarks;
                // A folder has a null URL and parent 0. Its Id is then passed as the child's
                // ParentId.
                Bookmark folder = (Bookmark)list.Add("News", null, 0, BookmarkType.Folder);
                folder.ChildrenCount = 1;
                folder.Kind = BookmarkKind.Special;
                folder.SpecialType = BookmarkSpecialType.BookmarksBar;
                // The cast reaches Position and Read, which are checked on restore.
                Bookmark site = (Bookmark)list.Add("Example", "http://example.com/", folder.Id, BookmarkType.Bookmark);
                site.Position = 2;
                site.Read = true;
                Save(list);
            });

            Restore(path, "Bookmark.list", device =>
            {
                IBrowserMarkManager manager = device.BrowserMarkManager;
                // Edit is the purpose used to get the bookmark list filled from the archive.
                Prepare(manager, PurposeOfPrepareSave.Edit);
                IBookmark[] items = manager.Bookmarks.Cast<IBookmark>().ToArray();
                Assert.Equal(new[] { "News", "Example" }, items.Select(b => b.Title));
                Assert.Equal(new[] { BookmarkType.Folder, BookmarkType.Bookmark }, items.Select(b => b.Type).ToArray());
                // The child's ParentId must equal the folder's Id as read back, so ids and parent
                // links survive together.
                Assert.Equal(new[] { 0, items[0].Id }, items.Select(b => b.ParentId));
                // The folder's Url is still null after the round trip, and the bookmark's Url is
                // kept as given.
                Assert.Equal(new[] { null, "http://example.com/" }, items.Select(b => b.Url));
                Assert.Equal(1, items[0].ChildrenCount);
                Assert.Equal(BookmarkKind.Special, items[0].Kind);
                Assert.Equal(BookmarkSpecialType.BookmarksBar, items[0].SpecialType);
                Assert.Equal(2, items[1].Position);
                Assert.True(items[1].Read);
            });
        }

        [Fact]
        public void BrowserHistoryRoundTrip()
        {
            string path = Backup(device =>
            {
                // ClearToSave is the purpose used before the history entries are added.
                Prepare(device.BrowserHistoryManager, PurposeOfPrepareSave.ClearToSave);
                IBrowserHistoryList list = device.BrowserHistoryManager.Histories;
                BrowserHistory visit = (BrowserHistory)list.Add("Example", "http://example.com/", Due);
                visit.VisitCount = 3;
                visit.LoadSuccessful = true;
                // The second visit keeps its defaults, and the restore side reads VisitCount 0 and
                // LoadSuccessful false for it.
                list.Add("Docs", "http://example.com/docs", Due.AddMinutes(5));
                Save(list);
            });

            Restore(path, "BrowserHistory.list", device =>
            {
                IBrowserHistoryManager manager = device.BrowserHistoryManager;
                // Save is the purpose used on the restore side; the history list is filled
                // afterwards all the same.
                Prepare(manager, PurposeOfPrepareSave.Save);
                IBrowserHistory[] items = manager.Histories.Cast<IBrowserHistory>().ToArray();
                Assert.Equal(new[] { "Example", "Docs" }, items.Select(h => h.Title));
                Assert.Equal(new[] { "http://example.com/", "http://example.com/docs" }, items.Select(h => h.Url));
                AssertSameTime(Due, items[0].VisitTime);
                AssertSameTime(Due.AddMinutes(5), items[1].VisitTime);
                // Only the first visit had VisitCount set to 3. The second reads back as 0.
                Assert.Equal(new[] { 3, 0 }, items.Select(h => h.VisitCount));
                Assert.Equal(new[] { true, false }, items.Select(h => h.LoadSuccessful));
            });
        }

        [Fact]
        public void AlarmsRoundTrip()
        {
            string path = Backup(device =>
            {
                // PutItems is the purpose used before the alarms are added.
                Prepare(device.AlarmManager, PurposeOfPrepareSave.PutItems);
                IAlarmClockList list = device.AlarmManager.Alarms;
                // Add takes a label, hour, minute, repeat flags and then two booleans. The restore
                // checks show the first boolean is Snooze and the second is Vibrate. Wake has
                // snooze on and vibrate off; Nap has the reverse.
                AlarmClock wake = (AlarmClock)list.Add("Wake", 6, 45, AlarmRepeats.Monday | AlarmRepeats.Friday, true, false);
                // Enabled is set only on this alarm, so the second alarm reads back false.
                wake.Enabled = true;
                wake.RingTone = "Radar";
                wake.UID = "A-1";
                list.Add("Nap", 14, 0, AlarmRepeats.None, false, true);
                Save(list);
            });

            Restore(path, "AlarmClock.list", device =>
            {
                IAlarmClockManager manager = device.AlarmManager;
                // GetItems is the purpose that fills the alarm list on restore.
                Prepare(manager, PurposeOfPrepareSave.GetItems);
                IAlarmClock[] items = manager.Alarms.Cast<IAlarmClock>().ToArray();
                Assert.Equal(new[] { "Wake", "Nap" }, items.Select(a => a.Label));
                Assert.Equal(new[] { 6, 14 }, items.Select(a => a.Hour));
                Assert.Equal(new[] { 45, 0 }, items.Select(a => a.Minutes));
                // Repeat is a flags value. Monday | Friday must come back as the combined value,
                // and None as None.
                Assert.Equal(new[] { AlarmRepeats.Monday | AlarmRepeats.Friday, AlarmRepeats.None }, items.Select(a => a.Repeat).ToArray());
                Assert.Equal(new[] { true, false }, items.Select(a => a.Snooze));
                Assert.Equal(new[] { false, true }, items.Select(a => a.Vibrate));
                Assert.Equal(new[] { true, false }, items.Select(a => a.Enabled));
                Assert.Equal("Radar", items[0].RingTone);
                Assert.Equal("A-1", items[0].UID);
            });
        }

        [Fact]
        public void BlockedNumbersRoundTrip()
        {
            string path = Backup(device =>
            {
                // Clear again, this time before the blocked numbers are added.
                Prepare(device.BlockedListManager, PurposeOfPrepareSave.Clear);
                IBlockedCallList list = device.BlockedListManager.BlockedList;
                // The second argument is the number as written for display. It reads back as
                // UnCanonNumber.
                list.Add("+15550100", "555-0100");
                list.Add("+15550142", "(555) 0142");
                Save(list);
            });

            Restore(path, "BlockedCallList.list", device =>
            {
                IBlockedListManager manager = device.BlockedListManager;
                // Edit is the purpose used to fill the blocked list on restore.
                Prepare(manager, PurposeOfPrepareSave.Edit);
                IBlockedCallItem[] items = manager.BlockedList.Cast<IBlockedCallItem>().ToArray();
                Assert.Equal(new[] { "+15550100", "+15550142" }, items.Select(b => b.Number));
                Assert.Equal(new[] { "555-0100", "(555) 0142" }, items.Select(b => b.UnCanonNumber));
                // The loaded items are numbered 1 and 2 in add order.
                Assert.Equal(new[] { 1, 2 }, items.Select(b => b.Id));
                // a number added after the load gets an id of its own
                Assert.Equal(3, manager.BlockedList.Add("+15550199", null).Id);
            });
        }

        [Fact]
        public void UnsupportedManagersThrow()
        {
            // No Connect is made. Reading any of the three properties throws NotSupportedException
            // at once.
            using (BackupDevice device = new BackupDevice(BackupDeviceTests.NewArchivePath(), null, BackupRestoreMode.Backup))
            {
                Assert.Throws<NotSupportedException>(() => device.MediaManager);
                Assert.Throws<NotSupportedException>(() => device.WhatsappManager);
                Assert.Throws<NotSupportedException>(() => device.AppListManager);
            }
        }
    }
}
