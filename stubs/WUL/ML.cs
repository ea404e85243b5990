// Stand-in for WUL.Localization.ML (the UI library's language resources): language files "<id>.dat" beside
// the program, UTF-8 lines "TextId=Text"; GetText gives the loaded language's text, else the default given.
using System;
using System.Collections.Generic;
using System.IO;

namespace WUL.Localization
{
    public static class ML
    {
        private static readonly Dictionary<string, string> languages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>Finds the language files matching the pattern in the program's folder.</summary>
        public static void LoadDefaultLanguages(string pattern)
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, pattern))
            {
                languages[Path.GetFileNameWithoutExtension(file)] = file;
            }
        }

        /// <summary>Loads the texts of a found language; an unknown or null id leaves only the defaults.</summary>
        public static void LoadLangResById(string id)
        {
            Dictionary<string, string> loaded = new Dictionary<string, string>();
            string file;
            if (id != null && languages.TryGetValue(id, out file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        loaded[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            texts = loaded;
        }

        public static string GetText(string id, string defaultText)
        {
            string text;
            return texts.TryGetValue(id, out text) ? text : defaultText;
        }
    }
}
