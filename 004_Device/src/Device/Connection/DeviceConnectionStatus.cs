/*
 * Enumerations for the connection layer: the mode a connection is opened in, its state, the target
 * state and readiness to wait for, and the results of the prepare check.
 */
using System;

namespace ZALRELIN.Device.Connection
{
    public enum DeviceConnectionMode
    {
        Normal,
        Backup,
        Restore
    }

    public enum DeviceConnectionToStatus
    {
        Connected
    }

    public enum DeviceConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// The check results are bit flags, so 3 means both checks passed.
    /// </summary>
    [Flags]
    public enum DeviceConnectPrepareStatus
    {
        Invalid = 0,
        CheckedPcSync = 1,
        CheckedPhysical = 2
    }

    public enum ConnectionOptions
    {
        None
    }

    public enum WaitReadyState
    {
        Connected,
        Ready
    }
}
