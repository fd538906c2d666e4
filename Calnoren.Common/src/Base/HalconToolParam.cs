/*
 * Holds a script tool's settings: the procedure file path, the handles it needs, tool-pool options
 * and the run timeout. HDevEngineTool reads the path and handles when it loads the procedure, and
 * reads the timeout in its tuple-returning run.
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
    public class HalconToolParam : IComplexDisplay
    {
        [ResCategory("算法工具设置")]
        [ResDescription("选择算法工具")]
        [ResDisplayName("算法工具")]
        [TypeConverter(typeof(HalconToolNameSelector))]
        public string AlgorithemPath { get; set; }

        public string GetDisplayText()
        {
            // Shows the path followed by each handle's display text, joined with commas.
            return AlgorithemPath + " " + string.Join(",", HandleDetails.Select(u => u.GetDisplayText()));
        }

        public override string ToString()
        {
            return GetDisplayText();
        }

        [ResCategory("算法句柄设置")]
        [ResDescription("设置算法工具的常用全局句柄。如果设置了外部参数和句柄，工具将被锁定单次调用。")]
        [ResDisplayName("算法句柄设置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(ComplexCollectionEditor<HalconHandleDetail>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<HalconHandleDetail> HandleDetails { get; set; } = new List<HalconHandleDetail>();

        [ResCategory("工具池设置")]
        [ResDescription("算法脚本工具池设置，设置算法脚本工具初始数量和最大数量。")]
        [ResDisplayName("算法脚本工具池设置")]
        [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public ToolPoolSetting HalconToolPoolSetting { get; set; } = new ToolPoolSetting();

        [ResCategory("工具池设置")]
        [ResDescription("true：启用独立工具池设置 false：使用公共工具池设置")]
        [ResDisplayName("独立工具池设置开关")]
        public bool IsEnableIndividualToolPoolSetting { get; set; } = false;

        [ResCategory("工具池设置")]
        [ResDescription("脚本执行超时时间")]
        [ResDisplayName("脚本执行超时时间")]
        public int TimeOut { get; set; } = 10000;
    }
}
