/*
 * Works on '/'-separated paths as plain strings and never touches a file system. It joins parts,
 * splits off the name, extension and parent, and replaces characters. PathUtils holds the two
 * character tables. Both classes do their replacing through the shared Replace helper, so a name
 * cleaned through either class comes out the same. InvalidFileNameChars is InvalidPathChars plus
 * both separators, and that is the only difference between cleaning a name and cleaning a path.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ZALRELIN.Device.Backup
{
    /// <summary>Paths inside a device or archive: '/' separated, whatever the host.</summary>
    public static class UnixPath
    {
        public const char DirectorySeparatorChar = '/';

        /// <summary>Joins the parts with one '/' between them; empty parts are skipped.</summary>
        public static string Combine(params string[] paths)
        {
            // Example: Combine("/a/", "b/", "/c") gives "/a/b/c". The first part keeps its leading
            // '/' and loses only trailing ones, and later parts are trimmed on both sides.
            StringBuilder sb = new StringBuilder();
            foreach (string part in paths)
            {
                // Null or empty parts add nothing, not even a separator, so Combine("a", "", "b")
                // is "a/b".
                if (string.IsNullOrEmpty(part))
                    continue;
                if (sb.Length == 0)
                {
                    // A first part of length 1 is kept untrimmed, so a lone "/" survives as the
                    // root. Combine("/", "x") then gives "/x" and not "x".
                    sb.Append(part.Length > 1 ? part.TrimEnd(DirectorySeparatorChar) : part);
                    continue;
                }
                // No separator is added when the text already ends in '/'. With Combine("a", "/",
                // "b"), the "/" part adds a '/' and then trims to "", and "b" follows with no
                // second slash, giving "a/b".
                if (sb[sb.Length - 1] != DirectorySeparatorChar)
                    sb.Append(DirectorySeparatorChar);
                sb.Append(part.Trim(DirectorySeparatorChar));
            }
            return sb.ToString();
        }

        public static string GetFileName(string path)
        {
            if (path == null)
                return null;
            // LastIndexOf gives -1 when there is no '/', so +1 takes the whole string. A path
            // ending in '/' such as "a/b/" gives "".
            return path.Substring(path.LastIndexOf(DirectorySeparatorChar) + 1);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            string name = GetFileName(path);
            if (name == null)
                return null;
            int dot = name.LastIndexOf('.');
            // The test is dot > 0, so a name whose only dot is its first character, such as
            // ".profile", is returned whole.
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>The extension with its dot ("" when none).</summary>
        public static string GetExtension(string path)
        {
            string name = GetFileName(path);
            if (name == null)
                return null;
            int dot = name.LastIndexOf('.');
            // "a." gives "" because the dot is last. ".profile" gives ".profile" because a dot at
            // position 0 counts here, unlike in GetFileNameWithoutExtension.
            return dot >= 0 && dot < name.Length - 1 ? name.Substring(dot) : string.Empty;
        }

        public static string GetExtensionWithoutDot(string path)
        {
            string ext = GetExtension(path);
            // GetExtension already returns "" when there is none, so the result is "" and not null
            // for a path with a name. TrimStart removes every leading dot.
            return ext == null ? null : ext.TrimStart('.');
        }

        /// <summary>The parent path; "" for a name at the root, null for null.</summary>
        public static string GetDirectoryName(string path)
        {
            if (path == null)
                return null;
            // Trailing '/' are stripped first. "/a/b/" becomes "/a/b", the last slash is at 2, and
            // the result is "/a". "/a" has its slash at 0 and gives "/". "a" gives "". "/" trims
            // to "" and also gives "".
            path = path.TrimEnd(DirectorySeparatorChar);
            int slash = path.LastIndexOf(DirectorySeparatorChar);
            if (slash < 0)
                return string.Empty;
            return slash == 0 ? DirectorySeparatorChar.ToString() : path.Substring(0, slash);
        }

        public static string CombineExtension(string fileName, string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return fileName;
            // A leading dot on extension is dropped so it is not doubled: ("photo", ".jpg") and
            // ("photo", "jpg") both give "photo.jpg". An empty extension returns fileName
            // unchanged.
            return fileName + "." + extension.TrimStart('.');
        }

        /// <summary>Turns host separators ('\') into '/'.</summary>
        public static string ReplaceDirectorySeparatorChars(string path)
        {
            // Only backslashes are rewritten; every other character is left as is.
            return path == null ? null : path.Replace('\\', DirectorySeparatorChar);
        }

        public static string ReplaceFileNameInvalidChars(string fileName)
        {
            return ReplaceFileNameInvalidChars(fileName, '_');
        }

        /// <summary>Replaces what a file name on any host cannot hold, separators included.</summary>
        public static string ReplaceFileNameInvalidChars(string fileName, char replacement)
        {
            return Replace(fileName, PathUtils.InvalidFileNameChars, replacement);
        }

        /// <summary>Replaces what a path cannot hold; separators are kept.</summary>
        public static string ReplacePathInvalidChars(string path, char replacement)
        {
            return Replace(path, PathUtils.InvalidPathChars, replacement);
        }

        internal static string Replace(string s, char[] invalid, char replacement)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            // Works on a copy of the characters and looks each one up in invalid by linear search.
            // Null and empty input are returned as given.
            char[] chars = s.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = replacement;
            return new string(chars);
        }
    }

    /// <summary>File name cleaning with the Windows rules, which are the strictest hosts.</summary>
    public static class PathUtils
    {
        /// <summary>
        /// The listed punctuation plus every character code from 0 to 31.
        /// </summary>
        internal static readonly char[] InvalidPathChars =
            "\"<>|:*?".ToCharArray().Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        /// <summary>
        /// The path table with both '/' and '\\' added, so a file name cannot carry a directory
        /// part.
        /// </summary>
        internal static readonly char[] InvalidFileNameChars =
            InvalidPathChars.Concat(new[] { '/', '\\' }).ToArray();

        public static string ReplaceFileNameInvalidChars(string fileName)
        {
            return UnixPath.Replace(fileName, InvalidFileNameChars, '_');
        }

        public static string ReplacePathInvalidChars(string path, char replacement)
        {
            return UnixPath.Replace(path, InvalidPathChars, replacement);
        }
    }
}
