/*
 * Holds per-operation settings for the DeepVisionLineLaser device: a job name and two action
 * flags, plus a one-line summary for display.
 */
using System.ComponentModel;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;

namespace Calnoren.Device.DeepVision_SR
{
    [DeviceAttribute("DeepVisionLineLaser", "深视线激光", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class DeepVisionLineLaser_OperationConfig : CameraOperationConfigBase
    {
        [Category("程序号配置")]
        [Description("切换程序号")]
        [DisplayName("程序号")]
        public string JobName { get; set; }

        [Category("连接配置")]
        [Description("true: 取像操作 false: 不是取像操作")]
        [DisplayName("取像操作")]
        public bool IsSnapshotAction { get; set; }

        [Category("连接配置")]
        [Description("true: 连接操作 false: 断开连接操作")]
        [DisplayName("连接操作")]
        public bool IsTriggerAction { get; set; }

        public string GetDisplayText()
        {
            // Each flag adds its label only when true; for example JobName "A" with trigger true
            // and snapshot false gives "A", the trigger label, three spaces, then the algorithm
            // label and the inherited AlgorithemPath.
            return $"{JobName}{(IsTriggerAction ? "触发动作" : "")} {(IsSnapshotAction ? "取像操作" : "")}  算法：{AlgorithemPath}";
        }

        /// <summary>
        /// These three inherited camera settings are hidden from the property grid for this device.
        /// </summary>
        [Browsable(false)]
        public override float ExposureAfterSnap { get; set; }

        [Browsable(false)]
        public override int ExposureWaitTime { get; set; }

        [Browsable(false)]
        public override float Gain { get; set; }
    }
}
