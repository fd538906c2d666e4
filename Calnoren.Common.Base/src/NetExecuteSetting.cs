/*
 * Holds the execution settings for one net: pre- and post-processing algorithm paths, the image
 * and product index, output specs, second-level detection options, the nets to run and data
 * transmission options. The display text joins the image index, product index and net names.
 * GetHalconToolPathList collects the algorithm paths that are not blank. NetDefinitionWrap holds
 * one net name picked through NetDefinitionConverter, which lists the enabled nets of every ML
 * device.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    public class NetExecuteSetting : DetectConfigBase
    {
        /// <summary>
        /// The leading tabs are part of the category text. Properties share a group only when their
        /// strings match exactly, as this one and OutputSpec_Pre do.
        /// </summary>
        [ResCategory("\t\t1. 预处理算法配置")]
        [ResDescription("预处理算法文件路径配置")]
        [ResDisplayName("预处理算法")]
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        public string HalconAlgorithemPath_Pre { get; set; }
        [ResCategory("\t\t\t图片配置")]
        [ResDescription("相机取像预处理后的图片索引。-1则是适用于所有切图")]
        [ResDisplayName("图片索引")]
        public int ImageIndex { get; set; } = 0;
        [ResCategory("\t\t\t图片配置")]
        [ResDescription("切图对应产品索引")]
        [ResDisplayName("产品索引")]
        public int ProductIndex { get; set; } = 0;
        /// <summary>
        /// The list is typed as ISpec, but the collection editor is built for Spec, so items added
        /// in the grid are Spec instances.
        /// </summary>
        [ResCategory("\t\t1. 预处理算法配置")]
        [ResDescription("预处理输出结果的SPEC标准配置")]
        [ResDisplayName("预处理SPEC")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<Spec>), typeof(UITypeEditor))]
        public List<ISpec> OutputSpec_Pre { get; set; } = new List<ISpec>();

        [ResCategory("\t3. 后处理算法配置")]
        [ResDescription("后处理算法文件路径配置")]
        [ResDisplayName("后处理算法")]
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        public string HalconAlgorithemPath_After { get; set; }

        [ResCategory("\t4. 二级检测")]
        [ResDescription("一般情况下二级网络检测针对一级网络检出的缺陷，为了减少二级检测压力，如果一级检出缺陷数超出限制数量，认为没有必要进行二级网络过滤。设置为0时不生效")]
        [ResDisplayName("父级缺陷数量阈值")]
        public int ParentDefectsNumThreshold { get; set; } = 5;

        [ResCategory("\t4. 二级检测")]
        [ResDescription("多级检测图片来源指定，使用当前切图或上级原始图片")]
        [ResDisplayName("图片来源")]
#pragma warning disable CS0618 // 类型或成员已过时
        [TypeConverter(typeof(EnumDescriptionConverter<ImageSourceLevel>))]
#pragma warning restore CS0618 // 类型或成员已过时
        public ImageSourceLevel ImageSourceLevel { get; set; }= ImageSourceLevel.CurrentImage;

        [ResCategory("\t4. 二级检测")]
        [ResDescription("检测结果继承上次检测 不继承：新缺陷类型点位都由二级网络确定；继承点位：新缺陷类型由二级网络确定，点位继承自原缺陷；继承名称：新缺陷点位由二级网络确定，名称类型继承自原缺陷；全部继承：新缺陷类型和点位都继承自原缺陷，二级网络起筛选作用")]
        [ResDisplayName("二级结果继承")]
        [TypeConverter(typeof(EnumDescriptionConverter<InheriteOption>))]
        public InheriteOption InheriteOption { get; set; } = InheriteOption.NoneInherite;

        /// <summary>
        /// Stores the Id of a device picked through a converter limited to MachineLearningBase
        /// devices.
        /// </summary>
        [ResCategory("\t4. 二级检测")]
        [ResDescription("二级/多级检测设备")]
        [ResDisplayName("\t检测设备")]
        [TypeConverter(typeof(DeviceIdSelectorConverter<MachineLearningBase>))]
        public string MLSelection_After { get; set; } = "";

        [ResCategory("\t4. 二级检测")]
        [ResDescription("二级/多级检测配置")]
        [ResDisplayName("检测项")]
        [TypeConverter(typeof(Detection2Converter))]
        public string DetectionSelection_After { get; set; } = "";

        [ResCategory("\t4. 二级检测")]
        [ResDescription("指定二级检测结果和一级检测结果哪个作为匹配基础结果。主要用于匹配失败时，以一级/二级检测结果为准，放弃二级/一级结果")]
        [ResDisplayName("继承基准")]
        [TypeConverter(typeof(EnumDescriptionConverter<InheritBaseOption>))]
        public InheritBaseOption InheritBase { get; set; } = InheritBaseOption.Level2;

        [ResCategory("\t2. 网络配置")]
        [ResDescription("检测网络")]
        [ResDisplayName("检测网络")]
        [TypeConverter(typeof(SimpleCollectionConvert<NetDefinitionWrap>))]
        [Editor(typeof(ComplexCollectionEditor<NetDefinitionWrap>), typeof(UITypeEditor))]
        public List<NetDefinitionWrap> NetDefinitions { get; set; } = new List<NetDefinitionWrap>();

        [ResCategory("\t5. 数据传递")]
        [ResDescription("必须配置2个，一个数据输入(INPUT_TransmitData)，一个数据输出(OUTPUT_TransmitData)，输入方会等待输出方的数据再进算法")]
        [ResDisplayName("数据传递")]
        [TypeConverter(typeof(EnumDescriptionConverter<TransmitOption>))]
        public TransmitOption TransmitOption { get; set; } = TransmitOption.NoneInherite;


        [ResCategory("\t5. 数据传递")]
        [ResDescription("写 0，1，2，3，4")]
        [ResDisplayName("数据传递索引")]
        public int TransmitOptionNum { get; set; } = 0;

        [ResCategory("\t5. 数据传递")]
        [ResDescription("调用后清空数据，true清除数据，false清除")]
        [ResDisplayName("调用后清空数据")]
        public bool ClearTransmit { get; set; } = true;

        /// <summary>
        /// 本次执行的停留时间设置，运行时由检测流程写入
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, Browsable(false)]
        public AutoWaitConfirm WaitTime { get; set; }

        /// <summary>
        /// ToString returns the display text, so lists and collection editors show the same text.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }

        public override string GetDisplayText()
        {
            // For example, ImageIndex 0, ProductIndex 1 and nets "A" and "B" give "0_1_A B". With
            // no nets the result is "0_1_".
            return $"{ImageIndex}_{ProductIndex}_{String.Join(" ", NetDefinitions.Select(u => u.GetDisplayText()))}";
        }

        /// <summary>
        /// The pre-processing path comes first, then the post-processing path. Blank paths are
        /// skipped, so the list holds zero to two entries.
        /// </summary>
        public override List<string> GetHalconToolPathList()
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrWhiteSpace(HalconAlgorithemPath_Pre))
            {
                list.Add(HalconAlgorithemPath_Pre);
            }
            if (!string.IsNullOrWhiteSpace(HalconAlgorithemPath_After))
            {
                list.Add(HalconAlgorithemPath_After);
            }
            return list;
        }
    }

    /// <summary>
    /// Wraps one net name as a collection item, so it can be edited in ComplexCollectionEditor and
    /// picked from a drop-down.
    /// </summary>
    public class NetDefinitionWrap : IComplexDisplay
    {
        public override string ToString()
        {
            return GetDisplayText();
        }
        public string GetDisplayText()
        {
            return NetDefinitionName;
        }
        [ResCategory("\t网络配置")]
        [ResDescription("检测网络")]
        [ResDisplayName("检测网络")]
        [TypeConverter(typeof(NetDefinitionConverter))]
        public string NetDefinitionName { get; set; } = "";
    }

    public class NetDefinitionConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // The empty key is added first and labelled "未指定", so a cleared selection still shows
            // text.
            result[""] = "未指定";
            using (var childScope = GlobalVar.Container.BeginLifetimeScope())
            {
                IProcessConfig cfg = childScope.Resolve<IProcessConfig>();
                cfg.DeviceConfigs.ForEach(device =>
                {
                    if (device is MLInitialConfigBase iConfig)
                    {
                        iConfig.NetCollections.ForEach(net =>
                        {
                            // Disabled nets are left out. The name is both key and label, so
                            // enabled nets with the same name on different devices become one
                            // entry.
                            if (net.IsEnabled)
                                result[net.Name] = net.Name;
                        });
                    }
                });
            }
            return result;
        }
    }
}
