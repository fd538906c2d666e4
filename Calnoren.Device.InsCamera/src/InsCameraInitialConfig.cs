/*
 * Holds the initial configuration for this camera type as it is shown and edited in a property
 * grid. It covers connection, triggering, time-division strobe, buffering, image settings and
 * photometric-stereo fusion, and each value's default comes from its property initializer.
 * Attributes decide how each value is grouped, labelled and converted in the grid. The nested
 * InsFusionParam object is expanded through ComplexObjectConvert and edited with
 * PropertyObjectEditor. The serial number drop-down is filled by InsSerailNumConvert, which starts
 * the SDK through InsGlobal, searches for devices and offers each non-blank GigE serial number it
 * finds.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using OpenCvSharp;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Device.InsCamera
{
    /// <summary>
    /// 苏映视相机初始化接口
    /// </summary>
    [DeviceAttribute("InsCamera", "苏映视相机", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class InsCameraInitialConfig : CameraInitialConfigBase
    {
        /// <summary>
        /// The choices for this value come from InsSerailNumConvert, which searches for devices
        /// every time the grid asks for them. The list therefore shows the cameras visible at that
        /// moment. It is empty when SDK initialization fails or when no device is found, and then
        /// the value can only keep what it already holds.
        /// </summary>
        [Category("相机设置"), Description("SerialNum：相机序列号"), DisplayName("序列号"), TypeConverter(typeof(InsSerailNumConvert))]
        public override string SerialNum { get; set; }

        /// <summary>
        /// Unlike the auto-properties around it, this setter goes through the base class's Set
        /// helper with a backing field. Anything the base class does on a change therefore applies
        /// to the trigger source but not to the other settings here.
        /// </summary>
        [Category("采图模式"), Description("触发源"), DisplayName("触发源"), TypeConverter(typeof(EnumDescriptionConverter<InsTriggerSource>))]
        public InsTriggerSource TriggerSource { get => triggerSource; set => Set(ref triggerSource, value); }
        /// <summary>
        /// The initial trigger source is Software; this is the value a new configuration carries
        /// until the grid or a load replaces it.
        /// </summary>
        private InsTriggerSource triggerSource = InsTriggerSource.Software;

        /// <summary>
        /// 苏映视相机类型
        /// </summary>
        [Category("连接类型"), Description("苏映视相机类型：Gige，Link"), DisplayName("苏映视连接类型"), Browsable(true), TypeConverter(typeof(EnumDescriptionConverter<InsCameraType>))]
        public InsCameraType InsCameraType { get; set; } = InsCameraType.Gige;
        /// <summary>
        /// 操作超时
        /// </summary>
        [Category("相机设置"), Description("操作超时，单位毫秒"), DisplayName("操作超时")]
        public uint Timeout { get; set; } = 1000;
        /// <summary>
        /// 数据流分包尺寸
        /// </summary>
        [Category("相机设置"), Description("数据流最大数据包大小，1500：默认值，适应大部分网卡；9014：需网卡支持巨帧"), DisplayName("数据包大小")]
        public uint PacketSize { get; set; } = 1500;


        #region 分时频闪控件--分时频闪功能
        /// <summary>
        /// 分时频闪功能 
        /// </summary>
        [ResCategory("分时频闪"), ResDescription("分时频闪功能"), ResDisplayName("分时频闪功能"), TypeConverter(typeof(EnumDescriptionConverter<TriggerMode>))]
        public TriggerMode TriggerMode { get; set; } = TriggerMode.SeparateTimedFlashingBrightness;
        #endregion

        #region 分时频闪控件--光源A采集频率
        /// <summary>
        /// 光源A的采集频率 
        /// </summary>
        [Category("分时频闪"), Description("光源A的最大采集频率: INS_CHVS_363_10GM_BB 为 65khz， INS_CHVS_363_10GM_AA 为 99khz"), DisplayName("光源A的采集频率")]
        public uint TriggerPeriod1 { get; set; } = 10;
        #endregion

        #region 分时频闪控件--光源B的采集频率
        /// <summary>
        /// 光源B采集频率 
        /// </summary>
        [Category("分时频闪"), Description("光源B的触发源为设备内部时钟时，设定采集频率，应当比不大于光源A的采集频率"), DisplayName("光源B的采集频率")]
        public uint TriggerPeriod2 { get; set; } = 10;
        #endregion

        #region 采图模式控件--TriggerSource
        /// <summary>
        /// 采图模式的触发方式
        /// </summary>
        [ResCategory("采图模式"), ResDescription("采图模式的触发方式"), ResDisplayName("采图模式的触发方式"), TypeConverter(typeof(EnumDescriptionConverter<ImageTriggerSource>))]
        public ImageTriggerSource TriggerSource1 { get; set; } = ImageTriggerSource.Internal_Clock;
        #endregion

        #region 取图模式控件--TriggerSource
        /// <summary>
        /// 触发源2
        /// </summary>
        [ResCategory("取图模式"), ResDescription("取图模式的触发方式"), ResDisplayName("取图模式的触发方式"), TypeConverter(typeof(EnumDescriptionConverter<ImageTriggerSource>))]
        public ImageTriggerSource TriggerSource2 { get; set; } = ImageTriggerSource.External_Encoder;
        #endregion

        #region 缓存设置控件--ImageBufferCount
        /// <summary>
        /// 设置映像缓冲区的计数
        /// </summary>
        [Category("缓存设置"), Description("设置相机的缓存区图片数量"), DisplayName("相机缓存数量")]
        public int ImageBufferCount { get; set; } = 1;
        #endregion

        #region 设置图像--Lines
        /// <summary>
        /// 设置图像传输高度
        /// </summary>
        [Category("设置图像"), Description("设置图像传输高度,图像行数"), DisplayName("设置图像传输高度")]
        public uint Lines { get; set; } = 12000;
        #endregion

        #region 设置图像--IsFlipHorizontal
        /// <summary>
        /// 设置水平翻转
        /// </summary>
        [Category("设置图像"), Description("设置是否进行水平翻转"), DisplayName("设置水平翻转")]
        public bool IsFlipHorizontal { get; set; } = false;
        #endregion

        #region 光度立体设置--IsFusionEnable
        /// <summary>
        /// 使能状态
        /// </summary>
        [Category("光度立体设置"), Description("是否开启使能 true：启用 false：关闭"), DisplayName("使能状态")]
        public bool IsFusionEnable { get; set; } = true;
        #endregion

        #region 光度立体设置--InsFusionParam
        /// <summary>
        /// 光度立体参数
        /// </summary>
        [Category("光度立体设置"), ResDescription("光度立体"), ResDisplayName("光度立体"), TypeConverter(typeof(ComplexObjectConvert)), Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public InsFusionParam InsFusionParam { get; set; } = new InsFusionParam();
        #endregion
    }

    /// <summary>
    /// 苏映视光度立体算法相关参数
    /// </summary>
    public class InsFusionParam
    {
        #region 标准图设置--IfOutAlbedo
        /// <summary>
        /// 标准图是否开启
        /// </summary>
        [Category("标准图设置"), Description("标准图是否开启，true：启用 false：关闭"), DisplayName("标准图状态")]
        public bool IfOutAlbedo { get; set; } = true;

        /// <summary>
        /// 标准图B值
        /// </summary>
        [Category("标准图设置"), Description("标准图B值大小"), DisplayName("标准图B值")]
        public int BaseGrayval_albedo { get; set; } = 0;

        /// <summary>
        /// 标准图K值
        /// </summary>
        [Category("标准图设置"), Description("标准图K值大小"), DisplayName("标准图K值")]
        public double EmphasizeCoeff_albedo { get; set; } = 1;
        #endregion

        #region 形状图设置--IfOutDerivate
        /// <summary>
        /// 形状图是否开启
        /// </summary>
        [Category("形状图设置"), Description("形状图是否开启，true：启用 false：关闭"), DisplayName("形状图状态")]
        public bool IfOutDerivate { get; set; } = false;

        /// <summary>
        /// 形状图B值
        /// </summary>
        [Category("形状图设置"), Description("形状图B值大小"), DisplayName("形状图B值")]
        public int BaseGrayval_derivate { get; set; } = 0;

        /// <summary>
        /// 形状图K值
        /// </summary>
        [Category("形状图设置"), Description("形状图K值大小"), DisplayName("形状图K值")]
        public double EmphasizeCoeff_derivate { get; set; } = 0;
        #endregion

        #region 形状标准图设置--IfOutDerivateAbs
        /// <summary>
        /// 形状标准图是否开启
        /// </summary>
        [Category("形状标准图设置"), Description("形状标准图是否开启，true：启用 false：关闭"), DisplayName("形状标准图状态")]
        public bool IfOutDerivateAbs { get; set; } = false;

        /// <summary>
        /// 形状标准图B值
        /// </summary>
        [Category("形状标准图设置"), Description("形状标准图B值大小"), DisplayName("形状标准图B值")]
        public int BaseGrayval_derivateabs { get; set; } = 0;

        /// <summary>
        /// 形状标准图K值
        /// </summary>
        [Category("形状标准图设置"), Description("形状标准图K值大小"), DisplayName("形状标准图K值")]
        public double EmphasizeCoeff_derivateabs { get; set; } = 0;
        #endregion

        #region 梯度图设置--IfOutNormalX
        /// <summary>
        /// 梯度图1是否开启
        /// </summary>
        [Category("梯度图设置"), Description("梯度图1是否开启，true：启用 false：关闭"), DisplayName("梯度图1状态")]
        public bool IfOutNormalX { get; set; } = false;

        /// <summary>
        /// 梯度图1B值
        /// </summary>
        [Category("梯度图设置"), Description("梯度图1B值大小"), DisplayName("梯度图1B值")]
        public int BaseGrayval_normalx { get; set; } = 0;

        /// <summary>
        /// 梯度图1K值
        /// </summary>
        [Category("梯度图设置"), Description("梯度图1K值大小"), DisplayName("梯度图1K值")]
        public double EmphasizeCoeff_normalx { get; set; } = 0;
        #endregion

        #region 梯度图设置--IfOutNormalY
        /// <summary>
        /// 梯度图2是否开启
        /// </summary>
        [Category("梯度图设置"), Description("梯度图2是否开启，true：启用 false：关闭"), DisplayName("梯度图2状态")]
        public bool IfOutNormalY { get; set; } = false;

        /// <summary>
        /// 梯度图2B值
        /// </summary>
        [Category("梯度图设置"), Description("梯度图2B值大小"), DisplayName("梯度图2B值")]
        public int BaseGrayval_normaly { get; set; } = 0;

        /// <summary>
        /// 梯度图2K值
        /// </summary>
        [Category("梯度图设置"), Description("梯度图2K值大小"), DisplayName("梯度图2K值")]
        public double EmphasizeCoeff_normaly { get; set; } = 0;
        #endregion

        #region 梯度图设置--IfOutNormalZ
        /// <summary>
        /// 梯度图3是否开启
        /// </summary>
        [Category("梯度图设置"), Description("梯度图3是否开启，true：启用 false：关闭"), DisplayName("梯度图3状态")]
        public bool IfOutNormalZ { get; set; } = true;

        /// <summary>
        /// 梯度图3B值
        /// </summary>
        [Category("梯度图设置"), Description("梯度图3B值大小"), DisplayName("梯度图3B值")]
        public int BaseGrayval_normalz { get; set; } = 50;

        /// <summary>
        /// 梯度图3K值
        /// </summary>
        [Category("梯度图设置"), Description("梯度图3K值大小"), DisplayName("梯度图3K值")]
        public double EmphasizeCoeff_normalz { get; set; } = 700000;
        #endregion

        #region 混合特征图设置--IfOutNormalMix
        /// <summary>
        /// 混合特征是否开启
        /// </summary>
        [Category("混合特征图设置"), Description("混合特征是否开启，true：启用 false：关闭"), DisplayName("混合特征状态")]
        public bool IfOutNormalMix { get; set; } = false;

        /// <summary>
        /// 混合特征B值
        /// </summary>
        [Category("混合特征图设置"), Description("混合特征B值大小"), DisplayName("混合特征B值")]
        public int BaseGrayval_normalmix { get; set; } = 0;

        /// <summary>
        /// 混合特征K值
        /// </summary>
        [Category("混合特征图设置"), Description("混合特征K值大小"), DisplayName("混合特征K值")]
        public double EmphasizeCoeff_normalmix { get; set; } = 0;
        #endregion

        #region 高度图设置--IfOutHeightMap
        /// <summary>
        /// 高度图是否开启
        /// </summary>
        [Category("高度图设置"), Description("高度图是否开启，true：启用 false：关闭"), DisplayName("高度图状态")]
        public bool IfOutHeightMap { get; set; } = false;

        /// <summary>
        /// 高度图B值
        /// </summary>
        [Category("高度图设置"), Description("高度图B值大小"), DisplayName("高度图B值")]
        public int BaseGrayval_heightmap { get; set; } = 0;

        /// <summary>
        /// 高度图K值
        /// </summary>
        [Category("高度图设置"), Description("高度图K值大小"), DisplayName("高度图K值")]
        public double EmphasizeCoeff_heightmap { get; set; } = 0;
        #endregion

        #region 平滑滤波系数设置--SmoothKernalSize
        /// <summary>
        /// 平滑滤波系数
        /// </summary>
        [Category("平滑滤波系数设置"), Description("平滑滤波系数"), DisplayName("平滑滤波系数")]
        public int SmoothKernalSize { get; set; } = 1;
        #endregion

        #region 采样率设置--SamplingRate
        /// <summary>
        /// 采样率
        /// </summary>
        [Category("采样率设置"), Description("采样率，值越小融合速度越快，图像质量越差"), DisplayName("采样率")]
        public double SamplingRate { get; set; } = 1;
        #endregion

        #region 迭代次数设置--MaxIteration
        /// <summary>
        /// 迭代次数
        /// </summary>
        [Category("迭代次数设置"), Description("迭代次数"), DisplayName("迭代次数")]
        public int MaxIteration { get; set; } = 10;
        #endregion

        #region 分段行数设置--EnablePartRows
        /// <summary>
        /// 启动分段算法
        /// </summary>
        [Category("分段行数设置"), Description("分段行数是否开启，true：启用 false：关闭"), DisplayName("分段行数状态")]
        public bool EnablePartRows { get; set; } = false;

        /// <summary>
        /// 分段行数
        /// </summary>
        [Category("分段行数设置"), Description("分段行数大小"), DisplayName("分段行数值")]
        public int PartRows { get; set; } = 1000;
        #endregion

        #region 分段列数设置--EnablePartCols
        /// <summary>
        /// 启动分段算法
        /// </summary>
        [Category("分段列数设置"), Description("分段列数是否开启，true：启用 false：关闭"), DisplayName("分段列数状态")]
        public bool EnablePartCols { get; set; } = false;

        /// <summary>
        /// 分段列数
        /// </summary>
        [Category("分段列数设置"), Description("分段列数大小"), DisplayName("分段列数值")]
        public int PartCols { get; set; } = 1000;
        #endregion

        #region 快速算法设置--EnableQuickMode
        /// <summary>
        /// 启动快速算法
        /// </summary>
        [Category("快速算法设置"), Description("是否启用快速算法，true：启用 false：关闭。注意当CUDA启用状态为false，此值应为false"), DisplayName("快速算法状态")]
        public bool EnableQuickMode { get; set; } = false;
        #endregion

        #region 算法校正设置--IfOpenIlluminationCorrector
        /// <summary>
        /// 启用算法校正
        /// </summary>
        [Category("算法校正设置"), Description("是否启用算法校正，true：启用 false：关闭"), DisplayName("算法校正状态")]
        public bool IfOpenIlluminationCorrector { get; set; } = true;
        #endregion

        #region 硬件设置--EnableCUDA
        /// <summary>
        /// 启用cuda
        /// </summary>
        [Category("硬件设置"), Description("CUDA是否启用，true：启用 false：关闭"), DisplayName("CUDA启用状态")]
        public bool EnableCUDA { get; set; } = false;
        #endregion

    }

    /// <summary>
    /// Builds the drop-down entries for SerialNum. Each entry maps a serial number to the same
    /// string, so the text shown in the grid and the value stored are identical.
    /// </summary>
    internal class InsSerailNumConvert : ComboBoxItemTypeConvert
    {
        /// <summary>
        /// Each call runs InsGlobal.Initial and then a full device search, so opening the drop-down
        /// has the side effect of starting the SDK if it is not running yet. Every exit path
        /// returns a dictionary that is not null.
        /// </summary>
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            // Created empty before any SDK call, so a failed initialization, an empty search and
            // the end of the loop all return a usable, possibly empty, dictionary.
            var convertDict = new Dictionary<string, string>();

            // Initial returns OK at once after its first success without calling the SDK again.
            // Any other result skips the search and falls through to the final return with no
            // entries.
            if (InsGlobal.Initial() == InsCHVSControl.InsResult.InsResult_OK)
            {
                // 找设备
                InsCHVSControl.InsCHVS_DeviceInfoList instDeviceInfoList = InsGlobal.GetDeviceInfoList();


                // An empty search returns before the loop, giving the grid a list with no choices.
                if (instDeviceInfoList.DeviceCount == 0)
                {
                    return convertDict;
                }
                // Each device record is checked on its own, so one record with an unknown
                // transport type or a blank serial does not stop the others from being added.
                foreach (var deviceInfo in instDeviceInfoList.DeviceInfo)
                {
                    var info = deviceInfo;

                    // The transport layer type decides which part of SpecialInfo holds the serial
                    // number. GigE devices keep it in GigeInfo.
                    if (info.TransLayerType == InsCHVSControl.InsCHVSCamera.INS_GIGE_DEVICE)
                    {
                        // The serial number is read from the first GigeInfo element of this device
                        // record.
                        string serialNumber = info.SpecialInfo.GigeInfo[0].SN;
                        // Blank or whitespace-only serial numbers are skipped, so the grid never
                        // offers an empty choice.
                        if (!string.IsNullOrWhiteSpace(serialNumber))
                        {
                            // Uses the indexer rather than Add, so a repeated serial number
                            // overwrites its entry instead of throwing. For example, two records
                            // that both report "A1" produce a single "A1" entry.
                            convertDict[serialNumber] = serialNumber;
                        }

                    }
                    else if (info.TransLayerType == InsCHVSControl.InsCHVSCamera.INS_CAMERALINK_DEVICE)
                    {

                    }
                }
            }



            // Reached after the loop, and also directly when initialization did not return OK, in
            // which case the dictionary is still empty.
            return convertDict;
        }
    }


}
