/*
 * Gathers small helpers used around media transfer: classifying a file by MIME type or extension,
 * scaling a local picture into a thumbnail, keeping the dialable characters of a phone number,
 * buffering a transfer in memory, hashing text with MD5 and packaging encode parameters.
 * MemoryStreamConsumer is the one stateful piece. It acts as a consumer while a transfer writes
 * into it and as a provider afterwards, and the written bytes become its content only when the
 * write stream is disposed. Both classifiers return Unknown for input they do not recognise.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Device
{
    /// <summary>The kind of media a file holds, by MIME type or by extension.</summary>
    public static class MediaTypeHelper
    {
        /// <summary>
        /// Entries are lowercase with no leading dot, because MediaTypeByFileName lowercases its
        /// input and trims the dot before the lookup.
        /// </summary>
        private static readonly string[] images = { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "heic", "webp" };
        private static readonly string[] audios = { "mp3", "m4a", "m4r", "aac", "wav", "amr", "ogg", "flac", "caf", "wma" };
        private static readonly string[] videos = { "mp4", "m4v", "mov", "3gp", "avi", "mkv", "wmv", "mpg", "mpeg" };
        private static readonly string[] applications = { "apk", "ipa" };

        public static MediaType MediaTypeByMimeType(string mimeType)
        {
            // Null and empty both give Unknown, which is the value 0.
            if (string.IsNullOrEmpty(mimeType))
                return MediaType.Unknown;
            // Lowercased with the invariant culture so that, for example, "Image/JPEG" still
            // starts with "image/".
            string m = mimeType.ToLowerInvariant();
            if (m.StartsWith("image/"))
                return MediaType.Image;
            if (m.StartsWith("audio/"))
                return MediaType.Audio;
            if (m.StartsWith("video/"))
                return MediaType.Video;
            if (m == "application/vnd.android.package-archive" || m == "application/x-itunes-ipa")
                return MediaType.Application;
            return MediaType.Unknown;
        }

        public static MediaType MediaTypeByFileName(string fileName)
        {
            // Null becomes "" because GetExtension would otherwise return null. "dir/a.JPG" gives
            // ".JPG" and then "jpg". A name with no extension gives "", which is in no array and
            // so yields Unknown.
            string ext = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
            // The arrays are checked in the order image, audio, video, application. Array.IndexOf
            // is an exact, case-sensitive match, which is why ext was lowercased.
            if (Array.IndexOf(images, ext) >= 0)
                return MediaType.Image;
            if (Array.IndexOf(audios, ext) >= 0)
                return MediaType.Audio;
            if (Array.IndexOf(videos, ext) >= 0)
                return MediaType.Video;
            if (Array.IndexOf(applications, ext) >= 0)
                return MediaType.Application;
            return MediaType.Unknown;
        }
    }

    /// <summary>A media file on the local disk.</summary>
    public class FileMediaHelper
    {
        private readonly string path;

        public FileMediaHelper(string path)
        {
            this.path = path;
        }

        /// <summary>The picture scaled to fit resolution (ratio kept); null when the file is no picture.</summary>
        public Image GetThumbnailImage(Size resolution)
        {
            // The picture test goes by extension only, so a file renamed to ".jpg" still reaches
            // Image.FromFile.
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || MediaTypeHelper.MediaTypeByFileName(path) != MediaType.Image)
                return null;
            Image image;
            try
            {
                image = Image.FromFile(path);
            }
            catch (OutOfMemoryException)
            {
                // GDI+ reports a format it cannot decode (e.g. HEIC, WebP) this way.
                return null;
            }
            // Disposing the source image releases the file handle Image.FromFile holds. The
            // returned Bitmap is a separate image that the caller has to dispose.
            using (image)
            {
                // Capping scale at 1 keeps small pictures from being enlarged. Example: a
                // 4000x3000 picture for a 200x200 box gives min(0.05, 0.0667) = 0.05, which yields
                // 200x150.
                double scale = Math.Min(1.0, Math.Min((double)resolution.Width / image.Width, (double)resolution.Height / image.Height));
                // Truncation can reach 0 for a very thin picture or a zero-sized box, so each side
                // is clamped to at least 1 pixel, which Bitmap requires.
                int w = Math.Max(1, (int)(image.Width * scale)), h = Math.Max(1, (int)(image.Height * scale));
                return new Bitmap(image, w, h);
            }
        }
    }

    public static class PhoneNumberUtils
    {
        /// <summary>Keeps only what can be dialled: digits, '+', '*', '#', ',', ';', 'N', 'P', 'W'.</summary>
        public static string stripSeparators(string phoneNumber)
        {
            // An empty string gives an empty string.
            if (phoneNumber == null)
                return null;
            StringBuilder sb = new StringBuilder(phoneNumber.Length);
            foreach (char c in phoneNumber)
                if (char.IsDigit(c) || "+*#,;NPWnpw".IndexOf(c) >= 0)
                    sb.Append(c);
            return sb.ToString();
        }
    }

    public class MobileFileNotFoundException : FileNotFoundException
    {
        /// <summary>
        /// FileName is set to the given name, and the message is that name after a fixed prefix.
        /// </summary>
        public MobileFileNotFoundException(string fileName)
            : base("File not found: " + fileName, fileName)
        {
        }
    }

    /// <summary>Receives a file into memory; then it can be read back as a provider.</summary>
    public class MemoryStreamConsumer : IFileConsumer, IFileProvider, IDisposable
    {
        /// <summary>
        /// Starts as an empty array rather than null, so Length and OpenRead work before anything
        /// is written.
        /// </summary>
        private byte[] data = new byte[0];

        public long Length
        {
            get { return data.Length; }
        }

        /// <summary>A stream whose bytes become the content when it is closed.</summary>
        public Stream OpenWrite()
        {
            // Each call creates a new buffer. The content is replaced by whichever buffer is
            // disposed last, and bytes in a buffer that is never closed or disposed never reach
            // the content.
            return new Buffer(this);
        }

        public Stream OpenRead()
        {
            // The current array is wrapped read-only. A later write swaps in a new array, so a
            // reader already open keeps seeing the old bytes.
            return new MemoryStream(data, false);
        }

        public void Dispose()
        {
            // Dispose only drops the content; the object can still be written to and read
            // afterwards.
            data = new byte[0];
        }

        private class Buffer : MemoryStream
        {
            private readonly MemoryStreamConsumer owner;

            public Buffer(MemoryStreamConsumer owner)
            {
                this.owner = owner;
            }

            protected override void Dispose(bool disposing)
            {
                // The copy runs before base.Dispose while the buffer is still open. Close also
                // ends up here with disposing true, so closing the stream publishes its bytes as
                // well.
                if (disposing)
                    owner.data = ToArray();
                base.Dispose(disposing);
            }
        }
    }

    public static class IFileProviderHelper
    {
        /// <summary>
        /// Just forwards to the provider; the caller owns the returned stream and has to dispose
        /// it.
        /// </summary>
        public static Stream OpenRead(IFileProvider provider)
        {
            return provider.OpenRead();
        }
    }
}

namespace ZALRELIN.Common
{
    public static class HashHelper
    {
        /// <summary>The MD5 of the text's bytes in encoding, as hex.</summary>
        public static string ComputeMD5(string text, Encoding encoding, bool upperCase)
        {
            // A fresh MD5 instance per call, disposed at the end, so separate calls share no
            // hasher state.
            using (MD5 md5 = MD5.Create())
            {
                // Null text is hashed as the empty string. The same text gives different hashes
                // under UTF-8 and UTF-16 because the bytes differ.
                byte[] hash = md5.ComputeHash(encoding.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                // Each of MD5's 16 bytes becomes two hex digits, so the result is always 32
                // characters, in the case chosen by upperCase.
                foreach (byte b in hash)
                    sb.Append(b.ToString(upperCase ? "X2" : "x2"));
                return sb.ToString();
            }
        }
    }
}

namespace ZALRELIN.Conversion
{
    using ZALRELIN.Device;

    /// <summary>How media sent to a device is encoded: for its screen, kind and platform.</summary>
    public class EPEncodeParams : IEncodeParams
    {
        /// <summary>
        /// The constructor is private, so Build is the only way to create an instance. Because the
        /// setters are private, the values cannot change afterwards.
        /// </summary>
        private EPEncodeParams(Size resolution, MediaType mediaType, MobilePlatformID platform)
        {
            Resolution = resolution;
            MediaType = mediaType;
            Platform = platform;
        }

        public static IEncodeParams Build(Size resolution, MediaType mediaType, MobilePlatformID platform)
        {
            return new EPEncodeParams(resolution, mediaType, platform);
        }

        public Size Resolution { get; private set; }
        public MediaType MediaType { get; private set; }
        public MobilePlatformID Platform { get; private set; }
    }
}
