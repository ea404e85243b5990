/*
 * Snapshot of a device's identity and state saved with a backup: names, maker and model, carrier
 * and phone number, hardware identifiers, OS platform and versions, screen size, language and
 * locale, root status, time zone, and creation and last-write times. Unlike the record classes
 * here, it is public and uses auto-properties, so code outside the assembly can read and set every
 * member. Most values, including BatteryLevel and OSVersionCode, are plain strings, and only
 * OSPlatform, ScreenSize, HasRoot and the two times are typed.
 */
using System;
using System.Reflection;
using System.Drawing;

namespace ZALRELIN.Device.Backup.Serialization
{
    public class DeviceInfoContent
    {
        [Obfuscation]
        public string Id { get; set; }
        [Obfuscation]
        public string DisplayName { get; set; }
        [Obfuscation]
        public string CustomName { get; set; }
        [Obfuscation]
        public string Manufacturer { get; set; }
        [Obfuscation]
        public string Brand { get; set; }
        [Obfuscation]
        public string Model { get; set; }
        [Obfuscation]
        public string Carrier { get; set; }
        [Obfuscation]
        public string PhoneNumber { get; set; }
        [Obfuscation]
        public string SerialNumber { get; set; }
        [Obfuscation]
        public string WiFiAddress { get; set; }
        [Obfuscation]
        public string IMEI { get; set; }
        [Obfuscation]
        public string MEID { get; set; }
        [Obfuscation]
        public string IMSI { get; set; }
        [Obfuscation]
        public MobilePlatformID OSPlatform { get; set; }
        [Obfuscation]
        public string OSVersion { get; set; }
        [Obfuscation]
        public string OSVersionCode { get; set; }
        [Obfuscation]
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// ScreenSize uses System.Drawing.Size, so the width and height are stored as two integers.
        /// </summary>
        [Obfuscation]
        public Size ScreenSize { get; set; }
        [Obfuscation]
        public string Language { get; set; }
        [Obfuscation]
        public string Locale { get; set; }
        [Obfuscation]
        public string Country { get; set; }
        [Obfuscation]
        public string Baseband { get; set; }
        [Obfuscation]
        public string Bootloader { get; set; }
        [Obfuscation]
        public string BatteryLevel { get; set; }
        [Obfuscation]
        public bool HasRoot { get; set; }
        [Obfuscation]
        public string TimeZone { get; set; }
        [Obfuscation]
        public DateTime CreationTime { get; set; }
        [Obfuscation]
        public DateTime LastWriteTime { get; set; }
    }
}
