// Stand-in for the Windows host's USB device list (SetupAPI / cfgmgr32).
// The device nodes are read from the file named by $USB_DEVNODES, one node a line:
// its instance id, then the name of its DevNodeStatus problem if it has one
// ("USB\VID_05AC&PID_12A8\0123456789 Disabled"). No variable or no file: no devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZALRELIN.Device.Interop
{
    /// <summary>Problem state of a device node (CM_PROB_* of cfg.h); the short names are aliases.</summary>
    public enum DevNodeStatus
    {
        Working = 0,
        CM_PROB_WILL_BE_REMOVED = 0x15,
        CM_PROB_DISABLED = 0x16,
        CM_PROB_DEVICE_NOT_THERE = 0x18,
        CM_PROB_FAILED_INSTALL = 0x1C,
        CM_PROB_HELD_FOR_EJECT = 0x2F,
        WillBeRemoved = CM_PROB_WILL_BE_REMOVED,
        Disabled = CM_PROB_DISABLED,
        DeviceNotThere = CM_PROB_DEVICE_NOT_THERE,
        FailedInstall = CM_PROB_FAILED_INSTALL,
        HeldForEject = CM_PROB_HELD_FOR_EJECT
    }

    public interface IEnumDevNodeInfo
    {
        string InstanceId { get; }
        DevNodeStatus Status { get; }
    }

    public static class DeviceHelper
    {
        private static readonly Regex VidPattern = new Regex(@"VID_([0-9A-Fa-f]{4})", RegexOptions.Compiled);
        private static readonly object sync = new object();

        private class DevNodeInfo : IEnumDevNodeInfo
        {
            public string InstanceId { get; set; }
            public DevNodeStatus Status { get; set; }
        }

        private static string NodesFile
        {
            get { return Environment.GetEnvironmentVariable("USB_DEVNODES"); }
        }

        private static List<DevNodeInfo> ReadNodes()
        {
            List<DevNodeInfo> nodes = new List<DevNodeInfo>();
            string file = NodesFile;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return nodes;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                DevNodeStatus status = DevNodeStatus.Working;
                if (parts.Length > 1)
                    status = (DevNodeStatus)Enum.Parse(typeof(DevNodeStatus), parts[1], true);
                nodes.Add(new DevNodeInfo { InstanceId = parts[0], Status = status });
            }
            return nodes;
        }

        /// <summary>Lists the present device nodes of the enumerator ("USB").</summary>
        public static IEnumerable<IEnumDevNodeInfo> SetupEnumClassDevs(Guid classGuid, string enumerator, bool present)
        {
            lock (sync)
            {
                return ReadNodes().FindAll(n => string.IsNullOrEmpty(enumerator)
                    || n.InstanceId.StartsWith(enumerator + "\\", StringComparison.OrdinalIgnoreCase)).ToArray();
            }
        }

        /// <summary>Enables (clears the problem of) or disables a node; false when the node is not there.</summary>
        public static bool SetDevNodeEnabled(string instanceId, bool enable)
        {
            lock (sync)
            {
                List<DevNodeInfo> nodes = ReadNodes();
                DevNodeInfo node = nodes.Find(n => string.Equals(n.InstanceId, instanceId, StringComparison.OrdinalIgnoreCase));
                if (node == null)
                    return false;
                node.Status = enable ? DevNodeStatus.Working : DevNodeStatus.Disabled;
                List<string> lines = nodes.ConvertAll(n => n.Status == DevNodeStatus.Working ? n.InstanceId : n.InstanceId + " " + n.Status);
                File.WriteAllLines(NodesFile, lines.ToArray());
                return true;
            }
        }

        /// <summary>An instance id is "ENUMERATOR\DEVICE-ID\INSTANCE".</summary>
        public static bool IsDeviceIDValid(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return false;
            string[] parts = deviceId.Split('\\');
            return parts.Length == 3 && Array.TrueForAll(parts, p => p.Length > 0);
        }

        /// <summary>The vendor id of an instance id, as hex ("05AC"), or "" when it has none.</summary>
        public static string GetVid(string deviceId)
        {
            Match m = VidPattern.Match(deviceId ?? string.Empty);
            return m.Success ? m.Groups[1].Value.ToUpperInvariant() : string.Empty;
        }
    }
}
