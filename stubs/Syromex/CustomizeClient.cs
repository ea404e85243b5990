// Stand-in for Syromex.CBS.CustomizeClient (the product's customization client): reads Customization.xml,
// <Customization><PID/><SupportPage/><StringInfos><StringInfo Name="..." [Lang="..."]>text</StringInfo></StringInfos></Customization>.
// Before Init every value is null.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Syromex.CBS
{
    public static class CustomizeClient
    {
        private static XElement root;
        private static string language;

        public static void Init(string xmlPath, string lang)
        {
            root = null;
            language = lang;
            root = XDocument.Load(xmlPath).Root;
        }

        public static string PID
        {
            get { return root == null ? null : (string)root.Element("PID"); }
        }

        public static string SupportPage
        {
            get { return root == null ? null : (string)root.Element("SupportPage"); }
        }

        /// <summary>The named string, in the language given to Init where the file has it.</summary>
        public static string StringInfo(string name)
        {
            if (root == null || root.Element("StringInfos") == null)
            {
                return null;
            }
            var infos = root.Element("StringInfos").Elements("StringInfo").Where(e => (string)e.Attribute("Name") == name).ToList();
            XElement info = infos.FirstOrDefault(e => language != null && string.Equals((string)e.Attribute("Lang"), language, StringComparison.OrdinalIgnoreCase))
                ?? infos.FirstOrDefault(e => e.Attribute("Lang") == null);
            return info == null ? null : info.Value;
        }
    }
}
