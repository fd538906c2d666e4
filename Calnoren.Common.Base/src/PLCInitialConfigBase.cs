/*
 * Holds a PLC's startup settings for the property grid: warning and monitor lists, the monitor
 * switch and timing, the event address block, the motion-state list and the string byte order.
 * Through IMonitorConfig it hands its monitor list to callers by way of GetAllMonitorSet, which
 * first stamps every warning and monitor with this config's identity. DriverType is overridden
 * only to add grid attributes; its get and set pass straight to the base. Defaults are monitoring
 * on, a 100 ms scan, a 500 ms timeout and an event block of 120 registers from decimal address
 * 8000; the maximum of 128 in the description is not checked in this class.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{

    /// <summary>
    /// PLC setup with monitor and warning lists, plus the event address block.
    /// </summary>
    public class PLCInitialConfigBase : InitialConfigBase, IMonitorConfig<PLCMonitorSet>
    {
        #region 通用
        /// <summary>
        /// 驱动类型
        /// </summary>
        [ResCategory("驱动类型")]
        [ResDescription("驱动类型")]
        [ResDisplayName("驱动类型")]
        public override string DriverType { get => base.DriverType; set => base.DriverType = value; }

        #endregion

        /// <summary>
        /// Fills in the source fields before returning. Warnings get the device Name, monitors get
        /// the device Id. Only the monitor list is returned.
        /// </summary>
        public List<IMonitorSet> GetAllMonitorSet()
        {
            // Stamping runs on each call and overwrites any earlier source, so items added after a
            // previous call are filled in here too.
            WarningSetCollection.ForEach(m => m.SourceDevice = Name);
            // The list is typed as IMonitorSet, so SourceDeviceId is set through that interface
            // for every entry.
            MonitorSetCollection.ForEach(m => m.SourceDeviceId = Id);
            // The list itself is returned, not a copy, so callers that add to or remove from it
            // change this config.
            return MonitorSetCollection;
        }

        /// <summary>
        /// 警报配置
        /// </summary>
        [ResCategory("警报配置")]
        [ResDescription("警报配置列表")]
        [ResDisplayName("警报配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(WarningSetsEditor<PLCWarningSet>), typeof(UITypeEditor))]
        public List<IWarningSet> WarningSetCollection { get; set; } = new List<IWarningSet>();

        /// <summary>
        /// 监听配置
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("监听操作配置集合")]
        [ResDisplayName("监听配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<PLCMonitorSet>), typeof(UITypeEditor))]
        public List<IMonitorSet> MonitorSetCollection { get; set; } = new List<IMonitorSet>();

        /// <summary>
        /// 是否启用监听
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("true：启动监听 false：关闭监听")]
        [ResDisplayName("监听启用")]
        public bool IsEnableMonitor { get; set; } = true;

        /// <summary>
        /// 监听间隔
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("扫描间隔时间，单位：ms")]
        [ResDisplayName("扫描间隔")]
        public int MonitorInterval { get; set; } = 100;

        /// <summary>
        /// 监听超时
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("超时设置，单位：ms")]
        [ResDisplayName("监听超时")]
        public int MonitorTimeout { get; set; } = 500;

        /// <summary>
        /// 监听寄存器代码
        /// </summary>
        [ResCategory("事件地址设置")]
        [ResDescription("地址类型，监听寄存器代码")]
        [ResDisplayName("监听寄存器代码")]
        public virtual string RegisterCode { get; set; } = "";

        /// <summary>
        /// 监听开始地址
        /// </summary>
        [ResCategory("事件地址设置")]
        [ResDescription("事件开始地址，PLC的实际寄存器地址。十进制，不包含功能码。")]
        [ResDisplayName("监听开始地址")]
        public int EventStartAddress { get; set; } = 8000;

        /// <summary>
        /// 监听长度
        /// </summary>
        [ResCategory("事件地址设置")]
        [ResDescription("事件地址长度，最大长度128")]
        [ResDisplayName("监听长度")]
        public int EventLength { get; set; } = 120;

        /// <summary>
        /// 具体运动轴的运动状态
        /// </summary>
        [ResCategory("运动配置")]
        [ResDescription("运动轴状态集合")]
        [ResDisplayName("运动轴状态集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<PLCMotionDefinition_State>), typeof(UITypeEditor))]
        public List<PLCMotionDefinition_State> MotionStateCollection { get; set; } = new List<PLCMotionDefinition_State>();

        /// <summary>
        ///   是否先高位，再低位；还是先低位，再高位
        /// </summary>
        [ResCategory("编码设置")]
        [ResDisplayName("字符串编码先高后低")]
        [ResDescription("字符串编码顺序，先高位，再低位；还是先低位，再高位")]
        public bool IsStringEncodingHighToLow { get; set; } = true;

    }
}
