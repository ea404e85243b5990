/*
 * Console entry point with two modes. With no arguments it runs the repair manager's check, prints
 * each step change and each reported error, and exits 0 or 1 by the check's result. Given a path
 * and an optional password, it opens that backup for restore and prints one count line per kind of
 * data. Each count goes through Print, where a failed load becomes -1 and an exception becomes a
 * failure line, so one bad kind does not stop the others.
 */
using System;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.iTunesRepair;

namespace Example
{
    /// <summary>
    /// The library's example: with no argument, checks the iTunes install of this machine and prints each step
    /// and its result; given a backup archive (and its password, if any), opens it and prints how many items
    /// each kind of data holds.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The second argument is optional; without it null is passed as the password.
            if (args.Length > 0)
                return ShowBackup(args[0], args.Length > 1 ? args[1] : null);

            Console.WriteLine("Checking iTunes...");
            IAsyncTask check = new iTunesRepairManager().CheckiTunes(
                (oldStep, nextStep) => Console.WriteLine("step: " + nextStep),
                (step, name, error) => Console.WriteLine("  {0} ({1}): {2}", step, name, error),
                null, null);
            // WaitDone blocks until the check ends, and ErrorText is printed only when the check
            // failed.
            bool ok = check.WaitDone();
            Console.WriteLine("check " + (ok ? "done" : "failed: " + check.ErrorText));
            return ok ? 0 : 1;
        }

        /// <summary>Opens the archive as a phone to restore from and prints the item count of each kind.</summary>
        private static int ShowBackup(string path, string password)
        {
            // The using disposes the backup on every exit, including the early return when Connect
            // fails.
            using (BackupDevice backup = new BackupDevice(path, password, BackupRestoreMode.Restore))
            {
                if (!backup.Connect())
                {
                    Console.WriteLine("cannot open the backup " + path);
                    return 1;
                }
                IMobileDevice d = backup;
                Console.WriteLine("backup " + path);
                // Every purpose passed in these lines is one that PrepareSaveRoles maps to
                // EnsureLoaded; none maps to Clear, which for a ReadWriteSync would empty the data
                // instead of loading it.
                Show("contacts", d.ContactManager, PurposeOfPrepareSave.UpdateToDeviceConnectioin, m => m.Contacts.Count);
                Show("messages", d.SmsManager, PurposeOfPrepareSave.Load, m => m.Threads.Cast<ISmsThread>().Sum(t => t.Items.Count));
                Show("call log", d.CallManager, PurposeOfPrepareSave.LoadRef, m => m.CallLog.Count);
                Show("photos", d.PhotoManager, PurposeOfPrepareSave.Load, m => m.Folders.Cast<IPhotoFolder>().Sum(f => f.Items.Count));
                Show("music", d.MusicManager, PurposeOfPrepareSave.Load, m => m.Musics.Count);
                // Playlists, app documents, wallpapers and statistics go through the other
                // overload, which calls Load directly instead of PrepareSave.
                Show("playlists", d.MusicManager.Playlists, () => d.MusicManager.Playlists.Count);
                Show("videos", d.VideoManager, PurposeOfPrepareSave.Load, m => m.Folders.Cast<IVideoFolder>().Sum(f => f.Items.Count));
                Show("ringtones", d.RingtoneManager, PurposeOfPrepareSave.Load, m => m.Ringtones.Count);
                Show("voice memos", d.RecordingManager, PurposeOfPrepareSave.Load, m => m.Recordings.Count);
                Show("voicemails", d.VoicemailManager, PurposeOfPrepareSave.Save, m => m.Voicemails.Count);
                Show("calendar events", d.CalendarManager, PurposeOfPrepareSave.LoadRef, m => m.Events.Count);
                Show("notes", d.NotesManager, PurposeOfPrepareSave.Normal, m => m.Folders.Cast<INoteFolder>().Sum(f => f.Items.Count));
                Show("reminders", d.ReminderManager, PurposeOfPrepareSave.Load, m => m.Reminders.Count);
                Show("bookmarks", d.BrowserMarkManager, PurposeOfPrepareSave.Edit, m => m.Bookmarks.Count);
                Show("browser history", d.BrowserHistoryManager, PurposeOfPrepareSave.Save, m => m.Histories.Count);
                Show("alarms", d.AlarmManager, PurposeOfPrepareSave.GetItems, m => m.Alarms.Count);
                Show("blocked numbers", d.BlockedListManager, PurposeOfPrepareSave.Edit, m => m.BlockedList.Count);
                Show("apps", d.AppManager, PurposeOfPrepareSave.GetItems, m => m.Applications.Count);
                Show("app documents", d.AppDocumentManager.Apps, () => d.AppDocumentManager.Apps.Cast<IAppDocumentItem>().Sum(a => a.Documents.Count));
                // Each Show call runs its own PrepareSave, so this manager is prepared once for
                // messages and again for contacts.
                Show("wechat messages", d.WeChatManager, PurposeOfPrepareSave.Save, m => m.Threads.Cast<IMsgThread>().Sum(t => t.Items.Count));
                Show("wechat contacts", d.WeChatManager, PurposeOfPrepareSave.Save, m => m.Contacts.Count);
                Show("wallpapers", d.Settings.Wallpaper, () => d.Settings.Wallpaper.Items.Count);
                Show("statistics", d.Statistics, () => d.Statistics.Stats.Count());
            }
            // Once Connect succeeds the result is 0, even if some kinds printed a failure.
            return 0;
        }

        /// <summary>Loads a manager with the purpose it takes for loading, then prints its count.</summary>
        private static void Show<T>(string kind, T manager, PurposeOfPrepareSave purpose, Func<T, int> count) where T : IMobilePrepareSaveSync
        {
            // count runs only after the PrepareSave task succeeds; otherwise -1 is returned.
            Print(kind, () => manager.PrepareSave(purpose, null, null).WaitDone() ? count(manager) : -1);
        }

        /// <summary>Loads a list (or other data) that loads on its own, then prints its count.</summary>
        private static void Show(string kind, object data, Func<int> count)
        {
            // The cast sits inside the lambda, so data that is not an IMobileReadSync throws
            // InvalidCastException within Print's try and prints as failed.
            Print(kind, () => ((IMobileReadSync)data).Load(null, null).WaitDone() ? count() : -1);
        }

        private static void Print(string kind, Func<int> count)
        {
            try
            {
                int n = count();
                // Any negative value, such as the -1 from a failed load, is shown as absent, so a
                // load failure reads the same as missing data.
                Console.WriteLine("  {0}: {1}", kind, n < 0 ? "not in the backup" : n.ToString());
            }
            catch (Exception e)
            {
                // This catches exceptions from both loading and counting, for example a Cast over
                // an element of another type.
                Console.WriteLine("  {0}: failed ({1})", kind, e.Message);
            }
        }
    }
}
