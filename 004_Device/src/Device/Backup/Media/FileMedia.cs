using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    /// <summary>An item of the backup that may carry a thumbnail (bytes in the record or an archive entry).</summary>
    internal abstract class ThumbnailMedia<T> : DeviceObject<T> where T : ThumbnailMediaRecord, new()
    {
        public ThumbnailMedia()
        {
        }

        public ThumbnailMedia(T record)
            : base(record)
        {
        }

        /// <summary>The file manager of the device the item belongs to.</summary>
        public abstract FileManager FileManager { get; }
    }

    /// <summary>An item whose content is a file kept in the archive at Path.</summary>
    internal abstract class FileMedia<T> : ThumbnailMedia<T>, IFileMedia where T : FileMediaRecord, new()
    {
        public FileMedia()
        {
        }

        public FileMedia(T record)
            : base(record)
        {
        }

        /// <summary>A new item for the file at fullName (a device path): names, kind and times come from it.</summary>
        public FileMedia(string fullName)
        {
            // Names come from the path: "/Card/Recordings/memo.m4a" gives FileName "memo.m4a",
            // Extension "m4a" and Title "memo.m4a". Size stays at its default until a Put.
            Record.Path = fullName;
            Record.FileName = UnixPath.GetFileName(fullName);
            Record.Extension = UnixPath.GetExtensionWithoutDot(fullName);
            Record.Title = Record.FileName;
            Record.MediaType = MediaTypeHelper.MediaTypeByFileName(fullName);
            // Added and modified times start out equal.
            Record.AddedTime = Record.ModifiedTime = DateTime.Now;
        }

        /// <summary>
        /// Takes title, kind and times from any IFileMedia. Path and Size are not taken from the
        /// source here, so the item keeps its own file.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IFileMedia media = source as IFileMedia;
            if (media != null)
            {
                Title = media.Title;
                MediaType = media.MediaType;
                AddedTime = media.AddedTime;
                ModifiedTime = media.ModifiedTime;
            }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        /// <summary>The entry name of the file in the archive.</summary>
        public string LocalPath
        {
            // Drops the leading '/' to match archive entry names: "/Card/a.mp3" becomes
            // "Card/a.mp3".
            get { return Record.Path == null ? null : Record.Path.TrimStart('/'); }
        }

        public long Size
        {
            get { return Record.Size; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public MediaType MediaType
        {
            get { return Record.MediaType; }
            set { Record.MediaType = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
            set { Record.StoreMedium = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        /// <summary>Copies the file into storage.</summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return FileManager.GetFile(Path, storage, completed, userState);
        }

        /// <summary>Stores the provider's bytes as the file; OnPut runs before the task ends.</summary>
        public IAsyncTask Put(IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
            // The inner PutFile task gets no callback. This task waits for it, so OnPut has
            // updated the record before completed is called.
            AsyncTask task = new AsyncTask(delegate (AsyncTask t, object state)
            {
                IAsyncTask put = FileManager.PutFile(Path, provider, null, state);
                bool ok = t.ExecuteTask(put);
                // The inner task's error code and text are passed to OnPut along with the outcome.
                OnPut(put, new SyncCompletedEventArgs(ok ? SyncResult.Success : SyncResult.Failed, put.ErrorCode, put.ErrorText, state));
                return ok;
            }, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// On success the size is read back from the file manager, which knows it at once for
        /// entries just written. The item is then marked modified so the new size is saved with the
        /// list. A failure changes nothing.
        /// </summary>
        protected virtual void OnPut(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                Record.Size = FileManager.FileSize(Path);
                SetModified();
            }
        }
    }

    /// <summary>A file of the media library, with its category.</summary>
    internal abstract class Media<T> : FileMedia<T> where T : MediaRecord, new()
    {
        public Media()
        {
        }

        public Media(T record)
            : base(record)
        {
        }

        public Media(string fullName)
            : base(fullName)
        {
        }

        public MediaCategoryType Category
        {
            get { return Record.Category; }
            set { Record.Category = value; }
        }
    }
}
