/*
 * Tests that app-related data on a backup device survives being written and read back: app
 * packages with their data folders, app documents, chat threads, contacts and account, statistics,
 * storage space and the host folder around the archive. Most tests hand RoundTrip two delegates:
 * the first fills a device and saves each list itself, the second reads the lists back through the
 * managers and asserts on them. The static byte arrays serve as file contents, so a read-back file
 * can be compared byte for byte. FillWeChat builds the chat data shared by two tests and returns
 * the attachment whose generated path they check.
 */
using System;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Base;
using Xunit;
using static DrFone.Tests.MediaKindsTests;

namespace DrFone.Tests
{
    /// <summary>Apps with their data, app documents, WeChat, statistics and storage infos written to a backup, then read back.</summary>
    public class AppKindsTests
    {
        /// <summary>
        /// The cast wraps modulo 256, so the 1500 bytes repeat values; for example i = 24 gives
        /// 264, stored as 8.
        /// </summary>
        static readonly byte[] Package = Enumerable.Range(0, 1500).Select(i => (byte)(i * 11)).ToArray();
        /// <summary>
        /// i + 1 wraps at 255, giving 256, which is stored as 0, so the array is not strictly
        /// increasing.
        /// </summary>
        static readonly byte[] SaveGame = Enumerable.Range(0, 300).Select(i => (byte)(i + 1)).ToArray();
        static readonly byte[] Photo = Enumerable.Range(0, 900).Select(i => (byte)(i * 5)).ToArray();
        /// <summary>
        /// Local kind; the read side compares instants through ToUniversalTime, so the zone of the
        /// stored value does not matter.
        /// </summary>
        static readonly DateTime ChatTime = new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Local);

        /// <summary>A package on disk, as the caller hands it in.</summary>
        class LocalPackage : IFileProvider, ZALRELIN.Device.Misc.IFileSystemInfo
        {
            readonly string path;
            public LocalPackage(string path) { this.path = path; }
            public string Name { get { return Path.GetFileName(path); } }
            /// <summary>
            /// Reads the size from disk on each call, so the file must still exist whenever Length
            /// is asked for.
            /// </summary>
            public long Length { get { return new FileInfo(path).Length; } }
            /// <summary>
            /// Each call opens a new stream that the caller must dispose.
            /// </summary>
            public Stream OpenRead() { return File.OpenRead(path); }
        }

        [Fact]
        public void AppsAndTheirDataRoundTrip()
        {
            // The package file sits in its own folder outside the archive; the read side builds a
            // second LocalPackage over the same file to ask IsInstalled.
            string readerFile = Path.Combine(TestEnv.NewDir("packages"), "Reader.apk");
            RoundTrip(device =>
            {
                IAppItemList apps = device.AppManager.Applications;
                // The folder part of the added path is dropped: the package is read back at
                // Card/Apps/Game.ipa.
                AppItem game = (AppItem)apps.Add("Downloads/Game.ipa");
                game.PackageName = "com.example.game";
                game.Record.DisplayName = "Game";
                game.Record.Version = "1.2";
                // Permissions are stored as key/value records and read back as a lookup by key.
                game.Record.Permissions = new[] { new ZALRELIN.Device.Backup.Serialization.PermissionRecord { Key = "camera", Value = "yes" } };
                // Bytes supplies only content and length, while LocalPackage below also supplies a
                // file name and size from disk.
                Ok(game.Put(new BackupDeviceTests.Bytes(Package), AppInstallMedia.Internal, AppInstallOptions.None, null, null));
                // App data gets an explicit archive path on the card and is saved through its own
                // list, apart from the app list.
                Put(game.Appdatas.Add("Documents", "Card/AppDatas/com.example.game/Documents/save.dat", StoreMedium.Card), SaveGame);
                Ok(((IMobileWriteSync)game.Appdatas).Save(null, null));
                AppItem reader = (AppItem)apps.Add("Reader.apk");
                reader.PackageName = "com.example.reader";
                File.WriteAllBytes(readerFile, Package);
                Ok(reader.Put(new LocalPackage(readerFile), AppInstallMedia.Internal, AppInstallOptions.None, null, null));
                // Ids follow the order of Add, starting at 1.
                Assert.Equal(new[] { 1, 2 }, apps.Cast<IDeviceAppItem>().Select(a => a.Id));
                // The app list is saved after the data of each app has been saved.
                Ok(((IMobileWriteSync)apps).Save(null, null));
            }, device =>
            {
                IAppManager manager = device.AppManager;
                // GetItems loads the app list; the data of each app is not loaded until its
                // Appdatas list is loaded.
                Ok(manager.PrepareSave(PurposeOfPrepareSave.GetItems, null, null));
                Assert.Equal(2, manager.Applications.Count);
                IDeviceAppItem game = manager.Applications.Find("com.example.game");
                Assert.Equal("Game", game.DisplayName);
                Assert.Equal("1.2", game.Version);
                Assert.Equal("yes", game.Permissions["camera"]);
                Assert.Equal(MediaType.Application, game.MediaType);
                AssertFile(game, "Card/Apps/Game.ipa", Package);

                Ok(((IMobileReadSync)game.Appdatas).Load(null, null));
                IAppDataItem data = Assert.Single(game.Appdatas.Cast<IAppDataItem>());
                Assert.Equal("Documents", data.Directory);
                AssertFile(data, "Card/AppDatas/com.example.game/Documents/save.dat", SaveGame);
                Ok(((IMobileReadSync)manager.Applications.Find("com.example.reader").Appdatas).Load(null, null));
                // The reader got no data on the write side, so loading its list gives zero items
                // rather than failing.
                Assert.Equal(0, manager.Applications.Find("com.example.reader").Appdatas.Count);
                Assert.True(((AppItemList)manager.Applications).IsInstalled(new LocalPackage(readerFile)));

                // Ids go on after the loaded ones.
                Assert.Equal(3, manager.Applications.Add("Chess.ipa").Id);
            });
        }

        [Fact]
        public void AppDocumentsRoundTrip()
        {
            // Set by the write delegate so the read delegate can compare with the sandbox name
            // generated for a null argument.
            string sandbox = null;
            RoundTrip(device =>
            {
                IAppDocumentList apps = device.AppDocumentManager.Apps;
                IAppDocumentItem notes = apps.Add("com.example.notes", "Notes", "NotesBox");
                Put(notes.Documents.AddFile("Documents/todo?.txt"), SaveGame);
                Put(notes.Documents.AddFile("Library/cache.db"), Photo);
                // No sandbox name is given; one 32 characters long is generated and read back
                // unchanged.
                sandbox = apps.Add("com.example.empty", "Empty", null).SandBoxName;
                Ok(((IMobileWriteSync)apps).Save(null, null));
            }, device =>
            {
                IAppDocumentList apps = device.AppDocumentManager.Apps;
                Ok(((IMobileReadSync)apps).Load(null, null));
                Assert.Equal(2, apps.Count);
                IAppDocumentItem notes = apps.Find("com.example.notes");
                Assert.Equal("Notes", notes.AppName);
                Assert.Equal("NotesBox", notes.SandBoxName);
                IAppDocumentFile[] files = notes.Documents.Cast<IAppDocumentFile>().ToArray();
                Assert.Equal(2, files.Length);
                // Files come back in the order they were added, under Card/AppDocuments/<sandbox
                // name>.
                AssertFile(files[0], "Card/AppDocuments/NotesBox/Documents/todo_.txt", SaveGame);
                AssertFile(files[1], "Card/AppDocuments/NotesBox/Library/cache.db", Photo);
                // Owner refers to the very item instance returned by Find, not to a copy.
                Assert.Same(notes, files[0].Owner);
                IAppDocumentItem empty = apps.Find("com.example.empty");
                Assert.Equal(32, sandbox.Length);
                Assert.Equal(sandbox, empty.SandBoxName);
                Assert.Equal(0, empty.Documents.Count);
            });
        }

        [Fact]
        public void AppListsReportAFailedSave()
        {
            // An archive that is no zip: nothing can be written into it, and the lists must say so.
            string path = BackupDeviceTests.NewArchivePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The Photo bytes are not a valid zip, yet Connect in Restore mode still succeeds on
            // the existing file.
            File.WriteAllBytes(path, Photo);
            using (BackupDevice device = new BackupDevice(path, null, BackupRestoreMode.Restore))
            {
                Assert.True(device.Connect());
                device.AppManager.Applications.Add("Game.ipa");
                // WaitDone gives the outcome of the save, so a failed write shows up as false
                // rather than as an exception.
                Assert.False(((IMobileWriteSync)device.AppManager.Applications).Save(null, null).WaitDone());
                device.AppDocumentManager.Apps.Add("com.example.notes", "Notes", "NotesBox");
                Assert.False(((IMobileWriteSync)device.AppDocumentManager.Apps).Save(null, null).WaitDone());
            }
        }

        /// <summary>
        /// Sets the account, adds a one-person thread with a text and a picture message, a group
        /// thread with one message, and two contacts; threads are saved before contacts, each list
        /// on its own.
        /// </summary>
        static WeChatAttachment FillWeChat(IMobileDevice device)
        {
            WeChatManager manager = (WeChatManager)device.WeChatManager;
            manager.SetWeChatAccount("wxid_me", "+15550100");
            manager.Account.Name = "Me";

            IWeChatThreadList threads = (IWeChatThreadList)device.WeChatManager.Threads;
            WeChatThread bob = (WeChatThread)threads.Add(new[] { "wxid_bob" }, ChatTime);
            // The id is set by hand because the read side looks the thread up by this value.
            bob.Id = "wxid_bob";
            IWeChatMsgItemList items = (IWeChatMsgItemList)((IMsgThread)bob).Items;
            items.Add(MsgType.Sms, "wxid_bob", "Hi", ChatTime);
            IWeChatMsgItem picture = items.Add(MsgType.Picture, "wxid_bob", "", ChatTime.AddMinutes(1));
            // Added with MediaType.None; the read side reports Image for the same attachment.
            IAttachment photo = picture.Attachments.Add("photo", "beach.jpg", null, MediaType.None);
            Put(photo, Photo);
            WeChatThread group = (WeChatThread)threads.Add(new[] { "wxid_ann", "wxid_cy" }, ChatTime);
            // The same id names the group thread and the chat-room contact added below.
            group.Id = "team@chatroom";
            ((IWeChatMsgItemList)((IMsgThread)group).Items).Add(MsgType.Sms, "wxid_ann", "Lunch?", ChatTime);
            Ok(((IMobileWriteSync)threads).Save(null, null));

            IWeChatContactItemList contacts = device.WeChatManager.Contacts;
            // Arguments are id, name, type, certification flag and encoded user name, all checked
            // after the load.
            contacts.Add("wxid_bob", "Bob", WechatContactType.Friend, 0, "enc_bob");
            contacts.Add("team@chatroom", "Team", WechatContactType.ChatRoom, 1, "enc_team");
            Ok(((IMobileWriteSync)contacts).Save(null, null));
            return (WeChatAttachment)photo;
        }

        [Fact]
        public void WeChatRoundTrip()
        {
            string photoPath = null;
            // The attachment path is generated during the write, so it is captured here to compare
            // with what is read back.
            RoundTrip(device => photoPath = FillWeChat(device).Path, device =>
            {
                IWeChatManager wechat = device.WeChatManager;
                int completed = 0;
                // Save purpose still loads the data: the completion handler runs once and the
                // manager ends in the Loaded state.
                Ok(wechat.PrepareSave(PurposeOfPrepareSave.Save, (s, e) => completed++, null));
                Assert.Equal(1, completed);
                Assert.Equal(SyncState.Loaded, ((WeChatManager)wechat).SyncState);
                Assert.Equal(new[] { "wxid_me", "+15550100", "Me" }, new[] { wechat.Account.Id, wechat.Account.PhoneNumber, wechat.Account.Name });

                IWeChatThreadList threads = (IWeChatThreadList)wechat.Threads;
                Assert.Equal(2, threads.Count);
                IWeChatThread bob = threads.Find("wxid_bob");
                IWeChatMsgItem[] items = bob.Items.Cast<IWeChatMsgItem>().ToArray();
                Assert.Equal(new[] { "Hi", "" }, items.Select(m => m.Body));
                Assert.Equal(new[] { MsgType.Sms, MsgType.Picture }, items.Select(m => m.MsgType).ToArray());
                // Message ids follow the order the messages were added, starting at 1.
                Assert.Equal(new[] { 1, 2 }, items.Select(m => m.Id));
                // Compared in UTC so that a change of DateTimeKind on load does not fail the test.
                Assert.Equal(ChatTime.AddMinutes(1).ToUniversalTime(), items[1].Time.ToUniversalTime());
                Assert.Empty(items[0].Attachments.Cast<IAttachment>());
                IWeChatAttachment photo = (IWeChatAttachment)Assert.Single(items[1].Attachments.Cast<IAttachment>());
                // The stored path is a fixed folder, 32 lowercase hex characters, then the
                // original file name.
                Assert.Matches("^WeChatAttachments/[0-9a-f]{32}/beach.jpg$", photo.Path);
                Assert.Equal(photoPath, photo.Path);
                Assert.Equal("beach.jpg", photo.FileName);
                Assert.Equal(MediaType.Image, photo.MediaType);
                AssertFile(photo, photoPath, Photo);
                IWeChatThread team = threads.Find("team@chatroom");
                Assert.Equal("Lunch?", Assert.Single(team.Items.Cast<IWeChatMsgItem>()).Body);
                // A message added after the load gets a new id.
                Assert.Equal(3, ((IWeChatMsgItemList)bob.Items).Add(MsgType.Sms, "wxid_bob", "Bye", ChatTime).Id);

                Assert.Equal(2, wechat.Contacts.Count);
                // Find on contacts matches the display name here, not the id: "Team" returns the
                // contact whose id is the chat-room id.
                IWeChatContactItem team2 = wechat.Contacts.Find("Team");
                Assert.Equal("team@chatroom", team2.WeChatId);
                Assert.Equal(WechatContactType.ChatRoom, team2.Type);
                Assert.Equal(1, team2.CertificationFlag);
                Assert.Equal("enc_team", team2.EncodeUserName);
            });
        }

        [Fact]
        public void WeChatAttachmentAssignTakesPathAndPreview()
        {
            // Only the write side is checked; the read delegate does nothing.
            RoundTrip(device =>
            {
                WeChatAttachment source = FillWeChat(device);
                source.PreviewPath = "WeChatAttachments/thumbs/beach.jpg";
                // The copy is tied to the same message as the source; Assign carries over both
                // Path and PreviewPath.
                WeChatAttachment copy = new WeChatAttachment(source.MsgItem);
                copy.Assign(source);
                Assert.Equal(source.Path, copy.Path);
                Assert.Equal("WeChatAttachments/thumbs/beach.jpg", copy.PreviewPath);
            }, device => { });
        }

        [Fact]
        public void PictureThatCannotBeDecodedHasNoThumbnail()
        {
            string heic = Path.Combine(TestEnv.NewDir("media"), "photo.heic");
            // The bytes are not a decodable image, whatever the extension says.
            File.WriteAllBytes(heic, Photo);
            // A thumbnail that cannot be made comes back as null instead of throwing.
            Assert.Null(new FileMediaHelper(heic).GetThumbnailImage(new System.Drawing.Size(64, 64)));
        }

        /// <summary>The statistics of a phone, handed to the backup's.</summary>
        class PhoneStatistics : IDataStatistics2
        {
            /// <summary>
            /// Each StatItem takes name, data type, item count and size in bytes, read back in the
            /// same order.
            /// </summary>
            public IStatItems Stats { get; } = new StatItems
            {
                new StatItem("Contacts", MobileDataType.Contacts, 12, 3400),
                new StatItem("Photos", MobileDataType.Photos, 5, 2000000),
            };
        }

        [Fact]
        public void StatisticsRoundTrip()
        {
            RoundTrip(device =>
            {
                BackupStatistics stats = (BackupStatistics)device.Statistics;
                // Assign copies the statistics from any IDataStatistics2 source before the save.
                stats.Assign(new PhoneStatistics());
                Ok(((IMobileWriteSync)stats).Save(null, null));
            }, device =>
            {
                Ok(((IMobileReadSync)device.Statistics).Load(null, null));
                IStatItem2[] stats = device.Statistics.Stats.ToArray();
                Assert.Equal(new[] { "Contacts", "Photos" }, stats.Select(s => s.Name));
                Assert.Equal(new[] { MobileDataType.Contacts, MobileDataType.Photos }, stats.Select(s => s.Type).ToArray());
                Assert.Equal(new[] { 12, 5 }, stats.Select(s => s.Count));
                Assert.Equal(new[] { 3400L, 2000000L }, stats.Select(s => s.Size));
            });
        }

        [Fact]
        public void StorageInfosGiveTheArchiveDrivePerMedium()
        {
            // Backup mode on a new path: Connect succeeds and the archive is created.
            using (BackupDevice device = new BackupDevice(BackupDeviceTests.NewArchivePath(), null, BackupRestoreMode.Backup))
            {
                Assert.True(device.Connect());
                IStorageSpaceInfos infos = device.StorageInfos;
                Ok(((IMobileReadSync)infos).Load(null, null));
                string folder = Path.GetDirectoryName(device.Archive.FullName);
                // Takes the longest drive name that prefixes the archive folder, so the most
                // specific mount wins; with drives "/" and "/tmp" and a folder under "/tmp",
                // "/tmp" is chosen.
                DriveInfo drive = DriveInfo.GetDrives().Where(d => folder.StartsWith(d.Name)).OrderBy(d => d.Name.Length).Last();
                IStorageSpaceInfo[] all = { infos.Memory, infos.Card, infos.ExternalCard };
                // The three media differ only in root path and medium; each reports the space of
                // that one drive.
                Assert.Equal(new[] { "Phone", "Card", "ExternalCard" }, all.Select(i => i.RootPath));
                Assert.Equal(new[] { StoreMedium.Memory, StoreMedium.Card, StoreMedium.ExternalCard }, all.Select(i => i.StoreMedium).ToArray());
                foreach (IStorageSpaceInfo info in all)
                {
                    Assert.Equal(drive.TotalSize, info.Total);
                    // Used and available must add up exactly to the total for each medium.
                    Assert.Equal(info.Total, info.Used + info.Available);
                }
            }
        }

        [Fact]
        public void HostFolderListsItsFilesAndFolders()
        {
            string path = BackupDeviceTests.NewArchivePath();
            BackupDeviceTests.MakeBackup(path, null);
            string folder = Path.GetDirectoryName(path);
            // The extra folder and file are made beside the folder that holds the archive.
            Directory.CreateDirectory(Path.Combine(folder, "old", "older"));
            File.WriteAllBytes(Path.Combine(folder, "old", "phone.bak"), Photo);
            using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.Read))
            {
                // Parent is the host folder of the archive file on disk, not a folder inside the
                // archive.
                IArchiveDirectoryInfo host = archive.Parent;
                // The host folder holds only the archive itself at the top; across all levels
                // there are two files, the archive and old/phone.bak.
                Assert.Equal(new[] { "phone.bak" }, host.GetFiles(SearchOption.TopDirectoryOnly).Select(f => ((ArchiveHostFileInfo)f).Name));
                Assert.Equal(2, host.GetFiles(SearchOption.AllDirectories).Length);
                Assert.Equal(new[] { "old" }, host.GetDirectories(SearchOption.TopDirectoryOnly).Select(d => ((ArchiveHostDirectoryInfo)d).Name));
                // Two folders in all: old and old/older.
                Assert.Equal(2, host.GetDirectories(SearchOption.AllDirectories).Length);
            }
        }
    }
}
