using Microsoft.Win32;

namespace ZALRELIN.Device.Interop
{
    public static class RegistryHelper
    {
        /// <summary>Opens path under root in the given registry view; null when it is missing.</summary>
        public static RegistryKey OpenSubKey(RegistryKey root, string path, bool writable, RegistryView view)
        {
            RegistryHive hive = root == Registry.CurrentUser ? RegistryHive.CurrentUser
                : root == Registry.ClassesRoot ? RegistryHive.ClassesRoot
                : root == Registry.Users ? RegistryHive.Users : RegistryHive.LocalMachine;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                return baseKey.OpenSubKey(path, writable);
            }
        }
    }
}
