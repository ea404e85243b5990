/*
 * Declares a sequential-layout struct that mirrors the native SYSTEM_INFO record, so
 * OSUtils.IsPlatformX64 can pass it by reference to GetNativeSystemInfo and then read
 * wProcessorArchitecture from it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
    #region Win APIs
    /// <summary>
    /// SYSTEM_INFO结构体定义，来自Windows SDK 7.0A 
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Obfuscation]
    public struct SYSTEM_INFO
    {
        #pragma warning disable 0649 
        /// <summary>
        /// Sequential layout marshals fields by position, so the order and widths of these fields
        /// must match the native record exactly.
        /// </summary>
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public IntPtr dwActiveProcessorMask;
        public uint dwNumberOrfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort dwProcessorLevel;
        public ushort dwProcessorRevision;
#pragma warning restore 0649
    }
    #endregion
}
