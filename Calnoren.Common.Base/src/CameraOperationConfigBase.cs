/*
 * Holds a camera's image-capture settings as a property-grid object: exposure, gain, an exposure
 * wait time, the exposure to set after a snap, an algorithm file path and image save options. Only
 * Exposure raises PropertyChanged; the other properties change without notifying. GetDisplayText
 * gives a one-line summary of exposure and path, and GetHalconToolPathList returns the path as a
 * list of zero or one items.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    [Device("Camera", "相机取像配置", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class CameraOperationConfigBase : OperationConfigBase, INotifyPropertyChanged, IComplexDisplay, IHalconToolPath
    {
        /// <summary>
        /// 曝光采用数据类型为float还是因为支持0.1us以下的精度调节
        /// </summary>
        float exposure = 0;

        [ResCategory("取像配置")]
        [ResDescription("曝光")]
        [ResDisplayName("曝光")]
        public virtual float Exposure { get => exposure; set { if (this.exposure != value) { this.exposure = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Exposure")); } } }

        [ResCategory("取像配置")]
        [ResDescription("增益")]
        [ResDisplayName("增益")]
        public virtual float Gain { get; set; }

        [ResCategory("取像配置")]
        [ResDescription("曝光修改后等待时间，单位ms。针对部分场景确保曝光修改及时生效。")]
        [ResDisplayName("曝光等待")]
        public virtual int ExposureWaitTime { get; set; }

        [ResCategory("取像配置")]
        [ResDescription("拍摄后曝光值。可在一次拍摄后将曝光修改为下次拍摄的曝光值，节约曝光生效时间。")]
        [ResDisplayName("拍摄后曝光")]
        public virtual float ExposureAfterSnap { get; set; }

        [ResCategory("算法配置")]
        [ResDescription("算法路径")]
        [ResDisplayName("算法路径")]
#pragma warning disable CS8618 // 在退出构造函数时，不可为 null 的字段必须包含非 null 值。请考虑声明为可以为 null。
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        public string AlgorithemPath { get; set; } = "";
#pragma warning restore CS8618 // 在退出构造函数时，不可为 null 的字段必须包含非 null 值。请考虑声明为可以为 null。

        [ResCategory("保存设置")]
        [ResDescription("图片保存配置")]
        [ResDisplayName("图片保存配置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public ImageSaveOption ImageSaveOption { get; set; } = new ImageSaveOption();

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Exposure is printed with two decimals, so 12.345 shows as 12.35.
        /// </summary>
        public string GetDisplayText() { return $"曝光：{Exposure.ToString("f2")} 算法：{AlgorithemPath}"; }

        public List<string> GetHalconToolPathList()
        {
            // A null, empty or whitespace-only path yields an empty list rather than a list
            // holding that blank string.
            if (string.IsNullOrWhiteSpace(AlgorithemPath)) { return new List<string>(); }
            return new List<string> { AlgorithemPath };
        }
    }
}
