/*
 * Holds the configuration of an IO module, covering channel counts, output inversion, short-signal
 * length, IO definitions, warnings and monitoring. It exposes its monitor sets through
 * IMonitorConfig after tagging them with this device's identity. Everything except
 * GetAllMonitorSet is plain settable data with defaults.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    public class IOInitialConfigBase : InitialConfigBase, IMonitorConfig<IOMonitorSet>, IIOModuleConfig
    {
        /// <summary>
        /// Each call re-stamps every warning set with this device's Name and every monitor set with
        /// its Id, so a renamed device is picked up on the next call. The returned list is
        /// MonitorSetCollection itself, so caller changes affect the config. Every monitor set must
        /// implement ISourceDevice, or the cast throws InvalidCastException.
        /// </summary>
        public List<IMonitorSet> GetAllMonitorSet()
        {
            WarningSetCollection.ForEach(m => m.SourceDevice = this.Name);
            MonitorSetCollection.ForEach(m => ((ISourceDevice)m).SourceDeviceId = this.Id);
            return MonitorSetCollection;
        }

        [ResCategory("IO设置")]
        [ResDescription("输出信号时默认持续时间，单位：ms")]
        [ResDisplayName("短信号时长")]
        public int SignalElasped { get; set; } = 100;

        [ResCategory("监听设置")]
        [ResDescription("true：监听输出信号 false：不监听输出信号")]
        [ResDisplayName("是否监听输出")]
        public bool IsMonitorOutput { get; set; } = false;

        [ResCategory("IO配置")]
        [ResDescription("输入IO总数")]
        [ResDisplayName("DI总数")]
        public int InputNums { get; set; } = 16;

        [ResCategory("IO配置")]
        [ResDescription("输出IO总数")]
        [ResDisplayName("DO总数")]
        public int OutputNums { get; set; } = 16;

        /// <summary>
        /// Defaults to true, so a new IO config starts with outputs inverted.
        /// </summary>
        [ResCategory("IO配置")]
        [ResDescription("true：输出取反 false：输出不取反")]
        [ResDisplayName("输出取反标志")]
        public bool IsOutputReversed { get; set; } = true;

        [ResCategory("IO配置")]
        [ResDescription("IO定义集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<IODefinition>), typeof(UITypeEditor))]
        [ResDisplayName("IO定义集合")]
        public List<IODefinition> IODefinitionCollection { get; set; } = new List<IODefinition>();

        [ResCategory("警报配置")]
        [ResDescription("WarningSetCollection：警报配置列表")]
        [ResDisplayName("警报配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(WarningSetsEditor<IOWarningSet>), typeof(UITypeEditor))]
        public List<IWarningSet> WarningSetCollection { get; set; } = new List<IWarningSet>();

        [ResCategory("监听设置")]
        [ResDescription("MonitorSetCollection：监听操作配置集合")]
        [ResDisplayName("监听配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<IOMonitorSet>), typeof(UITypeEditor))]
        public List<IMonitorSet> MonitorSetCollection { get; set; } = new List<IMonitorSet>();

        [ResCategory("监听设置")]
        [ResDescription("true：启动监听 false：关闭监听")]
        [ResDisplayName("监听启用")]
        public bool IsEnableMonitor { get; set; } = true;

        /// <summary>
        /// Interval and timeout are both in milliseconds; with the defaults, a 500 ms timeout spans
        /// about 50 scans at 10 ms.
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("扫描间隔时间，单位：ms")]
        [ResDisplayName("扫描间隔")]
        public int MonitorInterval { get; set; } = 10;

        [ResCategory("监听设置")]
        [ResDescription("超时设置，单位：ms")]
        [ResDisplayName("监听超时")]
        public int MonitorTimeout { get; set; } = 500;
    }
}
