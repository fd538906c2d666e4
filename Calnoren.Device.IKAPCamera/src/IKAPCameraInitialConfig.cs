/*
 * Defines how an IKAP line-scan camera is set up, as properties grouped for a property grid:
 * serial number, interface file, user set, trigger modes, interface type, frame completeness and
 * buffering. The serial number is chosen from a drop-down that the converter below fills. The
 * converter starts the IKapC library through IKAPGlobal.Initial and then lists the devices it
 * finds. CameraIP from the base class is hidden, so the camera is chosen by serial number instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using HalconDotNet;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Device.IKAPCamera
{
    [Device("IKAPCamera", "IKAP线扫相机", DeviceAttributeType.InitialConfig)]
    public class IKAPCameraInitialConfig : CameraInitialConfigBase
    {
        [Category("相机设置")]
        [Description("相机序列号")]
        [DisplayName("序列号")]
        [TypeConverter(typeof(IKAPCameraSerialNumConverter))]
        public override string SerialNum { get; set; }

        [Category("采集卡接口文件")]
        [Description("接口文件路径")]
        [DisplayName("接口文件路径")]
        [Editor(typeof(FileDialogEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string CXPInterfaceFile { get; set; }

        [Category("相机设置")]
        [Description("默认用户设置")]
        [DisplayName("默认用户设置")]
        public string UserSetSelector { get; set; } = "User1";
        [Category("采图模式")]
        [Description("触发源")]
        [DisplayName("触发源")]
        [TypeConverter(typeof(EnumDescriptionConverter<IKAPTriggerSource>))]
        public IKAPTriggerSource TriggerSource
        {
            get => triggerSource;
            // Unlike the auto-properties here, writes go through the base class Set helper with
            // the backing field.
            set => Set(ref triggerSource, value);
        }
        private IKAPTriggerSource triggerSource = IKAPTriggerSource.Software;
        [Category("采图模式")]
        [Description("相机采图模式，是否启用帧触发模式")]
        [DisplayName("帧触发模式")]
        public bool IsEnableFrameTrigger { get; set; } = true;
        [Category("采图模式")]
        [Description("true：行触发模式 false：行自由模式")]
        [DisplayName("行触发模式")]
        public bool IsEnableLineTrigger { get; set; } = true;
        [Category("相机设置")]
        [Description("相机接口类型")]
        [DisplayName("相机接口类型")]
        public IKapCameraInterface CameraInterface { get; set; } = IKapCameraInterface.Gige;
        [Category("图片完整性设置")]
        [Description("是否输出不完整帧 true：输出不完整图像 false：不输出不完整图像")]
        [DisplayName("输出不完整帧")]
        public bool IsInCompleteFrameOutput { get; set; } = false;
        [Category("图片完整性设置")]
        [Description("行间超时设置，单位ms")]
        [DisplayName("行间超时")]
        public int LineSignalTimeout { get; set; } = 500;
        [Category("缓存设置")]
        [Description("设置相机的缓存区图片数量")]
        [DisplayName("相机缓存数量")]
        public int ImageBufferCount { get; set; } = 1;
        [Category("缓存设置")]
        [Description("清理相机缓存时是否重新设置取像流。 true：关闭并重启图片流 false：不操作图片流")]
        [DisplayName("重置缓存图像流")]
        public bool IsResetStreamWhenClearBuffer { get; set; } = false;


        [Browsable(false)]
        public override string CameraIP { get; set; }
    }

    /// <summary>
    /// Builds the serial-number choices for SerialNum from the devices that the IKapC library
    /// currently reports.
    /// </summary>
    class IKAPCameraSerialNumConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            var serials = new Dictionary<string, string>();
            // Initial returns 0 both after a fresh successful start and when the library is
            // already up. Any other code leaves the dictionary empty.
            if (IKAPGlobal.Initial() == 0u)
            {
                uint deviceCount = 0;
                IKapC.NET.IKapCLib.ItkManGetDeviceCount(ref deviceCount);
                if (deviceCount == 0)
                {
                    return serials;
                }
                for (uint i = 0; i < deviceCount; i++)
                {
                    IKapC.NET.IKapCLib.ITKDEV_INFO deviceInfo = new IKapC.NET.IKapCLib.ITKDEV_INFO();
                    // A device whose info query fails is skipped, and the loop goes on to the next
                    // index.
                    if (IKapC.NET.IKapCLib.ItkManGetDeviceInfo(i, ref deviceInfo) == 0u)
                    {
                        // The key is the serial and the shown text is the name plus the serial.
                        // For a device named Line1 with serial A123, the entry is A123 with the
                        // text "Line1 - A123". Blank serials are left out, and a repeated serial
                        // keeps the last device's text.
                        if (!string.IsNullOrWhiteSpace(deviceInfo.SerialNumber)) { serials[deviceInfo.SerialNumber] = deviceInfo.UserDefinedName + " - " + deviceInfo.SerialNumber; }
                    }
                }
            }
            return serials;
        }
    }
}
