/*
 * Gives the program's base folder and a per-user data folder, named from the assembly's company
 * attribute or a fixed fallback when the attribute is absent.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZALRELIN.Configuration
{
    public static class BaseConfig
    {
        /// <summary>The program's folder.</summary>
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The product's folder under the user's application data (made when missing).</summary>
        public static string MyAppDataPath
        {
            get
            {
                AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(
                    typeof(BaseConfig).Assembly, typeof(AssemblyCompanyAttribute));
                string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    company != null ? company.Company : "ZALRELIN"), "Dr.Fone");
                // CreateDirectory does nothing when the folder exists, so every read of the
                // property returns a folder that is there.
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
