using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Log level of the device code: a level (Debug, Info, Detail) and where it goes (ToFile, Both).
    /// </summary>
    [Flags]
    internal enum LogLevel
    {
        Debug = 1,
        Info = 2,
        Detail = 4,
        ToFile = 8,
        Both = 0x10
    }

    internal enum WindowsProductType : byte
    {
        NTWorkStation = 1,
        NTDomainController = 2,
        NTServer = 3
    }
}
