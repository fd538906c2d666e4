/*
 * Holds the per-operation settings for the IKAP camera. It hides the base class's
 * exposure-after-snap, exposure-wait and gain options from the grid, and adds trigger and snapshot
 * flags that GetDisplayText summarises together with the algorithm path.
 */
using System.ComponentModel;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using HalconDotNet;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Device.IKAPCamera
{
    [Device("IKAPCamera", "IKAP线扫相机", DeviceAttributeType.OperationConfig)]
    public class IKAPCameraOperationConfig : CameraOperationConfigBase
    {
        #region 隐藏不适用基类属性
        [Browsable(false)]
        public override float ExposureAfterSnap { get; set; }
        [Browsable(false)]
        public override int ExposureWaitTime { get; set; }
        [Browsable(false)]
        public override float Gain { get; set; }
        #endregion
        [Category("取像配置")]
        [Description("true: 取像操作 false: 不是取像操作")]
        [DisplayName("取图操作")]
        public bool IsSnapshotAction { get; set; } = false;
        [Category("取像配置")]
        [Description("true: 取像触发 false: 无动作")]
        [DisplayName("取像触发")]
        public bool IsTriggerAction { get; set; } = false;

        public string GetDisplayText()
        {
            // Each flag adds its label only when it is set. With only IsSnapshotAction true, the
            // text is " 取像操作 算法：" followed by the path, keeping the leading space.
            return $"{(IsTriggerAction ? "触发取像" : "")} {(IsSnapshotAction ? "取像操作" : "")} 算法：{this.AlgorithemPath}";
        }
    }
}
