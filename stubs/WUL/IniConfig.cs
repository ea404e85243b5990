// Stand-in for WUL.Configuration.IniConfig (the UI library's INI file access, over the Windows profile API):
// reads and writes sections and keys of one INI file, from disk on every call; the file is made on the first write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WUL.Configuration
{
    public class IniConfig
    {
        private readonly string path;

        public IniConfig(string path)
        {
            this.path = path;
        }

        public string ReadValue(string section, string key, string defaultValue)
        {
            Encoding encoding;
            List<string> lines = Load(out encoding);
            int start = FindSection(lines, section);
            for (int i = start; start >= 0 && i < lines.Count && !IsSection(lines[i]); i++)
            {
                string name;
                string value;
                if (Split(lines[i], out name, out value) && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            return defaultValue;
        }

        public void WriteValue(string section, string key, string value)
        {
            Encoding encoding;
            List<string> lines = Load(out encoding);
            string entry = key + "=" + value;
            int start = FindSection(lines, section);
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                int i = start;
                for (; i < lines.Count && !IsSection(lines[i]); i++)
                {
                    string name;
                    string old;
                    if (Split(lines[i], out name, out old) && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = entry;
                        break;
                    }
                }
                if (i == lines.Count || IsSection(lines[i]))
                {
                    while (i > start && lines[i - 1].Trim().Length == 0)
                    {
                        i--;
                    }
                    lines.Insert(i, entry);
                }
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(path, lines, encoding);
        }

        public bool ReadBool(string section, string key, bool defaultValue)
        {
            string value = ReadValue(section, key, null);
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            int number;
            return int.TryParse(value, out number) ? number != 0 : defaultValue;
        }

        public void WriteBool(string section, string key, bool value)
        {
            WriteValue(section, key, value.ToString());
        }

        /// <summary>Re-encodes the file as UTF-16 (the Unicode form the Windows profile API keeps).</summary>
        public static void ConvertToUnicode(string path)
        {
            string text = File.ReadAllText(path);
            File.WriteAllText(path, text, Encoding.Unicode);
        }

        private List<string> Load(out Encoding encoding)
        {
            encoding = new UTF8Encoding(false);
            List<string> lines = new List<string>();
            if (!File.Exists(path))
            {
                return lines;
            }
            using (StreamReader reader = new StreamReader(path, encoding, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                encoding = reader.CurrentEncoding;
            }
            return lines;
        }

        /// <summary>The index of the first line after the section's header, or -1.</summary>
        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (IsSection(line) && string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i + 1;
                }
            }
            return -1;
        }

        private static bool IsSection(string line)
        {
            line = line.Trim();
            return line.StartsWith("[") && line.EndsWith("]");
        }

        private static bool Split(string line, out string name, out string value)
        {
            int eq = line.IndexOf('=');
            name = eq > 0 ? line.Substring(0, eq).Trim() : null;
            value = eq > 0 ? line.Substring(eq + 1).Trim() : null;
            return eq > 0 && !line.TrimStart().StartsWith(";");
        }
    }
}
