/*
 * Per-network settings edited in the property grid and read when tools are created. The driver
 * reads the GPU list to choose which GPUs get tools, and PaddleToolWrap.CreateNewTool reads the
 * network type to choose the tool class. The whole definition, including the folder and TensorRT
 * options, reaches ToolBase.Load inside PaddleToolInitialParam.NetDefinition.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;

namespace Calnoren.Device.Paddle
{
    public class PaddleNetDefinition : NetDefinitionBase
    {
        [Category("网络文件")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        [Description("配置文件物理路径文件夹，文件夹下包含.pdiparams参数文件，.pdmodel模型文件和.yml配置文件")]
        [DisplayName("网络文件夹路径")]
        public override string ConfigFolder { get; set; } = "";

        /// <summary>
        /// In CreateNewTool, paddlex, clas, det and seg each map to their own PaddleToolBase
        /// subclass; the default paddlex builds PaddleTool_MaskCNN.
        /// </summary>
        [Category("网络类型")]
        [TypeConverter(typeof(EnumDescriptionConverter<NetType>))]
        [Description("网络类型")]
        [DisplayName("网络类型")]
        public NetType DetectionNetType { get; set; } = NetType.paddlex;

        [Category("网络类型")]
        [Description("true:PaddleX模式 false：非PaddleX模式")]
        [DisplayName("PaddleX模式")]
        public bool IsPaddleXMode { get; set; } = true;
        

        /// <summary>
        /// An empty list loads the network on every GPU index from zero up to the device's GPU
        /// count; listed indices outside that range never get a tool, and the list has no effect
        /// when the device GPU count is zero or less.
        /// </summary>
        [Category("指定GPU")]
        [Description("指定载入GPU，为空时全部载入")]
        [DisplayName("指定GPU")]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        public List<int> GPUNums { get; set; } = new List<int>();

        /// <summary>
        /// Off by default; the three input sizes, MinSubGraphSize and Precision that follow are all
        /// grouped as TensorRT settings and only travel with the definition to the tool.
        /// </summary>
        [Category("TensorRT设置")]
        [DisplayName("启用TRT")]
        [Description("true：启用TensorRT加速 false：不启用TensorRT")]
        public bool IsUsingTRT { get; set; } = false;

        [Category("TensorRT设置")]
        [DisplayName("输入尺寸-最小")]
        [Description("按照模型和图片，设置最小输入尺寸")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CustomizedPoint InputSize_Min { get; set; } = new CustomizedPoint();

        [Category("TensorRT设置")]
        [DisplayName("输入尺寸-最大")]
        [Description("按照模型和图片，设置最大输入尺寸")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CustomizedPoint InputSize_Max { get; set; } = new CustomizedPoint();

        [Category("TensorRT设置")]
        [DisplayName("输入尺寸-理想")]
        [Description("按照模型和图片，设置最小输入尺寸")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CustomizedPoint InputSize_Optimize { get; set; } = new CustomizedPoint();

        [Category("TensorRT设置")]
        [DisplayName("最小子图尺寸")]
        [Description("最小子图尺寸，输入40+优化效果不明显")]
        public int MinSubGraphSize { get; set; } = 5;

        [Category("TensorRT设置")]
        [DisplayName("精度设置")]
        [Description("精度设置 fp32 fp16 int8")]
        [TypeConverter(typeof(EnumDescriptionConverter<TRTPrecision>))]
        public TRTPrecision Precision { get; set; } = TRTPrecision.int8;

    }

}
