/*
 * Describes one detection pipeline: an optional Halcon preprocessing script, a list of network
 * execution steps, an optional postprocessing script with its output options and group filters,
 * plus an enable flag, level, camera and pixel size. MLInitialConfigBase reads IsEnabled and
 * GetHalconToolPathList to gather the scripts to load, and it reads the network steps'
 * OutputSpec_Pre specs for defect switches and spec lists. GetDisplayText supplies this entry's
 * label.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 检测类。主要用于封装检测算法执行过程，包括预检测、输入网络、结果后处理。每个预检测-网络检测-后处理流程对应一个检测类
    /// </summary>
    public class DetectionConfig : DetectConfigBase
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        [ResCategory("\t\t启用配置")]
        [ResDescription("是否启用该检测")]
        [ResDisplayName("启用标记")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 预处理算法路径
        /// </summary>
        [ResCategory("\t1. 预处理算法")]
        [ResDescription("预处理算法文件路径配置，主要负责初步判断和切图输出")]
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        [ResDisplayName("预处理算法")]
        public string HalconAlgorithemPath_Pre { get; set; }

        /// <summary>
        /// 后处理算法路径
        /// </summary>
        [ResCategory("\t3. 后处理算法")]
        [ResDescription("后处理算法文件路径配置，支持缺陷过滤，更改，合并等操作")]
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        [ResDisplayName("b.后处理算法")]
        public string HalconAlgorithemPath_After { get; set; }


        /// <summary>
        /// Each NetExecuteSetting contributes its own Halcon paths and its OutputSpec_Pre specs,
        /// which MLInitialConfigBase walks when building defect switches and spec lists.
        /// </summary>
        [ResCategory("\t2. 网络配置")]
        [ResDescription("当前检测的网络配置，支持复数的完整预检测-网络检测-后处理流程")]
        [TypeConverter(typeof(SimpleCollectionConvert<NetExecuteSetting>))]
        [Editor(typeof(ComplexCollectionEditor<NetExecuteSetting>), typeof(UITypeEditor))]
        [ResDisplayName("网络配置")]
        public List<NetExecuteSetting> NetExecuteSettingCollection { get; set; } = new List<NetExecuteSetting>();


        public override string GetDisplayText()
        {
            // Level 1 gives the bare name followed by a trailing space. Any other level appends
            // the level text, so Name "Top" with Level 2 becomes "Top 检测级别：2". A null Name
            // contributes nothing to the concatenation.
            return Name + " " + (this.Level == 1 ? "" : "检测级别：" + this.Level);

        }

        /// <summary>
        /// Defaults to 1, the one value for which GetDisplayText omits the level.
        /// </summary>
        [ResCategory("\t\t\t\t\t通用配置")]
        [ResDescription("检测级别")]
        [ResDisplayName("检测级别")]
        public int Level { get; set; } = 1;

        [ResCategory("\t4. 后处理缺陷过滤")]
        [ResDescription("按产品划分，对产品的全部缺陷做过滤")]
        [TypeConverter(typeof(SimpleCollectionConvert<DefectsGroupFilter>))]
        [Editor(typeof(ComplexCollectionEditor<DefectsGroupFilter>), typeof(UITypeEditor))]
        [ResDisplayName("后处理缺陷过滤")]
        public List<DefectsGroupFilter> DefectGroupFilter_After { get; set; } = new List<DefectsGroupFilter>();

        /// <summary>
        /// 是否输出后处理参数
        /// </summary>
        [ResCategory("\t3. 后处理算法")]
        [ResDescription("true：输出后处理参数到csv文件，false：不输出后处理参数文件")]
        [ResDisplayName("c.输出后处理算法参数")]
        public bool IsOutputAfterHandleParas { get; set; } = false;

        /// <summary>
        /// 是否输出后处理算法异常信息
        /// </summary>
        [ResCategory("\t3. 后处理算法")]
        [ResDescription("true：添加接口OUTPUT_Error，抓取后处理异常信息并输出到日志，false：不抓取后处理异常信息")]
        [ResDisplayName("d.输出后处理算法异常信息")]
        public bool IsOutputAfterHandleError { get; set; } = false;

        /// <summary>
        /// 是否输出后处理算法附加信息
        /// </summary>
        [ResCategory("\t3. 后处理算法")]
        [ResDescription("true：添加接口OUTPUT_Attach，缺陷信息附加新信息，false：不输出附加信息")]
        [ResDisplayName("e.启用后处理附加信息")]
        public bool IsOutputAttachInfo { get; set; } = false;

        /// <summary>
        /// 是否开启软件过滤
        /// </summary>
        [ResCategory("\t3. 后处理算法")]
        [ResDescription("是否开启软件过滤")]
        [ResDisplayName("a.后处理软件过滤")]
        public bool ISSfHandlestate { get; set; } = false;

        /// <summary>
        /// 关联相机
        /// </summary>
        [ResCategory("\t\t图像信息")]
        [ResDescription("关联相机描述")]
        [ResDisplayName("关联相机")]
        [TypeConverter(typeof(DeviceIdSelectorConverter<CameraBase>))]
        public string CameraId { get; set; } = "";


        /// <summary>
        /// 像素精度
        /// </summary>
        [ResCategory("\t\t图像信息")]
        [ResDescription("检测图像单像素精度，单位mm")]
        [ResDisplayName("像素精度")]
        public float PixelSizeInMM { get; set; } = 1.0f;


        /// <summary>
        /// Collects this detection's script paths in a fixed order: preprocessing, then
        /// postprocessing, then each network step's paths in collection order. Duplicates are kept
        /// here; MLInitialConfigBase removes them when merging detections.
        /// </summary>
        public override List<string> GetHalconToolPathList()
        {
            List<string> pathList = new List<string>();
            // Null, empty or whitespace-only paths count as not configured and are left out. Paths
            // returned by the network steps are added without that check.
            if (!string.IsNullOrWhiteSpace(this.HalconAlgorithemPath_Pre))
            {
                pathList.Add(this.HalconAlgorithemPath_Pre);
            }
            if (!string.IsNullOrWhiteSpace(this.HalconAlgorithemPath_After))
            {
                pathList.Add(this.HalconAlgorithemPath_After);
            }
            // NetExecuteSettingCollection starts as an empty list, but if it is assigned null this
            // SelectMany throws ArgumentNullException.
            pathList.AddRange(NetExecuteSettingCollection.SelectMany(u => u.GetHalconToolPathList()));
            return pathList;
        }
    }
}
