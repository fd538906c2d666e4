/*
 * Describes one Halcon handle for a script tool: its type, the name it is passed under, the files
 * and option strings used to create it, and the live handle value. HDevEngineTool creates the
 * handle from these settings, passes it to the procedure as INPUT_ plus HandleName, and clears it
 * back to 0.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Helper;
using HalconDotNet;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 句柄明细
    /// </summary>
    public class HalconHandleDetail : IComplexDisplay
    {
        public string GetDisplayText()
        {
            // Joins the type description, the options and the file entries, with commas inside
            // each list and spaces between the three parts. Example: options [T, a, 1] and no
            // files give the description, then "T,a,1", then an empty tail.
            return $"{EnumHelper.GetEnumDescription(HandleType)} {string.Join(",", OptionParams)} {string.Join(",", FilePathList.Select(u => u.GetDisplayText()))}";
        }

        public override string ToString()
        {
            return GetDisplayText();
        }

        [ResCategory("句柄设置")]
        [ResDescription("选择halcon脚本需要参与的句柄类型")]
        [ResDisplayName("句柄类型")]
        [TypeConverter(typeof(EnumDescriptionConverter<HalconHandleType>))]
        public HalconHandleType HandleType { get; set; } = HalconHandleType.MetrologyHandle;

        [ResCategory("句柄设置")]
        [ResDescription("设置参数的传入名称，实际脚本中参数名为“INPUT_XXXX”")]
        [ResDisplayName("参数名称")]
        public string HandleName { get; set; } = UIDGenerator.Instance.GetUIDWithKey("Handle", "");

        [ResCategory("参数设置")]
        [ResDescription("设置该句柄需要的外部文件路径")]
        [ResDisplayName("外部文件")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(ComplexCollectionEditor<FileEditorSelector>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<FileEditorSelector> FilePathList { get; set; } = new List<FileEditorSelector>();

        [ResCategory("参数设置")]
        [ResDescription("设置该句柄需要的输入参数")]
        [ResDisplayName("输入参数")]
        [TypeConverter(typeof(SimpleCollectionConvert<string>))]
        [Editor(typeof(SimpleCollectionEditor<string>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<string> OptionParams { get; set; } = new List<string>();

        /// <summary>
        /// 句柄
        /// </summary>
        [Browsable(false)]
        public HTuple HandleTuple = 0;
    }
}
