/*
 * Abstract base for machine-learning detection settings. It holds a name, a hidden GUID-string Id
 * and the defect image save options, and leaves the display text and the Halcon tool path list to
 * each subclass.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 检测类的通用基类，所有基于机器学习的检测配置都需继承该类
    /// </summary>
    public abstract class DetectConfigBase : IComplexDisplay, IHalconToolPath
    {
        [ResCategory("\t\t\t\t通用配置")]
        [ResDescription("检测配置名称")]
        [ResDisplayName("名称")]
        public string Name { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID string. A loaded configuration keeps its stored Id
        /// only if the deserializer assigns it after construction.
        /// </summary>
        [Browsable(false)]
        public string Id { get; set; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// 检测图片保存配置
        /// </summary>
        [ResCategory("\t\t\t保存配置")]
        [ResDescription("检测图片保存配置")]
        [ResDisplayName("检测图片保存配置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public DefectImageSaveOption DefectImageSaveOption { get; set; } = new DefectImageSaveOption();

        public abstract string GetDisplayText();

        public abstract List<string> GetHalconToolPathList();
    }
}
