/*
 * Tests a backup archive used as a virtual phone: MakeBackup fills one with notes, messages and
 * their attachments, and the tests check the zip entries, restore the data under another local
 * time zone, drive ArchiveInfo directly with a password, and check when Connect refuses. Bytes,
 * NewArchivePath, MakeBackup, InZone and Content are internal so AppKindsTests can reuse them.
 * Times are compared in UTC with a small tolerance, so a load that returns another DateTimeKind
 * still passes.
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
    /// <summary>The backup archive as a virtual phone: notes and messages written, then read back.</summary>
    public class BackupDeviceTests
    {
        /// <summary>
        /// The cast wraps modulo 256, so 3000 bytes repeat a pattern; i = 40 gives 280, stored as
        /// 24.
        /// </summary>
        static readonly byte[] NotePicture = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// For i above 255 the value goes negative and wraps: i = 256 gives -1, stored as 255.
        /// </summary>
        static readonly byte[] SmsPicture = Enumerable.Range(0, 500).Select(i => (byte)(255 - i)).ToArray();
        /// <summary>
        /// Local kind, so under a zone other than UTC the local value and the stored instant
        /// differ.
        /// </summary>
        static readonly DateTime NoteTime = new DateTime(2023, 5, 6, 7, 8, 9, DateTimeKind.Local);
        static readonly DateTime SmsTime = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Local);

        /// <summary>Gives bytes to Put.</summary>
        internal class Bytes : IFileProvider
        {
            readonly byte[] data;
            public Bytes(byte[] data) { this.data = data; }
            public long Length { get { return data.Length; } }
            /// <summary>
            /// Each call gives a new stream over the same array, so one provider can be read more
            /// than once.
            /// </summary>
            public Stream OpenRead() { return new MemoryStream(data); }
        }

        internal static string NewArchivePath()
        {
            TestEnv.Ensure();
            // The "sub" folder is not created here; tests that build an ArchiveInfo or a file
            // themselves create the directory first.
            return Path.Combine(TestEnv.NewDir("backup"), "sub", "phone.bak");
        }

        /// <summary>Makes a backup the way a caller does: connect, add, save, disconnect.</summary>
        internal static void MakeBackup(string path, string password)
        {
            using (BackupDevice device = new BackupDevice(path, password, BackupRestoreMode.Backup))
            {
                // Backup mode on a path with no file connects and creates the archive.
                Assert.True(device.Connect());

                INotesManager notes = device.NotesManager;
                INoteFolder folder = notes.Folders.Add("Work");
                NoteItem plan = (NoteItem)folder.Items.Add("Plan", "Buy milk");
                plan.AddedTime = plan.ModifiedTime = NoteTime;
                INoteAttachment attachment = plan.Attachments.Add("photo.jpg");
                // The attachment content is written before the note list is saved.
                Assert.True(attachment.Put(new Bytes(NotePicture), null, null).WaitDone());
                folder.Items.Add("Call", "Call Bob");
                Assert.True(notes.Save(null, null).WaitDone());

                ISmsThreadList threads = device.SmsManager.Threads;
                // The number is given with spaces and a dash; the read side finds and reports it
                // with those characters removed.
                ISmsThread bob = threads.Add(0, new[] { "+1 555-0100" }, SmsTime);
                SmsItem hello = (SmsItem)bob.Items.Add(SmsType.Received, "+15550100", "Hello");
                hello.Time = SmsTime;
                // Added with MediaType.Unknown; the restore reads it back as Image.
                IAttachment picture = hello.Attachments.Add("pic", "pic.png", "image/png", MediaType.Unknown);
                Assert.True(picture.Put(new Bytes(SmsPicture), null, null).WaitDone());
                SmsItem reply = (SmsItem)bob.Items.Add(SmsType.Sent, "+15550100", "Hi Bob");
                // Only the reply is marked read; the first message keeps the default and is read
                // back as unread.
                reply.Read = true;
                reply.Time = SmsTime.AddMinutes(1);
                // A thread with two numbers; the restore finds it from the numbers in another
                // order and another format.
                ISmsThread ann = threads.Add(0, new[] { "+1 555-0199", "+1 555-0142" }, SmsTime);
                ann.Items.Add(SmsType.Received, "+15550199", "Lunch?");
                Assert.True(((IMobileWriteSync)threads).Save(null, null).WaitDone());

                // Disconnect is called before Dispose.
                device.DisConnect();
            }
        }

        /// <summary>Runs body with the local time zone set to zone (times then differ from UTC).</summary>
        internal static void InZone(string zone, Action body)
        {
            string old = Environment.GetEnvironmentVariable("TZ");
            // Where the runtime reads TZ for the local zone, this changes the zone that DateTime
            // conversions use.
            Environment.SetEnvironmentVariable("TZ", zone);
            // Drops the cached local zone so the new TZ value takes effect; it is done again after
            // restoring.
            TimeZoneInfo.ClearCachedData();
            try
            {
                body();
            }
            finally
            {
                // Restoring a null value removes the variable again.
                Environment.SetEnvironmentVariable("TZ", old);
                TimeZoneInfo.ClearCachedData();
            }
        }

        static void AssertSameTime(DateTime expected, DateTime actual)
        {
            // Allows half a second either way in UTC; a difference of 0.3 s passes, one of 1 s
            // fails.
            Assert.InRange((actual.ToUniversalTime() - expected.ToUniversalTime()).TotalSeconds, -0.5, 0.5);
        }

        internal static byte[] Content(IFileMedia media)
        {
            using (MemoryStreamConsumer consumer = new MemoryStreamConsumer())
            {
                // The content is fetched into the consumer first; a failed Get fails the test
                // here.
                Assert.True(media.Get(consumer, null, null).WaitDone());
                using (Stream s = IFileProviderHelper.OpenRead(consumer))
                using (MemoryStream copy = new MemoryStream())
                {
                    s.CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }

        [Fact]
        public void BackupWritesListsAndAttachments()
        {
            string path = NewArchivePath();
            MakeBackup(path, null);

            // The archive made without a password opens as a plain zip with SharpZipLib.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path))
            {
                string[] names = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).ToArray();
                Assert.Contains("Notes.list", names);
                Assert.Contains("Messages.list", names);
                Assert.Single(names, n => n.StartsWith("NoteAttachments/") && n.EndsWith("/photo.jpg"));
                Assert.Single(names, n => n.StartsWith("Attachments/") && n.EndsWith("/pic.png"));
                // Exactly four entries: two lists and two attachments, with no separate entries
                // for folders.
                Assert.Equal(4, names.Length);
            }
        }

        [Fact]
        public void RestoreReadsTheSameData()
        {
            // Tokyo is not UTC, so times that lost their offset on load would be off by hours.
            InZone("Asia/Tokyo", RestoreInZone);
        }

        void RestoreInZone()
        {
            string path = NewArchivePath();
            MakeBackup(path, null);

            using (BackupDevice device = new BackupDevice(path, null, BackupRestoreMode.Restore))
            {
                Assert.True(device.Connect());

                INotesManager notes = device.NotesManager;
                // PrepareSave with Normal purpose loads the notes before they are read.
                Assert.True(notes.PrepareSave(PurposeOfPrepareSave.Normal, null, null).WaitDone());
                INoteFolder folder = Assert.Single(notes.Folders.Cast<INoteFolder>());
                Assert.Equal("Work", folder.Title);
                INoteItem[] items = folder.Items.Cast<INoteItem>().ToArray();
                Assert.Equal(new[] { "Plan", "Call" }, items.Select(i => i.Title));
                Assert.Equal(new[] { "Buy milk", "Call Bob" }, items.Select(i => i.Content));
                AssertSameTime(NoteTime, items[0].AddedTime);
                AssertSameTime(NoteTime, items[0].ModifiedTime);
                INoteAttachment attachment = Assert.Single(items[0].Attachments.Cast<INoteAttachment>());
                // Size gives the stored byte count, 3000 here.
                Assert.Equal(NotePicture.Length, attachment.Size);
                Assert.Equal(NotePicture, Content(attachment));

                ISmsManager sms = device.SmsManager;
                Assert.True(sms.PrepareSave(PurposeOfPrepareSave.Load, null, null).WaitDone());
                Assert.Equal(2, sms.Threads.Count);
                ISmsThread bob = sms.Threads.Find(new[] { "+15550100" });
                Assert.Equal(new[] { "+15550100" }, bob.Numbers);
                AssertSameTime(SmsTime, bob.Time);
                ISmsItem[] messages = bob.Items.Cast<ISmsItem>().ToArray();
                Assert.Equal(new[] { "Hello", "Hi Bob" }, messages.Select(m => m.Body));
                Assert.Equal(new[] { false, true }, messages.Select(m => m.Read));
                Assert.Equal(new[] { SmsType.Received, SmsType.Sent }, messages.Select(m => m.SmsType).ToArray());
                AssertSameTime(SmsTime, messages[0].Time);
                AssertSameTime(SmsTime.AddMinutes(1), messages[1].Time);
                IAttachment picture = Assert.Single(messages[0].Attachments.Cast<IAttachment>());
                Assert.Equal(MediaType.Image, picture.MediaType);
                Assert.Equal(SmsPicture, Content(picture));
                // The number order and format differ from those written, yet the same thread is
                // found.
                ISmsThread ann = sms.Threads.Find(new[] { "+15550142", "+1 (555) 0199" });
                Assert.Equal("Lunch?", Assert.Single(ann.Items.Cast<ISmsItem>()).Body);
                // The backup device does not offer sending messages.
                Assert.False(((SMSManager)sms).Capacitabilities.HasFlag(SmsCapacitabilities.Send));
                SyncCompletedEventArgs saved = null;
                ((SmsItem)messages[0]).Save((s, e) => saved = e, null);
                Assert.Same(messages[0], ((SyncItemCompletedEventArgs)saved).Item);
                // Messages and threads added after the load take new ids.
                Assert.DoesNotContain(bob.Items.Add(SmsType.Sent, "+15550100", "Bye").Id, messages.Select(m => m.Id));
                // New ids must not clash with the ids of loaded threads.
                Assert.DoesNotContain(sms.Threads.Add(0, new[] { "+1 555-0111" }, SmsTime).Id, new[] { bob.Id, ann.Id });
            }
            // An already opened read-only ArchiveInfo can be handed to the device instead of a
            // path.
            using (BackupDevice device = new BackupDevice(new ArchiveInfo(path, FileAccess.Read), BackupRestoreMode.Restore))
                Assert.True(device.Connect());
        }

        [Fact]
        public void ArchiveListsReadsCreatesDeletesEntries()
        {
            string path = NewArchivePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.ReadWrite, "secret"))
            {
                // The archive and each folder are created explicitly before files are written into
                // them.
                archive.Create();
                archive.GetDirectoryInfo("Card").Create();
                archive.GetDirectoryInfo("Card/DCIM").Create();
                // The stream from Create must be disposed before Flush so its content is in the
                // archive.
                using (Stream s = archive.Create("Card/DCIM/a.jpg"))
                    s.Write(NotePicture, 0, NotePicture.Length);
                archive.Create(new MemoryStream(SmsPicture), "Card/b.png");
                archive.Create(new MemoryStream(new byte[] { 1 }), "Notes.list");
                // Flush is needed before listing so the written entries show up.
                archive.Flush();

                // Card is the one top-level folder; with Card/DCIM there are two folders in all.
                Assert.Equal(new[] { "Card" }, archive.GetDirectories(SearchOption.TopDirectoryOnly).Select(d => ((ArchiveDirectoryInfo)d).Name));
                Assert.Equal(2, archive.GetDirectories(SearchOption.AllDirectories).Length);
                Assert.Equal(new[] { "b.png" }, archive.GetFiles("Card", SearchOption.TopDirectoryOnly).Select(f => ((ArchiveFileInfo)f).Name));
                // Three files in all: a.jpg, b.png and Notes.list; only b.png is directly in Card.
                Assert.Equal(3, archive.GetFiles(SearchOption.AllDirectories).Length);
                Assert.True(archive.GetFileInfo("Card/DCIM/a.jpg").Exists);
                // The folder of a file lists the files beside it, here only a.jpg.
                IArchiveDirectoryInfo dcim = ((ArchiveFileInfo)archive.GetFileInfo("Card/DCIM/a.jpg")).Directory;
                Assert.Equal(new[] { "a.jpg" }, dcim.GetFiles(SearchOption.TopDirectoryOnly).Select(f => ((ArchiveFileInfo)f).Name));

                archive.Delete("Notes.list");
                // After Delete and Flush the entry is gone and opening it throws
                // MobileFileNotFoundException.
                archive.Flush();
                Assert.False(archive.GetFileInfo("Notes.list").Exists);
                Assert.Throws<MobileFileNotFoundException>(() => archive.OpenRead("Notes.list"));
            }

            // Reopened read-only with the right password, the written bytes come back unchanged.
            using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.Read, "secret"))
            using (Stream s = archive.OpenRead("Card/DCIM/a.jpg"))
            using (MemoryStream copy = new MemoryStream())
            {
                s.CopyTo(copy);
                Assert.Equal(NotePicture, copy.ToArray());
            }
            foreach (string wrong in new[] { null, "guess" })
            {
                using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.Read, wrong))
                    Assert.ThrowsAny<Exception>(() => archive.OpenRead("Card/b.png").ReadByte());
            }
            // Info made from an open archive keeps its path and password when the path changes.
            using (BackupBaseInfo info = new BackupBaseInfo(new ArchiveInfo(path, FileAccess.Read, "secret"), BackupRestoreMode.Restore))
            {
                Assert.Equal(path, info.Path);
                // Changing Path does not drop the password of the archive the info was made from.
                info.Path = path + ".copy";
                Assert.Equal("secret", info.Archive.Password);
            }
        }

        [Fact]
        public void ConnectRefusesAMissingOrExistingArchive()
        {
            string path = NewArchivePath();
            using (BackupDevice device = new BackupDevice(path, null, BackupRestoreMode.Restore))
                Assert.False(device.Connect());
            Assert.False(File.Exists(path));

            MakeBackup(path, null);
            long size = new FileInfo(path).Length;
            using (BackupDevice device = new BackupDevice(path, null, BackupRestoreMode.Backup))
            {
                // Backup mode refuses an existing archive and leaves the connection Disconnected.
                Assert.False(device.Connect());
                Assert.Equal(ZALRELIN.Device.Connection.DeviceConnectionStatus.Disconnected, device.Connection.Status);
                device.DisConnect();
            }
            // The unchanged size shows the existing archive was not overwritten.
            Assert.Equal(size, new FileInfo(path).Length);
        }
    }
}
