/*
 * Reads and writes backup content as entries of one archive. Property lists are serialized to and
 * from named entries, and files are copied between entries and caller streams on started
 * AsyncTasks. Every archive access holds the archive's SyncRoot, so loads, saves and copies from
 * different threads do not overlap. Entry names come from one helper, and the sizes of entries
 * written through this instance are kept in a map that FileSize and Exists check before asking the
 * archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// The files of a backup device: each data list is a property list entry ("Notes.list") and each media
    /// file an entry at its device path ("Card/DCIM/...", "Attachments/&lt;guid&gt;/..."), in the archive.
    /// Entries written since the archive was opened are readable by name only after DisConnect; their
    /// sizes are known here at once.
    /// </summary>
    internal class FileManager : IFileManager, IDisposable
    {
        private readonly BackupDevice device;
        /// <summary>
        /// Maps entry name to byte length for each entry written here. OrdinalIgnoreCase makes
        /// "Card/A.jpg" and "card/a.jpg" share one slot, and writing a name again overwrites its
        /// size.
        /// </summary>
        private readonly Dictionary<string, long> written = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public FileManager(BackupDevice device)
        {
            this.device = device;
        }

        private ArchiveInfo Archive
        {
            get { return device.Archive; }
        }

        private static string EntryName(string path)
        {
            // Backslashes become '/' and every leading '/' is dropped. For example,
            // "\\Card\\a.jpg" becomes "Card/a.jpg", and "/Notes.list" and "Notes.list" name the
            // same entry.
            return UnixPath.ReplaceDirectorySeparatorChars(path).TrimStart('/');
        }

        /// <summary>The content stored under name; null when the archive or the entry is missing or unreadable.</summary>
        public T LoadPList<T>(string name) where T : class
        {
            T content;
            LoadPList(name, out content);
            return content;
        }

        public bool LoadPList<T>(string name, out T content) where T : class
        {
            // content stays null on every failure path, and a missing archive returns false
            // without logging.
            content = null;
            ArchiveInfo archive = Archive;
            if (archive == null || !archive.Exists)
                return false;
            try
            {
                lock (archive.SyncRoot)
                {
                    using (Stream stream = archive.OpenRead(EntryName(name)))
                        content = PListSerializer.Deserialize<T>(stream);
                }
                return true;
            }
            catch (MobileFileNotFoundException)
            {
                return false;
            }
            catch (Exception e)
            {
                Loger.WriteLine("Load " + name + " failed: ", e);
                return false;
            }
        }

        /// <summary>Stores content under name, replacing what was there.</summary>
        public bool SavePList(string name, object content)
        {
            try
            {
                // The list is serialized into memory and rewound so Create reads it from the
                // start; stream.Length then gives the size recorded in written.
                MemoryStream stream = new MemoryStream();
                PListSerializer.Serialize(content, stream);
                stream.Position = 0;
                // If Archive is null, reading SyncRoot throws, and the catch below turns that into
                // false.
                ArchiveInfo archive = Archive;
                lock (archive.SyncRoot)
                {
                    archive.Create(stream, EntryName(name));
                    written[EntryName(name)] = stream.Length;
                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("Save " + name + " failed: ", e);
                return false;
            }
        }

        /// <summary>Copies the file at path into storage.</summary>
        public IAsyncTask GetFile(string path, IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            // The copy runs inside an AsyncTask that is started before the method returns it;
            // completed and userState go to the task. The delegate catches nothing, so any failure
            // is left to AsyncTask.
            AsyncTask task = new AsyncTask(delegate (AsyncTask t, object state)
            {
                ArchiveInfo archive = Archive;
                lock (archive.SyncRoot)
                {
                    using (Stream source = archive.OpenRead(EntryName(path)))
                    using (Stream target = storage.OpenWrite())
                        source.CopyTo(target);
                }
                return true;
            }, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>Stores the provider's bytes as the file at path.</summary>
        public IAsyncTask PutFile(string path, IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(delegate (AsyncTask t, object state)
            {
                ArchiveInfo archive = Archive;
                lock (archive.SyncRoot)
                {
                    long length;
                    using (Stream source = provider.OpenRead())
                    using (Stream target = archive.Create(EntryName(path), DateTime.Now))
                    {
                        source.CopyTo(target);
                        // The length is read before target is disposed, and it is stored under the
                        // same lock so FileSize sees it as soon as the task is done.
                        length = target.Length;
                    }
                    written[EntryName(path)] = length;
                }
                return true;
            }, null, completed, userState);
            task.Start();
            return task;
        }

        public long FileSize(string path)
        {
            lock (Archive.SyncRoot)
            {
                long size;
                // A size recorded here wins over the archive. Otherwise the archive entry's Size
                // is used, and 0 when the archive does not exist or has no such entry.
                if (written.TryGetValue(EntryName(path), out size))
                    return size;
                WUL.Zip.ZipEntry entry = Archive.Exists ? Archive.GetEntry(EntryName(path)) : null;
                return entry == null ? 0 : entry.Size;
            }
        }

        public bool Exists(string path)
        {
            // True when the name was written through this instance or the archive has it. Archive
            // must be non-null, since its SyncRoot is locked first.
            lock (Archive.SyncRoot)
                return written.ContainsKey(EntryName(path)) || (Archive.Exists && Archive.GetEntry(EntryName(path)) != null);
        }

        /// <summary>Forgets the entries written through it.</summary>
        public void Dispose()
        {
            // Only the size map is cleared; the archive is not touched, so entries already created
            // stay in it.
            written.Clear();
        }
    }
}
