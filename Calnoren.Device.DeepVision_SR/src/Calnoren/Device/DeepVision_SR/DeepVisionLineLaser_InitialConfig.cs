/*
 * Holds the startup settings for the DeepVisionLineLaser device, registered under the
 * InitialConfig attribute type, as properties added to CameraInitialConfigBase. The
 * System.ComponentModel attributes group, label and describe each property for a property grid;
 * the class has no logic of its own.
 */
using System.ComponentModel;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;

namespace Calnoren.Device.DeepVision_SR
{
    [DeviceAttribute("DeepVisionLineLaser", "深视线激光", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class DeepVisionLineLaser_InitialConfig : CameraInitialConfigBase
    {
        /// <summary>
        /// Browsable(false) hides the inherited serial number from the property grid; code can
        /// still read and set it.
        /// </summary>
        [Browsable(false)]
        public override string SerialNum { get; set; }

        /// <summary>
        /// Both display height bounds are nullable and start as null, so a bound that was never set
        /// stays distinct from zero.
        /// </summary>
        [Category("显示设置")]
        [Description("显示图片时的最小高度值")]
        [DisplayName("最小显示高度")]
        public int? DisplayHeight_Min { get; set; } = null;

        [Category("显示设置")]
        [Description("显示图片时的最大高度值")]
        [DisplayName("最大显示高度")]
        public int? DisplayHeight_Max { get; set; } = null;

        [Category("设备配置")]
        [Description("设备编号")]
        [DisplayName("设备编号")]
        [DefaultValue(0)]
        public int DeviceId { get; set; } = 0;

        [Category("拍摄设置")]
        [Description("默认程序号")]
        [DisplayName("默认程序号")]
        [DefaultValue("")]
        public string DefaultJob { get; set; } = "0";

        [Category("采图模式")]
        [Description("触发源")]
        [DisplayName("触发源")]
        [TypeConverter(typeof(EnumDescriptionConverter<DVTriggerSource>))]
        public DVTriggerSource TriggerSource { get; set; } = DVTriggerSource.Software;

        [Category("图像配置")]
        [Description("true: 获取亮度信息 false: 不获取亮度信息")]
        [DisplayName("亮度信息")]
        public bool IsGrapIntensity { get; set; } = false;

        [Category("图像配置")]
        [Description("采图格式")]
        [DisplayName("采图格式")]
        public ConvertImageFormat ConvertImageFormat { get; set; } = ConvertImageFormat.Int4;
    }
}
