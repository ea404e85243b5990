using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Common
{
    /// <summary>
    /// One running instance per name, across processes: a byte lock on a file in the temp folder.
    /// (A named Mutex is not shared between processes under Mono.) The system frees the lock when the process ends.
    /// </summary>
    internal static class AppMutex
    {
        private static readonly Dictionary<string, FileStream> locks = new Dictionary<string, FileStream>();

        /// <summary>
        /// Takes the name for this process.
        /// </summary>
        /// <returns>true when another instance holds the name; false when this process holds it.</returns>
        public static bool Enter(string name)
        {
            lock (locks)
            {
                if (locks.ContainsKey(name))
                {
                    return false;
                }
                string fileName = name;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(c, '_');
                }
                FileStream stream = new FileStream(Path.Combine(Path.GetTempPath(), fileName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    stream.Lock(0, 1);
                }
                catch (IOException)
                {
                    stream.Dispose();
                    return true;
                }
                locks.Add(name, stream);
                return false;
            }
        }

        /// <summary>
        /// Releases every name this process holds.
        /// </summary>
        public static void Exit()
        {
            lock (locks)
            {
                foreach (FileStream stream in locks.Values)
                {
                    stream.Unlock(0, 1);
                    stream.Dispose();
                }
                locks.Clear();
            }
        }
    }
}
