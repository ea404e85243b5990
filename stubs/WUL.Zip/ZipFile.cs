// Stand-in for WUL.Zip (the outside zip library the backup archive uses): ZipFile over SharpZipLib.
// Updates are written in place into the archive stream; content added (Add, AddStream) waits in
// temporary files until CommitUpdate. SharpZipLib fixes the deflate level of updates, so
// CompressLevel is kept but does not change the output. With a Password, added entries are encrypted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using SZip = ICSharpCode.SharpZipLib.Zip;

namespace WUL.Zip
{
    public class ZipFile : IEnumerable<ZipEntry>
    {
        private readonly SZip.ZipFile zip;
        private readonly List<string> tempFiles = new List<string>();

        /// <summary>Opens the archive in stream; an empty stream is a new archive.</summary>
        public ZipFile(Stream stream)
        {
            zip = new SZip.ZipFile(stream);
        }

        public string Password
        {
            set { zip.Password = value; }
        }

        public int CompressLevel { get; set; }

        public bool IsUpdating
        {
            get { return zip.IsUpdating; }
        }

        public void BeginUpdate()
        {
            zip.BeginUpdate(new DiskBackedStorage(), new DynamicDiskDataSource());
        }

        public void CommitUpdate()
        {
            try
            {
                zip.CommitUpdate();
            }
            finally
            {
                DeleteTempFiles();
            }
        }

        public void Close()
        {
            try
            {
                zip.Close();
            }
            finally
            {
                DeleteTempFiles();
            }
        }

        public ZipEntry GetEntry(string name)
        {
            SZip.ZipEntry entry = zip.GetEntry(name);
            return entry == null ? null : new ZipEntry(entry);
        }

        public int FindEntry(string name, bool ignoreCase)
        {
            return zip.FindEntry(name, ignoreCase);
        }

        public Stream GetInputStream(long entryIndex)
        {
            return zip.GetInputStream(entryIndex);
        }

        /// <summary>Removes the entry from the update; false when there is none of that name.</summary>
        public bool Delete(string name)
        {
            try
            {
                return zip.Delete(name);
            }
            catch (ZipException)
            {
                return false;
            }
        }

        public void AddDirectory(string name)
        {
            zip.AddDirectory(name);
        }

        /// <summary>Adds the content of stream (copied now, stored at CommitUpdate) as the entry name.</summary>
        public void Add(Stream stream, string name, CompressionMethod method)
        {
            Stream pending;
            AddStream(name, method, DateTime.Now, out pending);
            using (pending)
                stream.CopyTo(pending);
        }

        /// <summary>A stream to write the entry name into; the entry is added when the stream is closed.</summary>
        public Stream AddStream(string name, CompressionMethod method)
        {
            Stream stream;
            AddStream(name, method, DateTime.Now, out stream);
            return stream;
        }

        public void AddStream(string name, CompressionMethod method, DateTime dateTime, out Stream stream)
        {
            string temp = Path.GetTempFileName();
            lock (tempFiles)
                tempFiles.Add(temp);
            stream = new PendingEntryStream(temp, delegate
            {
                SZip.ZipEntry entry = zip.EntryFactory.MakeFileEntry(name, false);
                entry.DateTime = dateTime;
                entry.CompressionMethod = (SZip.CompressionMethod)method;
                entry.IsUnicodeText = true;
                zip.Add(new FileSource(temp), entry);
            });
        }

        private void DeleteTempFiles()
        {
            lock (tempFiles)
            {
                foreach (string temp in tempFiles)
                {
                    try
                    {
                        File.Delete(temp);
                    }
                    catch (IOException)
                    {
                    }
                }
                tempFiles.Clear();
            }
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            foreach (SZip.ZipEntry entry in zip)
                yield return new ZipEntry(entry);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class FileSource : IStaticDataSource
        {
            private readonly string path;

            public FileSource(string path)
            {
                this.path = path;
            }

            public Stream GetSource()
            {
                return File.OpenRead(path);
            }
        }

        /// <summary>Writes into a temporary file and adds it to the update when closed.</summary>
        private class PendingEntryStream : FileStream
        {
            private Action added;

            public PendingEntryStream(string path, Action added)
                : base(path, FileMode.Create, FileAccess.Write)
            {
                this.added = added;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                Action a = added;
                added = null;
                if (disposing && a != null)
                    a();
            }
        }

        /// <summary>Update storage on disk: the archive stream is rewritten in place; copies go to temporary files.</summary>
        private class DiskBackedStorage : BaseArchiveStorage
        {
            private Stream temporary;

            public DiskBackedStorage()
                : base(FileUpdateMode.Direct)
            {
            }

            private static Stream TempStream()
            {
                return new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
            }

            public override Stream GetTemporaryOutput()
            {
                temporary = TempStream();
                return temporary;
            }

            public override Stream ConvertTemporaryToFinal()
            {
                if (temporary == null)
                    throw new ZipException("No temporary stream has been created");
                temporary.Position = 0;
                return temporary;
            }

            public override Stream MakeTemporaryCopy(Stream stream)
            {
                temporary = TempStream();
                stream.Position = 0;
                stream.CopyTo(temporary);
                temporary.Position = 0;
                return temporary;
            }

            public override Stream OpenForDirectUpdate(Stream stream)
            {
                if (stream != null && stream.CanWrite)
                    return stream;
                Stream copy = TempStream();
                if (stream != null)
                {
                    stream.Position = 0;
                    stream.CopyTo(copy);
                    stream.Dispose();
                }
                return copy;
            }

            public override void Dispose()
            {
                if (temporary != null)
                    temporary.Dispose();
            }
        }
    }
}
