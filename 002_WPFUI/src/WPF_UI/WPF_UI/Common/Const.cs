using System;
using System.Reflection;

namespace ZALRELIN.Common
{
    #region enum
    /// <summary>
    /// Values are distinct bits so levels can be combined and tested with a mask. All is 1|2|4|8|16
    /// = 0x1F. Loger.WriteLine depends on this bit layout.
    /// </summary>
    internal enum LogerLevel
    {
        /// <summary>
        /// 追踪消息
        /// </summary>
        Trace = 1,
        /// <summary>
        /// 调试
        /// </summary>
        Debug = 2,
        /// <summary>
        /// 信息性消息
        /// </summary>
        Info = 4,
        /// <summary>
        /// 警告
        /// </summary>
        Warn = 8,
        /// <summary>
        /// 错误
        /// </summary>
        Error = 0x10,
        /// <summary>
        /// 全部
        /// </summary>
        All = Trace | Debug | Info | Warn | Error
    }

    /// <summary>
    /// 操作系统类型
    /// </summary>
    [Obfuscation]
    internal enum FriendlyOSType
    {
        /// <summary>
        /// 未知的
        /// </summary>
        Unknown = 0x00,
        /// <summary>
        /// Windows的任意版本
        /// </summary>
        Windows = 0x01,
        /// <summary>
        /// MacOSX的任意版本
        /// </summary>
        MacOSX = 0x02,
        /// <summary>
        /// Linux的任意版本
        /// </summary>
        Linux = 0x04,
        /// <summary>
        /// FreeBSD的任意版本
        /// </summary>
        FreeBSD = 0x08,
        /// <summary>
        /// Unix的任意版本
        /// </summary>
        Unix = 0x10
    }

    ///<summary>
    ///操作系统版本，与System.OperatingSystem的Platform和Version大致等效
    ///多出的原因是方便在程序内部进行判断
    ///使用基本计数法，方便判断是否为几个版本的任一版本
    ///</summary>
    [Obfuscation]
    internal enum FriendlyOSVersion
    {
        /// <summary>
        /// 未知操作系统 
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Unix ，等效于Unix PlatformID 
        /// （1）	Mac OSX也返回此值
        /// </summary>
        Unix = 1,
        /// <summary>
        /// Max OSX ， 等效于MacOSX 
        /// </summary>
        MaxOSX = 2,
        /// <summary>
        /// Linux操作系统 
        /// （1）	操作系统可能是基于GTK、KDE、Motif、QT等任意GUI界面 
        /// </summary>
        Linux = 3,
        /// <summary>
        /// FreeBSD操作系统 
        /// </summary>
        FreeBSD = 4,
        /// <summary>
        /// Win95 
        /// </summary>
        Win95 = 5,
        /// <summary>
        /// Win98 
        /// </summary>
        Win98 = 6,
        /// <summary>
        /// WinME 
        /// </summary>
        WinME = 7,
        /// <summary>
        /// Windows NT 3.51 
        /// </summary>
        NT351 = 8,
        /// <summary>
        /// Windows NT 4.0 
        /// </summary>
        NT40 = 9,
        /// <summary>
        /// Windows 2000 
        /// </summary>
        Win2K = 10,
        /// <summary>
        /// Windows XP 
        /// </summary>
        XP = 11,
        /// <summary>
        /// Windows Server 2003 
        /// </summary>
        Win2003 = 12,
        /// <summary>
        /// Windows Vista 
        /// </summary>
        Vista = 13,
        /// <summary>
        /// Windows Server 2008 
        /// </summary>
        Win2008 = 14,
        /// <summary>
        /// Windows 7 
        /// </summary>
        Win7 = 15,
        /// <summary>
        /// Windows Server 2008 R2 
        /// </summary>
        Win2008R2 = 16,
        /// <summary>
        /// Windows 8 / Windows Server 2012 
        /// </summary>
        Win8 = 17,
        /// <summary>
        /// Windows 8.1 / Windows Server 2012 R2 
        /// </summary>
        Win81 = 18,
        /// <summary>
        /// Windows 10
        /// </summary>
        Win10 = 19,
        /// <summary>
        /// 比Win8/10更新的Windows操作系统
        /// （1）	此分类不是确定的，可能会随着操作系统的升级而调整
        /// </summary>
        WinNewer = 20
    }

    /// <summary>
    /// 操作系统位数
    /// </summary>
    [Obfuscation]
    internal enum OSBits
    {
        /// <summary>
        /// 无法获取位数或其他未知情况
        /// </summary>
        Unknown = 0x00,
        /// <summary>
        /// 16位系统
        /// </summary>
        OS16Bits = 0x01,
        /// <summary>
        /// 32位系统
        /// </summary>
        OS32Bits = 0x02,
        /// <summary>
        /// 64位系统
        /// </summary>
        OS64Bits = 0x03,
    }
    #endregion
}
