/*
 * Holds the station configuration that StationProcess loads, saves and uses to build its devices.
 * The attributes drive a property grid: categories, display names, collection editors and count
 * displays. The device lists are typed as interfaces so that the JSON settings can keep each
 * entry's concrete type. GetAllDeviceInitialConfigs fixes the creation order of cameras, then
 * PLCs, then other devices. That order also sets the open order, and the reverse of it sets the
 * close order. The monitor list and the delete options are read by the process at run time.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 工站流程配置：设备、监听、日志与自动删除设置
    /// </summary>
    [Process(StationProcess.PROCESSCODE, EnumHelper.DeviceAttributeType.InitialConfig)]
    public class StationProcessConfig : IProcessConfig
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [ResCategory("通用设置"), ResDescription("工位编号"), ResDisplayName("工位编号")]
        public string StationCode { get; set; } = "";

        [ResCategory("通用设置"), ResDescription("产品编码"), ResDisplayName("产品编码")]
        public string ProductCode { get; set; } = "";

        [ResCategory("通用设置"), ResDescription("采用离线方案"), ResDisplayName("离线方案")]
        public bool IsImageOffline { get; set; }

        [ResCategory("通用设置"), ResDescription("采用仿真模式"), ResDisplayName("仿真模式")]
        public bool IsDemoMode { get; set; }

        [ResCategory("日志设置"), ResDescription("允许输出日志"), ResDisplayName("日志开关")]
        public bool IsLogEnabled { get; set; } = true;

        [ResCategory("日志设置"), ResDescription("日志的路径"), ResDisplayName("日志路径")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        public string LogPath { get; set; } = "Log";

        /// <summary>
        /// Copied into GlobalVar.LogFileSizeLimit on each InitialProcess call.
        /// </summary>
        [ResCategory("日志设置"), ResDescription("日志的大小限定，单位MB"), ResDisplayName("日志大小限定")]
        public int LogFileSizeLimit { get; set; } = 100;

        /// <summary>
        /// Level given to the process-wide logger. Devices use the level in their own
        /// InitialConfig.
        /// </summary>
        [ResCategory("日志设置"), ResDescription("默认运行的时候的输出级别"), ResDisplayName("日志级别")]
        [TypeConverter(typeof(EnumDescriptionConverter<EnumHelper.LogLevel>))]
        public EnumHelper.LogLevel DefaultLogLevel { get; set; } = EnumHelper.LogLevel.Information;

        /// <summary>
        /// The editor offers camera configuration types, while the element type stays
        /// IInitialConfig so that each entry serialises with its concrete type.
        /// </summary>
        [ResCategory("设备设置"), ResDescription("相机的设置"), ResDisplayName("相机设置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(InitialConfigCollectionEditor<CameraInitialConfigBase>), typeof(UITypeEditor))]
        public List<IInitialConfig> CameraConfigCollection { get; set; } = new List<IInitialConfig>();

        [ResCategory("设备设置"), ResDescription("PLC的设置"), ResDisplayName("PLC设置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(InitialConfigCollectionEditor<PLCInitialConfigBase>), typeof(UITypeEditor))]
        public List<IInitialConfig> PLCConfigCollection { get; set; } = new List<IInitialConfig>();

        [ResCategory("设备设置"), ResDescription("其他设备的设置"), ResDisplayName("其他设备")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(InitialConfigCollectionEditor<InitialConfigBase>), typeof(UITypeEditor))]
        public List<IInitialConfig> DeviceConfigs { get; set; } = new List<IInitialConfig>();

        /// <summary>
        /// Monitor entries carry the method code and the target device that StationProcess uses
        /// when a trigger fires.
        /// </summary>
        [ResCategory("监听设置"), ResDescription("流程的监听调用设置"), ResDisplayName("流程监听")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<MonitorSetBase>), typeof(UITypeEditor))]
        public List<IMonitorSet> MonitorSetCollection { get; set; } = new List<IMonitorSet>();

        /// <summary>
        /// The whole configuration is handed to AutoDeleteHelper.SetDeleteOption during
        /// InitialProcess.
        /// </summary>
        [ResCategory("自动删除设置"), ResDescription("自动删除旧文件夹的设置"), ResDisplayName("自动删除选项")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<AutoDeleteSetOption>), typeof(UITypeEditor))]
        public List<AutoDeleteSetOption> DeleteOptions { get; set; } = new List<AutoDeleteSetOption>();

        /// <summary>
        /// Returns a new list on each call. Duplicates are kept, and the order is cameras, then
        /// PLCs, then other devices.
        /// </summary>
        public List<IInitialConfig> GetAllDeviceInitialConfigs()
        {
            return CameraConfigCollection.Concat(PLCConfigCollection).Concat(DeviceConfigs).ToList();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made to the result change the configuration.
        /// </summary>
        public List<IMonitorSet> GetAllMonitorSet()
        {
            return MonitorSetCollection;
        }

        public List<string> GetHalconToolPathList()
        {
            // Only configurations that implement IHalconToolPath contribute paths. Distinct
            // removes repeated strings using ordinal, case-sensitive equality.
            return GetAllDeviceInitialConfigs().OfType<IHalconToolPath>().SelectMany(c => c.GetHalconToolPathList()).Distinct().ToList();
        }
    }
}
