/*
 * Detects the running OS once, in a static constructor, and exposes the results as static fields:
 * version, product type, pointer width and Unicode support. The constructor first fills
 * WindowsProductType from GetVersionEx and sets IsWindows, then calls InitOSVersion, which prefers
 * ntdll's RtlGetVersion over Environment.OSVersion and maps the major and minor numbers onto
 * FriendlyOSVersion. The XP and Vista flags and OSBits are derived from that result. InitOSVersion
 * reads both IsWindows and WindowsProductType, so those two must be set before it runs.
 * IsPlatformX64 and IsAdminUser query the system again on every call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ZALRELIN.Common
{
    ///<summary>
    /// 用户操作系统信息封装类： 获取操作系统相关信息【系统、位数、平台】
    /// 说明：
    /// 系统：window xp及之前，server2003及之前，无需考虑【原因：prism不支持】
    /// wp系统：不考虑 【原因：1.prism不支持 2.本项目中wp操作无法实现】
    /// 因此，系统类型：windows xp、avista、Win7、win8、win81【后续有新的在更新】
    /// 位数：32位、64位
    /// 平台：x86、amd64
    /// </summary>
    /// 
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct OSVERSIONINFOEX
    {
        /// <summary>
        /// Callers set dwOSVersionInfoSize to Marshal.SizeOf before each native call, so the API
        /// can tell which variant of the structure it was given.
        /// </summary>
        public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
        /// <summary>
        /// ByValTStr with SizeConst 128 marshals an inline buffer of 128 characters, which are
        /// Unicode because of the struct's CharSet.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;
        /// <summary>
        /// The static constructor casts this byte to WindowsProductType, and InitOSVersion compares
        /// it with NTWorkStation to tell desktop releases from server releases.
        /// </summary>
        public byte wProductType;
        public byte wReserved;

    }
    internal static class OSUtils
    {
        /// <summary>
        /// IsPlatformX64 compares these values with SYSTEM_INFO.wProcessorArchitecture; only AMD64
        /// and IA64 count as 64-bit.
        /// </summary>
        private const short PROCESSOR_ARCHITECTURE_INTEL = 0;
        private const short PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const short PROCESSOR_ARCHITECTURE_AMD64 = 9;
        private const int PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;
        public static readonly FriendlyOSVersion OSVersion;
        public static readonly bool IsWindowsXPOrUp;
        public static readonly bool IsVistaOrUp;
        public static readonly OSBits OSBits;
        public static readonly bool PlatformIsUnicode;
        public static readonly WindowsProductType WindowsProductType;
        /// <summary>
        /// Windows平台
        /// </summary>
        internal static bool IsWindows;

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

        static OSUtils()
        {

            // The return value of GetVersionEx is not checked; if the call fails, the struct stays
            // zeroed and WindowsProductType becomes 0 cast to the enum.
            OSVERSIONINFOEX osversionInfo = new OSVERSIONINFOEX(); ;
            osversionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osversionInfo);
            GetVersionEx(ref osversionInfo);
            OSUtils.WindowsProductType = (WindowsProductType)osversionInfo.wProductType;

            // The PlatformID values Win32S, Win32Windows, Win32NT and WinCE come before Unix in
            // the enum, so all four count as Windows.
            OSUtils.IsWindows = Environment.OSVersion.Platform < PlatformID.Unix;
            // This call must come after IsWindows and WindowsProductType are assigned, because
            // InitOSVersion reads both of them.
            InitOSVersion(out OSVersion);
            // These flags depend on the numeric order of FriendlyOSVersion: XP is 11 and Vista is
            // 13, so Win7 (15) sets both flags, while Unknown (0) and the non-Windows values 1 to
            // 4 set neither.
            IsWindowsXPOrUp = OSVersion >= FriendlyOSVersion.XP;
            IsVistaOrUp = OSVersion >= FriendlyOSVersion.Vista;
            // SystemDefaultCharSize is 2 on Unicode platforms and 1 on ANSI ones.
            PlatformIsUnicode = (Marshal.SystemDefaultCharSize > 1);//windows字符串编码类型相关

            // Below XP, which includes Unknown and every non-Windows value, no native query is
            // made and 32-bit is assumed.
            if (IsWindowsXPOrUp)
            {
                if (IsPlatformX64())//X64架构
                {
                    OSBits = OSBits.OS64Bits;
                }
                else//X86架构
                {
                    OSBits = OSBits.OS32Bits;
                }
            }
            else //Win2000如果有的话
            {
                OSBits = OSBits.OS32Bits;
            }
        }

        //判断是64位还是32位系统，保证只有.net 3.5sp1以上版本
        [DllImport("kernel32.dll")]
        static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);
        /// <summary>
        /// GetNativeSystemInfo reports the machine's own architecture even to a 32-bit process
        /// running under WOW64, so a 32-bit build on 64-bit Windows still gets true here.
        /// </summary>
        public static bool IsPlatformX64()
        {
            SYSTEM_INFO sysInfo = new SYSTEM_INFO();

            bool isX64 = false; // 1 = 64-bit,  0 = 32-bit
            // WinXP X64 Edition
            GetNativeSystemInfo(ref sysInfo);

            // AMD64 (9) and IA64 (6) give true; Intel (0), unknown (0xFFFF) and any other value
            // give false.
            switch (sysInfo.wProcessorArchitecture)
            {
                case (int)PROCESSOR_ARCHITECTURE_AMD64:
                    isX64 = true;
                    break;
                case (int)PROCESSOR_ARCHITECTURE_IA64:
                    isX64 = true;
                    break;
                default:
                    isX64 = false;
                    break;
            }
            return isX64;
        }

        /// <summary>
        /// Evaluated on every read: builds a principal from the current process's Windows identity
        /// and checks whether it belongs to the built-in Administrators role.
        /// </summary>
        public static bool IsAdminUser
        {
            get
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        #region GetOSVersionEx

        #region API

        /// <summary>
        /// Matches the native signature of RtlGetVersion so the export found by GetProcAddress can
        /// be called from managed code; the native function returns an NTSTATUS, where 0 means
        /// success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int RtlGetVersion(ref OSVERSIONINFOEX osInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
        #endregion

        /// <summary>
        /// Calls ntdll's RtlGetVersion, whose result does not depend on the application's
        /// compatibility manifest. The method returns true with osVersion set only when that call
        /// returns 0; every other path leaves osVersion null and returns false.
        /// </summary>
        private static bool GetOSVersionEx(out OperatingSystem osVersion)
        {
            osVersion = null;
            var moduleHandle = LoadLibrary("ntdll.dll");
            if (moduleHandle != IntPtr.Zero)
            {
                try
                {
                    var ptr = GetProcAddress(moduleHandle, "RtlGetVersion");

                    // If GetProcAddress returns IntPtr.Zero, GetDelegateForFunctionPointer throws,
                    // and the catch logs the error and returns false.
                    var rtlGetVersion = Marshal.GetDelegateForFunctionPointer(ptr, typeof(RtlGetVersion)) as RtlGetVersion;
                    if (rtlGetVersion != null)
                    {
                        OSVERSIONINFOEX versionInfo = new OSVERSIONINFOEX();
                        versionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(versionInfo);
                        if (rtlGetVersion(ref versionInfo) == 0) //Success--0
                        {
                            // The Version is built as major.minor.build, with the wReserved byte
                            // used as the revision number.
                            osVersion = new OperatingSystem((PlatformID)versionInfo.dwPlatformId,
                                new Version((int)versionInfo.dwMajorVersion, (int)versionInfo.dwMinorVersion,
                                (int)versionInfo.dwBuildNumber, versionInfo.wReserved));
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Loger.WriteLine(string.Format("ntdll.dll RtlGetVersion Error:{0}", e.Message), LogerLevel.Error);
                    return false;
                }
                finally
                {
                    // The finally block runs on success, on failure and on the catch's return, so
                    // the handle from LoadLibrary is released once on every exit from the if
                    // block.
                    FreeLibrary(moduleHandle);
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Worked examples: Win32NT 6.1 with the NTWorkStation product type gives Win7, and with
        /// any other product type gives Win2008R2; 6.4 and 10.x both give Win10; 6.5 or major 11
        /// gives WinNewer. Non-Windows platforms, and Win32Windows minors not listed below, leave
        /// the result Unknown.
        /// </summary>
        private static void InitOSVersion(out FriendlyOSVersion osVersion)
        {
            osVersion = FriendlyOSVersion.Unknown;
            var os = System.Environment.OSVersion;
            if (OSUtils.IsWindows)
            {
                //XP及以上版本Environment.OSVersion.Version方法返回的数据不正确
                if (!GetOSVersionEx(out os))
                {
                    // GetOSVersionEx sets os to null on failure, so without this fallback the
                    // os.Platform read below would throw.
                    os = System.Environment.OSVersion;
                }
            }

            // On non-Windows platforms os is still Environment.OSVersion, and the default branch
            // of this switch leaves the result Unknown.
            PlatformID pid = os.Platform;
            switch (pid)
            {
                case PlatformID.Win32NT:
                    switch (os.Version.Major)
                    {
                        case 3:
                            osVersion = FriendlyOSVersion.NT351;
                            break;
                        case 4:
                            osVersion = FriendlyOSVersion.NT40;
                            break;
                        case 5:
                            switch (os.Version.Minor)
                            {
                                case 0: osVersion = FriendlyOSVersion.Win2K; break;
                                case 1: osVersion = FriendlyOSVersion.XP; break;
                                // Version 5.2 (or any higher minor under 5) maps to XP on a
                                // workstation product type and to Win2003 otherwise.
                                default:
                                    if (OSUtils.WindowsProductType == WindowsProductType.NTWorkStation)
                                        osVersion = FriendlyOSVersion.XP;
                                    else
                                        osVersion = FriendlyOSVersion.Win2003;
                                    break;
                            }
                            break;
                        case 6:
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    if (OSUtils.WindowsProductType == WindowsProductType.NTWorkStation)
                                        osVersion = FriendlyOSVersion.Vista;
                                    else
                                        osVersion = FriendlyOSVersion.Win2008;
                                    break;
                                case 1:
                                    if (OSUtils.WindowsProductType == WindowsProductType.NTWorkStation)
                                        osVersion = FriendlyOSVersion.Win7;
                                    else
                                        osVersion = FriendlyOSVersion.Win2008R2;
                                    break;
                                case 2:
                                    osVersion = FriendlyOSVersion.Win8;
                                    break;
                                case 3:
                                    osVersion = FriendlyOSVersion.Win81;
                                    break;
                                case 4:
                                    osVersion = FriendlyOSVersion.Win10;
                                    break;
                                default:
                                    osVersion = FriendlyOSVersion.WinNewer;
                                    break;
                            }
                            break;
                        case 10:
                            osVersion = FriendlyOSVersion.Win10;
                            break;
                        default:
                            osVersion = FriendlyOSVersion.WinNewer;
                            break;
                    }
                    break;
                // The 9x family is told apart by the minor number alone: 0, 10 and 90; any other
                // minor leaves Unknown.
                case PlatformID.Win32Windows:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            osVersion = FriendlyOSVersion.Win95;
                            break;
                        case 10:
                            osVersion = FriendlyOSVersion.Win98;
                            break;
                        case 90:
                            osVersion = FriendlyOSVersion.WinME;
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
