using Calnoren.Common.Helper;
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Combines Halcon tool paths, monitor sets, change notification and auto-delete options.
    /// Cameras, PLCs and other devices are kept in three separate IInitialConfig lists, and
    /// GetAllDeviceInitialConfigs returns device configs as a single list. LogPath and IsLogEnabled
    /// here are process-wide, apart from each device's own ILogConfig.
    /// </summary>
    public interface IProcessConfig : IHalconToolPath, IMonitorSetCollection, System.ComponentModel.INotifyPropertyChanged,IAutoDeleteSet
    {
        /// <summary>
        /// 工位编号
        /// </summary>
        string StationCode { get; set; }
        /// <summary>
        /// 产品编码
        /// </summary>
        string ProductCode { get; set; }
        /// <summary>
        /// 采用离线方案
        /// </summary>
        bool IsImageOffline { get; set; }
        /// <summary>
        /// 采用仿真模式
        /// </summary>
        bool IsDemoMode { get; set; }
        /// <summary>
        /// 允许输出日志
        /// </summary>
        bool IsLogEnabled { get; set; }
        /// <summary>
        /// 日志的路径
        /// </summary>
        string LogPath { get; set; }
        /// <summary>
        /// 日志的大小限定
        /// </summary>
        int LogFileSizeLimit { get; set; }
        /// <summary>
        /// 默认运行的时候的输出级别
        /// </summary>
        EnumHelper.LogLevel DefaultLogLevel { get; set; }
        /// <summary>
        /// 相机的设置
        /// </summary>
        List<IInitialConfig> CameraConfigCollection { get; set; }
        /// <summary>
        /// PLC的设置
        /// </summary>
        List<IInitialConfig> PLCConfigCollection { get; set; }
        /// <summary>
        /// 设备的设置
        /// </summary>
        List<IInitialConfig> DeviceConfigs { get; set; }

        /// <summary>
        /// 获取全部的设备初始化配置
        /// </summary>
        /// <returns></returns>
        List<IInitialConfig> GetAllDeviceInitialConfigs();
    }
}
