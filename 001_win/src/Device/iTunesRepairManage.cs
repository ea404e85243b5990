/*
 * Declares the shared vocabulary for checking and repairing iTunes. It covers install kinds,
 * per-step error codes, the check steps, connection and repair results, and the component record
 * filled by inventory. It also declares the two progress callbacks and the interface whose methods
 * each start an IAsyncTask. The check task consumes the step, error, kind and component types and
 * reports through the two delegates.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// iTunes类型
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum iTunesType
    {
        /// <summary>
        /// 安装版
        /// </summary>
        iTunesPC = 0x0,
        /// <summary>
        /// store应用
        /// </summary>
        iTunesApp = 0x1,
        /// <summary>
        /// 混合
        /// </summary>
        iTunesMix = 0x2

    }


    /// <summary>
    /// iTunes 错误类型
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum iTunesErrorCode
    {
        /// <summary>
        /// Each failure code takes its own power-of-two bit and Success is zero, so codes can be
        /// tested or combined as flags.
        /// </summary>
        Success = 0x0,
        iTunesMixed = 0x2,
        iTunesError = 0x4,
        AppleSoftwareUpdateError = 0x8,
        AppleMobileDeviceSupportError = 0x10,
        BonjourError = 0x20,
        AppleApplicationSupport32Error = 0x40,
        AppleApplicationSupport64Error = 0x80,

    }

    /// <summary>
    /// 检查步骤
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum iTunesCheckStep
    {
        /// <summary>
        /// Steps are numbered in the order the check task runs them. None is only the starting
        /// value before the first step is announced.
        /// </summary>
        None = 0x0,
        iTunes = 0x1,
        AppleSoftwareUpdate = 0x2,
        AppleMobileDeviceSupport = 0x3,
        Bonjour = 0x4,
        AppleApplicationSupport32 = 0x5,
        AppleApplicationSupport64 = 0x6
    }

    /// <summary>
    /// Result of the connection check. Non-zero values follow the same power-of-two pattern as
    /// iTunesErrorCode.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum iTunesConnectError
    {
        Success = 0x0,
        NoDeviceConnected = 0x2,
        DriverFailed =0x4
    }

    /// <summary>
    /// iTunes修复类型
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum iTunesRepairKind
    {
        /// <summary>
        /// 当前版本驱动
        /// </summary>
        CurrentDrivers = 0x0,
        /// <summary>
        /// 最新的驱动
        /// </summary>
        NewestDrivers = 0x1,
        /// <summary>
        /// 当前的iTunes
        /// </summary>
        CurrentiTunes =0x2,
        /// <summary>
        /// 最新的iTunes
        /// </summary>
        NewestiTunes = 0x3
    }

    /// <summary>
    /// One installed component as described by inventory. The check task reads DisplayName,
    /// InstallLocation and Type; the other fields are carried as reported.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public struct iTunesComponentInfo
    {
        public string DisplayName;
        public string HelpLink;
        public string DisplayVersion;
        public string InstallLocation;
        public string InstallDate;
        public string URLInfoAbout;
        public string UninstallString;

        public iTunesType Type;
        /// <summary>
        /// Repair outcome recorded for this component.
        /// </summary>
        public RepairiTunesErrorCode State;
    }

    /// <summary>
    /// Stages of a repair, numbered in their listed order and ending at Completed.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum RepairiTunesStep
    {
        CheckiTunes = 0x0,
        DownloadiTunes = 0x1,
        DecompressiTunes = 0x2,
        InstalliTunes = 0x3,
        UninstalliTunes=0x4,
        Completed = 0x5,
    }

    /// <summary>
    /// Zero means success and every failure is negative. The small codes run from -1 to -10, and
    /// UnknownError sits far apart at -1000.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum RepairiTunesErrorCode
    {
        Successed = 0x0,
        Failed = -0x1,
        DownloadedFailed = -0x2,
        DecompressFailed = -0x3,
        UninstallFailed = -0x4,
        InstallFailed = -0x5,
        UnknownError = -1000,
        iTunesPacketNoExsit =-0x6,
        iTunesPacketError = -0x7,
        iTunesDownUrlError = -0x8,
        FileNoExist = -0x9,
        FileVersionError = -10
    }

    /// <summary>
    /// Called when the check moves to another step, with the previous step first. Its first call
    /// carries None.
    /// </summary>
    [Serializable]
    public delegate void StepHandler(iTunesCheckStep oldstep, iTunesCheckStep nextstep);
    /// <summary>
    /// Called once per checked step with the component name used and its outcome: Success,
    /// iTunesMixed, or the error matching that step.
    /// </summary>
    [Serializable]
    public delegate void CheckStepHandler(iTunesCheckStep step, string checkname, iTunesErrorCode e);

    /// <summary>
    /// iTunes修复操作
    /// </summary>
    public interface IiTunesRepairManage
    {
        /// <summary>
        /// 检查iTunes
        /// </summary>
        /// <param name="setstep"></param>
        /// <param name="checkstep"></param>
        /// <param name="completed"></param>
        /// <param name="userstate"></param>
        /// <returns></returns>
        IAsyncTask CheckiTunes(StepHandler setstep, CheckStepHandler checkstep, SyncCompletedHandler completed, object userstate);

        /// <summary>
        /// 修复iTunes
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userstate"></param>
        /// <returns></returns>
        IAsyncTask RepairiTunes(iTunesErrorCode errorcode, SyncCompletedHandler completed, object userstate);

        /// <summary>
        /// 高级下载修复
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userstate"></param>
        /// <returns></returns>
        IAsyncTask AdvancedRepairiTunes(SyncCompletedHandler completed, object userstate);



        /// <summary>
        /// 检查iTunes连接
        /// </summary>
        /// <returns></returns>
        IAsyncTask CheckiTunesConnect(SyncCompletedHandler completed, object userstate);

        /// <summary>
        /// 修复iTunes连接
        /// </summary>
        /// <returns></returns>
        IAsyncTask RepairiTunesConnect(SyncCompletedHandler completed, object userstate);

        /// <summary>
        /// 修复设备驱动
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="completed"></param>
        /// <param name="userstate"></param>
        /// <returns></returns>
        IAsyncTask RepairDrivers(iTunesRepairKind kind, SyncCompletedHandler completed, object userstate);

    }
}
