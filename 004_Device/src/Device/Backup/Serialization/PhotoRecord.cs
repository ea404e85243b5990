/*
 * A photo in a backup, with MediaRecord fields plus an id, an orientation, a longitude and
 * latitude, and a resolution.
 */
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using System.Drawing;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class PhotoRecord : MediaRecord
    {
        [Obfuscation]
        public long Id;
        /// <summary>
        /// These DefaultValue attributes let XmlSerializer skip a field equal to its declared
        /// default, such as a Normal orientation or a 0.0 coordinate.
        /// </summary>
        [Obfuscation, DefaultValue(PhotoOrientation.Normal)]
        public PhotoOrientation Orientation;
        [Obfuscation, DefaultValue(0.0)]
        public double Longitude;
        [Obfuscation, DefaultValue(0.0)]
        public double Latitude;
        [Obfuscation, DefaultValue(typeof(Size), "")]
        public Size Resolution;
    }
}
