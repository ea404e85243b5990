/*
 * Presents a file split into fixed-size segments as one seekable stream. The constructor opens the
 * first file, then either deletes the numbered segments after it (create or truncate modes) or
 * opens them in order until one is missing. Reads and writes map the logical position to a segment
 * index and an offset within it by division and remainder. Writes open new segments as needed, and
 * SetLength drops or adds trailing ones.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// One seekable stream over a file split in segments of segmentSize bytes: "name", "name.001", "name.002", ...
    /// A segment size of zero or less keeps everything in the one file.
    /// </summary>
    public class SegmentedFileStream : Stream
    {
        private readonly string path;
        private readonly FileAccess access;
        private readonly FileShare share;
        /// <summary>
        /// long.MaxValue when segmenting is off, so every position maps to segment 0.
        /// </summary>
        private readonly long segmentSize;
        private readonly List<FileStream> segments = new List<FileStream>();
        /// <summary>
        /// Logical position across all segments; each FileStream is repositioned from it before
        /// every read or write.
        /// </summary>
        private long position;

        public SegmentedFileStream(string path, FileMode mode, FileAccess access, FileShare share, long segmentSize)
        {
            this.path = path;
            this.access = access;
            this.share = share;
            this.segmentSize = segmentSize > 0 ? segmentSize : long.MaxValue;
            segments.Add(new FileStream(path, mode, access, share));
            bool truncate = mode == FileMode.Create || mode == FileMode.Truncate || mode == FileMode.CreateNew;
            try
            {
                // Tests the argument, not the field, so with segmenting off no numbered files are
                // looked for.
                for (int i = 1; segmentSize > 0 && File.Exists(SegmentName(path, i)); i++)
                {
                    if (truncate)
                        File.Delete(SegmentName(path, i));
                    else
                        segments.Add(new FileStream(SegmentName(path, i), FileMode.Open, access, share));
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private static string SegmentName(string path, int index)
        {
            // Example: index 2 of "data.bin" gives "data.bin.002"; index 0 is the path itself.
            return index == 0 ? path : path + "." + index.ToString("000");
        }

        /// <summary>The files that hold the segments of file, first one first.</summary>
        public static FileInfo[] GetSegmentFiles(FileInfo file)
        {
            List<FileInfo> files = new List<FileInfo>();
            if (file.Exists)
                files.Add(file);
            // Numbered segments are listed even when the first file is missing, and the search
            // stops at the first gap in the numbering.
            for (int i = 1; File.Exists(SegmentName(file.FullName, i)); i++)
                files.Add(new FileInfo(SegmentName(file.FullName, i)));
            return files.ToArray();
        }

        public override bool CanRead { get { return (access & FileAccess.Read) != 0; } }
        public override bool CanSeek { get { return true; } }
        public override bool CanWrite { get { return (access & FileAccess.Write) != 0; } }

        public override long Length
        {
            get
            {
                long length = 0;
                foreach (FileStream s in segments)
                    length += s.Length;
                return length;
            }
        }

        public override long Position
        {
            get { return position; }
            set { position = value; }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long start = origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? position : Length;
            // Seeking past the end is allowed; a later read there returns 0, and a write creates
            // the segments needed to reach it.
            if (start + offset < 0)
                throw new IOException("Seek before the beginning of the stream.");
            position = start + offset;
            return position;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (count > 0)
            {
                // Example with segmentSize 100: position 250 is segment 2, offset 50, and at most
                // 50 bytes are taken there before moving to the next segment.
                int index = (int)(position / segmentSize);
                if (index >= segments.Count)
                    break;
                FileStream s = segments[index];
                s.Position = position % segmentSize;
                int n = s.Read(buffer, offset, (int)Math.Min(count, segmentSize - s.Position));
                // A segment that yields no bytes ends the read, so fewer bytes than asked can be
                // returned.
                if (n <= 0)
                    break;
                position += n;
                offset += n;
                count -= n;
                total += n;
            }
            return total;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int index = (int)(position / segmentSize);
                // Writing past the last segment creates each missing segment up to the one holding
                // the position.
                while (index >= segments.Count)
                    segments.Add(new FileStream(SegmentName(path, segments.Count), FileMode.OpenOrCreate, access, share));
                FileStream s = segments[index];
                s.Position = position % segmentSize;
                int n = (int)Math.Min(count, segmentSize - s.Position);
                s.Write(buffer, offset, n);
                position += n;
                offset += n;
                count -= n;
            }
        }

        public override void SetLength(long value)
        {
            // Index of the segment holding the last byte: with segmentSize 100, length 250 gives
            // 249/100 = 2, and length 0 keeps only segment 0.
            int last = value == 0 ? 0 : (int)((value - 1) / segmentSize);
            while (segments.Count > last + 1)
            {
                FileStream s = segments[segments.Count - 1];
                segments.RemoveAt(segments.Count - 1);
                s.Dispose();
                // The stream is closed first so that its file can be deleted.
                File.Delete(s.Name);
            }
            while (segments.Count < last + 1)
                segments.Add(new FileStream(SegmentName(path, segments.Count), FileMode.OpenOrCreate, access, share));
            for (int i = 0; i < last; i++)
                segments[i].SetLength(segmentSize);
            // Earlier segments are filled to full size and the last one gets the remainder, here
            // 250 - 2*100 = 50.
            segments[last].SetLength(value - last * segmentSize);
        }

        public override void Flush()
        {
            foreach (FileStream s in segments)
                s.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (FileStream s in segments)
                    s.Dispose();
                segments.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
