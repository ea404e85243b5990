/*
 * Round-trip tests for file-backed media and device settings. A fill callback adds items through a
 * BackupDevice in Backup mode with the password pw, writes content with Put and saves each
 * manager. A check callback then reads the same archive through a second device in Restore mode.
 * Each media manager is loaded before reading. Playlists, wallpaper and sound settings each need
 * their own Load call. The checks cover the archive paths given to items added by bare name, the
 * bytes Get returns, and metadata set through concrete classes. The last two tests clear every
 * media manager after a load and check that new items avoid the loaded ids.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;
using Xunit;

namespace DrFone.Tests
{
    /// <summary>Photos, music and playlists, videos, ringtones, voice memos and settings written to a backup, then read back.</summary>
    public class MediaKindsTests
    {
        /// <summary>
        /// A 2000-byte fill. The byte cast keeps the low eight bits, so i = 100 gives 300 - 256 =
        /// 44.
        /// </summary>
        static readonly byte[] Picture = Enumerable.Range(0, 2000).Select(i => (byte)(i * 3)).ToArray();
        /// <summary>
        /// A 700-byte fill with a different pattern and length from Picture. A file read back from
        /// the wrong item fails the byte comparison.
        /// </summary>
        static readonly byte[] Sound = Enumerable.Range(0, 700).Select(i => (byte)(i ^ 0x5a)).ToArray();
        /// <summary>
        /// A Local-kind time. The memo checks compare it in UTC.
        /// </summary>
        static readonly DateTime MemoTime = new DateTime(2022, 3, 4, 5, 6, 7, DateTimeKind.Local);

        /// <summary>Backs up what fill adds to a new archive, then hands the archive opened for restore to check.</summary>
        internal static void RoundTrip(Action<IMobileDevice> fill, Action<IMobileDevice> check)
        {
            string path = BackupDeviceTests.NewArchivePath();
            // Unlike ListKindsTests, this archive takes a password. The restore device below is
            // given the same one.
            using (BackupDevice device = new BackupDevice(path, "pw", BackupRestoreMode.Backup))
            {
                Assert.True(device.Connect());
                fill(device);
                device.DisConnect();
            }
            // The second device opens the file the first one has already disposed.
            using (BackupDevice device = new BackupDevice(path, "pw", BackupRestoreMode.Restore))
            {
                Assert.True(device.Connect());
                check(device);
            }
        }

        internal static void Ok(IAsyncTask task)
        {
            // Every task helper here funnels through this call, so a task that fails or does not
            // finish fails the test where it was started.
            Assert.True(task.WaitDone());
        }

        internal static void Save(object sync)
        {
            // The argument is cast to IMobileWriteSync. It is used both for managers and for lists
            // such as Playlists.
            Ok(((IMobileWriteSync)sync).Save(null, null));
        }

        internal static void Load(IMobilePrepareSaveSync manager)
        {
            // The Load purpose fills the manager's lists from the archive.
            Ok(manager.PrepareSave(PurposeOfPrepareSave.Load, null, null));
        }

        internal static void Put(IFileMedia media, byte[] data)
        {
            // The bytes go through BackupDeviceTests.Bytes. Afterwards Size must equal the byte
            // count: 2000 for Picture, 700 for Sound.
            Ok(media.Put(new BackupDeviceTests.Bytes(data), null, null));
            Assert.Equal(data.Length, media.Size);
        }

        internal static void AssertFile(IFileMedia media, string path, byte[] data)
        {
            Assert.Equal(path, media.Path);
            Assert.Equal(data.Length, media.Size);
            // Get writes into a MemoryStreamConsumer. The content is read back through OpenRead
            // and copied whole into a MemoryStream, so the complete file is compared byte for byte
            // with data.
            using (MemoryStreamConsumer consumer = new MemoryStreamConsumer())
            {
                Ok(media.Get(consumer, null, null));
                using (Stream s = consumer.OpenRead())
                using (MemoryStream copy = new MemoryStream())
                {
                    s.CopyTo(copy);
                    Assert.Equal(data, copy.ToArray());
                }
            }
        }

        static void FillPhotos(IMobileDevice device)
        {
            IPhotoManager photos = device.PhotoManager;
            // A bare name in the photo camera folder reads back at Card/DCIM/Camera/beach.jpg.
            Put(photos.Folders.CameraFolder.Items.Add("beach.jpg"), Picture);
            // A folder made from a path reads back titled with its last segment, Trip. hill.png
            // gets metadata only and no content.
            Photo hill = (Photo)photos.Folders.Add("Card/Pictures/Trip", MediaFolderCategory.Others).Items.Add("hill.png");
            hill.Latitude = 47.5;
            hill.Resolution = new Size(640, 480);
            // One Save on the manager stores both folders and their items.
            Save(photos);
        }

        static void FillMusic(IMobileDevice device)
        {
            IMusicManager music = device.MusicManager;
            Music song = (Music)music.Musics.Add("song.mp3");
            song.Artist = "Ann";
            song.Album = "First";
            song.Duration = 185.5;
            // The tags are set before Put. Size is checked right after Put.
            Put(song, Sound);
            // A second song with no content and no tags. It reads back second.
            music.Musics.Add("quiet.m4a");
            Save(music);
            // The playlist's item holds song.Id, so that id must stay the same across the round
            // trip for the restore check to match.
            IPlaylist road = music.Playlists.Add("Road");
            road.Items.Add(song.Id);
            // Playlists are saved on their own, after the songs were saved with the manager.
            Save(music.Playlists);
        }

        static void FillVideos(IMobileDevice device)
        {
            IVideoManager videos = device.VideoManager;
            // A video added by bare name to the camera folder reads back at Card/DCIM/clip.mp4,
            // without the Camera segment photos get, and its folder's category is CameraRoll.
            Video clip = (Video)videos.Folders.CameraFolder.Items.Add("clip.mp4");
            clip.Resolution = new Size(1920, 1080);
            clip.Duration = 12.25;
            Put(clip, Picture);
            Save(videos);
        }

        static void FillRingtones(IMobileDevice device)
        {
            IRingtoneManager ringtones = device.RingtoneManager;
            ((Ringtone)ringtones.Ringtones.Add("bell.m4r")).Type = RingtoneType.TextTone;
            // A full path is kept as given, while bell.m4r, a bare name, goes under
            // Card/Ringtones/. This tone keeps the default type, Ringtone.
            Put(ringtones.Ringtones.Add("Card/Ringtones/Alerts/ding.m4r"), Sound);
            Save(ringtones);
        }

        static void FillRecordings(IMobileDevice device)
        {
            IRecordingManager memos = device.RecordingManager;
            // Add takes a time, a duration, a path, a title and one further value. This memo has
            // the title Meeting and gets content.
            Put(memos.Recordings.Add(MemoTime, 62.5, "memo.m4a", "Meeting", null), Sound);
            // With a null title, the title reads back as the file name, talk.m4a. The full path is
            // kept.
            memos.Recordings.Add(MemoTime.AddDays(1), 3, "Card/Recordings/2022/talk.m4a", null, "/var/mobile/Media/Recordings/talk.m4a");
            Save(memos);
        }

        [Fact]
        public void PhotosRoundTripWithFoldersFileAndFavorites()
        {
            RoundTrip(device =>
            {
                FillPhotos(device);
                // Nothing in the product writes favorites; they come with a phone's backup.
                FavoriteFolderRecord favorite = new FavoriteFolderRecord { Id = 1, Title = "Favorites", SubClass = FavoriteSubClass.Favorites };
                // Favorites.list is written straight into the archive as a plist holding one
                // FavoriteFolderRecord. On restore it shows up in PhotoManager.FavoriteFolders.
                Assert.True(((BackupDevice)device).FileManager.SavePList("Favorites.list", new FavoriteContent { Folders = new[] { favorite } }));
            }, device =>
            {
                IPhotoManager photos = device.PhotoManager;
                Load(photos);
                // The camera folder comes first, then the folder added from a path.
                Assert.Equal(new[] { "Card/DCIM/Camera", "Card/Pictures/Trip" }, photos.Folders.Cast<IPhotoFolder>().Select(f => f.Path));
                IPhotoFolder camera = photos.Folders.CameraFolder;
                // CameraFolder is the same object as the first folder, not a copy.
                Assert.Same(photos.Folders[0], camera);
                Assert.Equal(MediaFolderCategory.Camera, camera.Category);
                IPhoto beach = Assert.Single(camera.Items.Cast<IPhoto>());
                AssertFile(beach, "Card/DCIM/Camera/beach.jpg", Picture);
                Assert.Equal(MediaType.Photo, beach.MediaType);
                Assert.Equal("Trip", photos.Folders[1].Title);
                IPhoto hill = Assert.Single(photos.Folders[1].Items.Cast<IPhoto>());
                Assert.Equal("hill.png", hill.Title);
                Assert.Equal(47.5, hill.Latitude);
                Assert.Equal(new Size(640, 480), hill.Resolution);
                // The favorite folder's title comes through from the raw plist record.
                Assert.Equal("Favorites", Assert.Single(photos.FavoriteFolders.Cast<IBaseFolder>()).Title);
            });
        }

        [Fact]
        public void MusicAndPlaylistsRoundTrip()
        {
            RoundTrip(FillMusic, device =>
            {
                IMusicManager music = device.MusicManager;
                Load(music);
                // The playlists are loaded with their own Load, after the manager's Load.
                Ok(((IMobileReadSync)music.Playlists).Load(null, null));
                IAudio[] songs = music.Musics.Cast<IAudio>().ToArray();
                Assert.Equal(new[] { "song.mp3", "quiet.m4a" }, songs.Select(s => s.Title));
                AssertFile(songs[0], "Card/Music/song.mp3", Sound);
                // The four values are boxed and compared as one array. 185.5 is compared as a
                // double.
                Assert.Equal(new object[] { "Ann", "First", 185.5, MediaType.Audio }, new object[] { songs[0].Artist, songs[0].Album, songs[0].Duration, songs[0].MediaType });
                IPlaylist road = Assert.Single(music.Playlists.Cast<IPlaylist>());
                Assert.Equal("Road", road.Title);
                // Find by id returns the same instance held in the list.
                Assert.Same(road, music.Playlists.Find(road.Id));
                IPlaylistItem item = Assert.Single(road.Items.Cast<IPlaylistItem>());
                Assert.Equal(songs[0].Id, item.MediaId);
                // The item is found by its own Id, and the result is the same object.
                Assert.Same(item, ((PlaylistItems)road.Items).FindById(item.Id));
            });
        }

        [Fact]
        public void VideosRoundTrip()
        {
            RoundTrip(FillVideos, device =>
            {
                IVideoManager videos = device.VideoManager;
                Load(videos);
                IVideoFolder camera = Assert.Single(videos.Folders.Cast<IVideoFolder>());
                // The video camera folder reads back as CameraRoll, where the photo one reads back
                // as Camera.
                Assert.Equal(MediaFolderCategory.CameraRoll, camera.Category);
                Assert.Same(camera, videos.Folders.CameraFolder);
                IVideo clip = Assert.Single(camera.Items.Cast<IVideo>());
                AssertFile(clip, "Card/DCIM/clip.mp4", Picture);
                Assert.Equal(new Size(1920, 1080), clip.Resolution);
                Assert.Equal(12.25, clip.Duration);
                Assert.Equal(MediaType.Video, clip.MediaType);
            });
        }

        [Fact]
        public void RingtonesRoundTripAtTheirPaths()
        {
            RoundTrip(FillRingtones, device =>
            {
                IRingtoneManager ringtones = device.RingtoneManager;
                Load(ringtones);
                IRingtone[] tones = ringtones.Ringtones.Cast<IRingtone>().ToArray();
                // The bare name and the nested full path both keep a path under Card/Ringtones.
                Assert.Equal(new[] { "Card/Ringtones/bell.m4r", "Card/Ringtones/Alerts/ding.m4r" }, tones.Select(t => t.Path));
                // Only bell.m4r was set to TextTone. The other tone reads back as Ringtone.
                Assert.Equal(new[] { RingtoneType.TextTone, RingtoneType.Ringtone }, tones.Select(t => t.Type).ToArray());
                AssertFile(tones[1], "Card/Ringtones/Alerts/ding.m4r", Sound);
            });
        }

        [Fact]
        public void VoiceMemosRoundTripWithTimeAndDuration()
        {
            RoundTrip(FillRecordings, device =>
            {
                IRecordingManager memos = device.RecordingManager;
                Load(memos);
                IRecordingMedia[] items = memos.Recordings.Cast<IRecordingMedia>().ToArray();
                AssertFile(items[0], "Card/Recordings/memo.m4a", Sound);
                Assert.Equal(new[] { "Meeting", "talk.m4a" }, items.Select(m => m.Title));
                // new[] { 62.5, 3 } is a double array, so 3 becomes 3.0.
                Assert.Equal(new[] { 62.5, 3 }, items.Select(m => m.Duration));
                // The first memo's time is checked as AddedTime, and the second one's below as
                // ModifiedTime.
                Assert.Equal(MemoTime.ToUniversalTime(), items[0].AddedTime.ToUniversalTime());
                Assert.Equal(MemoTime.AddDays(1).ToUniversalTime(), items[1].ModifiedTime.ToUniversalTime());
                Assert.Equal("Card/Recordings/2022/talk.m4a", items[1].Path);
                // RecordingList.Add with only a path keeps a full path as given.
                Assert.Equal("Card/Recordings/2022/new.m4a", ((RecordingList)memos.Recordings).Add("Card/Recordings/2022/new.m4a").Path);
            });
        }

        [Fact]
        public void SettingsRoundTripWallpaperAndSound()
        {
            RoundTrip(device =>
            {
                IWallpaperSetting wallpaper = device.Settings.Wallpaper;
                // A bare name goes under Card/Wallpapers/. The lock-screen wallpaper keeps its
                // full path and gets no content.
                Put(wallpaper.Items.Add("home.jpg", WallpaperType.HomeScreen), Picture);
                wallpaper.Items.Add("Card/Wallpapers/Live/lock.png", WallpaperType.LockScreen);
                Save(wallpaper);
                // The cast to SoundSettingManager is used to set values. Reading back goes through
                // ISoundSetting, where LockSound, never set, reads false.
                SoundSettingManager sound = (SoundSettingManager)device.Settings.Sound;
                sound.CallRingtone = "Card/Ringtones/bell.m4r";
                sound.KeyboardSound = true;
                Save(sound);
            }, device =>
            {
                IWallpaperSetting wallpaper = device.Settings.Wallpaper;
                // Wallpaper is loaded through IMobileReadSync, not through PrepareSave.
                Ok(((IMobileReadSync)wallpaper).Load(null, null));
                IWallpaper[] items = wallpaper.Items.Cast<IWallpaper>().ToArray();
                Assert.Equal(new[] { WallpaperType.HomeScreen, WallpaperType.LockScreen }, items.Select(w => w.Type).ToArray());
                AssertFile(items[0], "Card/Wallpapers/home.jpg", Picture);
                Assert.Equal("Card/Wallpapers/Live/lock.png", items[1].Path);
                ISoundSetting sound = device.Settings.Sound;
                Ok(((IMobileReadSync)sound).Load(null, null));
                Assert.Equal("Card/Ringtones/bell.m4r", sound.CallRingtone);
                Assert.True(sound.KeyboardSound);
                Assert.False(sound.LockSound);
            });
        }

        static void FillAll(IMobileDevice device)
        {
            // Each Fill saves its own manager, so all five kinds share one archive for the clear
            // and id tests.
            FillPhotos(device);
            FillMusic(device);
            FillVideos(device);
            FillRingtones(device);
            FillRecordings(device);
        }

        [Fact]
        public void ClearAllEmptiesLoadedMedia()
        {
            RoundTrip(FillAll, device =>
            {
                IMobilePrepareSaveSync[] managers = { device.PhotoManager, device.MusicManager, device.VideoManager, device.RingtoneManager, device.RecordingManager };
                foreach (IMobilePrepareSaveSync manager in managers)
                {
                    // Each manager is loaded first so there is something to clear. ClearAll then
                    // empties that manager's lists.
                    Load(manager);
                    Ok(manager.PrepareSave(PurposeOfPrepareSave.ClearAll, null, null));
                }
                // All five counts are read after every manager has been cleared.
                Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { device.PhotoManager.Folders.Count, device.MusicManager.Musics.Count,
                    device.VideoManager.Folders.Count, device.RingtoneManager.Ringtones.Count, device.RecordingManager.Recordings.Count });
            });
        }

        [Fact]
        public void ItemsAddedAfterALoadTakeNewIds()
        {
            RoundTrip(FillAll, device =>
            {
                IPhotoManager photos = device.PhotoManager;
                IMusicManager music = device.MusicManager;
                IVideoManager videos = device.VideoManager;
                IRingtoneManager ringtones = device.RingtoneManager;
                IRecordingManager memos = device.RecordingManager;
                // All five managers are loaded before any item is added.
                foreach (IMobilePrepareSaveSync manager in new IMobilePrepareSaveSync[] { photos, music, videos, ringtones, memos })
                    Load(manager);
                // Playlist item ids count from 0 in a program just started.
                typeof(PlaylistItem).GetField("maxId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
                // The playlists load after the counter reset, so the new playlist item's id
                // depends only on what this load leaves in the counter.
                Ok(((IMobileReadSync)music.Playlists).Load(null, null));
                // FillMusic made exactly one playlist.
                IPlaylist road = music.Playlists[0];

                AssertNewId(photos.Folders.Cast<PhotoFolder>().Select(f => f.Id), () => ((PhotoFolder)photos.Folders.Add("Card/Pictures/New", MediaFolderCategory.Others)).Id);
                // Photo ids are gathered across every folder. The new photo goes into Folders[1].
                AssertNewId(photos.Folders.Cast<IPhotoFolder>().SelectMany(f => f.Items.Cast<IPhoto>()).Select(p => p.Id), () => photos.Folders[1].Items.Add("new.jpg").Id);
                AssertNewId(music.Musics.Cast<IAudio>().Select(a => a.Id), () => music.Musics.Add("new.mp3").Id);
                // The new playlist item points at the second song. Only the item's own id is
                // checked.
                AssertNewId(road.Items.Cast<IPlaylistItem>().Select(i => i.Id), () => road.Items.Add(music.Musics[1].Id).Id);
                AssertNewId(videos.Folders.Cast<VideoFolder>().Select(f => f.Id), () => ((VideoFolder)videos.Folders.Add("Card/Movies", MediaFolderCategory.Others)).Id);
                AssertNewId(videos.Folders[0].Items.Cast<IVideo>().Select(v => v.Id), () => videos.Folders[0].Items.Add("new.mp4").Id);
                AssertNewId(ringtones.Ringtones.Cast<IRingtone>().Select(r => r.Id), () => ringtones.Ringtones.Add("new.m4r").Id);
                // The new memo is given the current time and a one-second duration. Only its Id is
                // compared.
                AssertNewId(memos.Recordings.Cast<IRecordingMedia>().Select(r => r.Id), () => memos.Recordings.Add(DateTime.Now, 1, "new.m4a", null, null).Id);
            });
        }

        /// <summary>The id of the item add makes is none of the loaded ones.</summary>
        static void AssertNewId(System.Collections.Generic.IEnumerable<object> loaded, Func<object> add)
        {
            // The ids are materialised before add runs. Otherwise the lazy sequence over the live
            // list would include the new item and the check could not pass.
            object[] ids = loaded.ToArray();
            // This keeps the check from passing trivially against an empty list.
            Assert.NotEmpty(ids);
            // Ids are compared as boxed objects by Equals. A value of the same type and number
            // counts as a clash.
            Assert.DoesNotContain(add(), ids);
        }
    }
}
