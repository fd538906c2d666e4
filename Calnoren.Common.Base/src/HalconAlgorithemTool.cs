/*
 * Registers a HALCON algorithm tool as a device type with no-op lifecycle steps, plus an initial
 * config holding a tool-pool setting and an operation config that adds no fields.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.ComponentModel;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// The same key "HalconTool" ties this device class to its initial and operation config classes
    /// below.
    /// </summary>
    [DeviceAttribute("HalconTool", "Halcon算法工具集", DeviceAttributeType.Device)]
    public class HalconAlgorithemTool : DeviceBase
    { 
        /// <summary>
        /// All five lifecycle overrides are empty, so moving this device between states does no
        /// work of its own.
        /// </summary>
        protected override void Init()
        {
        }

        protected override void Pause()
        {
        }

        protected override void Resume()
        {
        }

        protected override void Start()
        {
        }

        protected override void Stop()
        {
        }
    }

    [DeviceAttribute("HalconTool", "Halcon算法工具集", DeviceAttributeType.InitialConfig)]
    public class HalconAlgorithemToolInitialConfig : InitialConfigBase
    {

        /// <summary>
        /// ExpandableObjectConverter lets the property grid expand the pool setting and edit its
        /// own fields in place.
        /// </summary>
        [ResCategory("工具池设置")]
        [ResDescription("算法脚本工具池设置，设置算法脚本工具初始数量和最大数量")]
        [ResDisplayName("算法脚本工具池设置")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ToolPoolSetting HalconToolPoolSetting { get; set; } = new ToolPoolSetting();
    }
    /// <summary>
    /// Declares no members, so it carries only what OperationConfigBase provides.
    /// </summary>
    [DeviceAttribute("HalconTool", "Halcon算法工具集", DeviceAttributeType.OperationConfig)]
    public class HalconAlgorithemToolOperationConfig : OperationConfigBase
    { 
    }
}
