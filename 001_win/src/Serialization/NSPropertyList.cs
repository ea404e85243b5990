using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace ZALRELIN.Serialization
{
    /// <summary>A property list (XML, binary or ASCII) read with plist-cil.</summary>
    public class NSPropertyList
    {
        private readonly NSObject root;

        private NSPropertyList(NSObject root)
        {
            this.root = root;
        }

        /// <summary>
        /// PropertyListParser detects the format from the content. Parse errors propagate to the
        /// caller.
        /// </summary>
        public static NSPropertyList FromStream(Stream stream)
        {
            return new NSPropertyList(PropertyListParser.Parse(stream));
        }

        /// <summary>The root object, for readers that map it to their own types.</summary>
        internal NSObject Root
        {
            get { return root; }
        }

        /// <summary>The root dictionary; empty when the root is not a dictionary.</summary>
        public NSDictionary ContentDict
        {
            get
            {
                // Each call wraps the same parsed dictionary in a new NSDictionary. The wrapper
                // keeps the reference and does not copy it.
                Claunia.PropertyList.NSDictionary dict = root as Claunia.PropertyList.NSDictionary;
                return dict != null ? new NSDictionary(dict) : new NSDictionary();
            }
        }
    }

    /// <summary>
    /// Read-only view over a plist-cil dictionary; the parameterless constructor gives an empty
    /// one.
    /// </summary>
    public class NSDictionary
    {
        private readonly Claunia.PropertyList.NSDictionary dict;

        public NSDictionary()
            : this(new Claunia.PropertyList.NSDictionary())
        {
        }

        internal NSDictionary(Claunia.PropertyList.NSDictionary dict)
        {
            this.dict = dict;
        }

        public IEnumerable<string> Keys
        {
            get { return dict.Keys; }
        }

        public NSDictionary TryGetDict(string key, NSDictionary defaultValue)
        {
            NSObject value;
            // defaultValue is returned both when the key is missing and when its value is not a
            // dictionary.
            Claunia.PropertyList.NSDictionary child = dict.TryGetValue(key, out value) ? value as Claunia.PropertyList.NSDictionary : null;
            return child != null ? new NSDictionary(child) : defaultValue;
        }

        /// <summary>The string (or other scalar, as text) under key; null when missing.</summary>
        public string TryGetString(string key)
        {
            NSObject value;
            if (!dict.TryGetValue(key, out value) || value == null)
                return null;
            NSString s = value as NSString;
            // Non-string values such as numbers or booleans come back as their ToString() text.
            return s != null ? s.Content : value.ToString();
        }
    }
}
