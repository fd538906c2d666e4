/*
 * Holds the switches that choose which defect fields are shown, and turns them into a short
 * summary text through GetDisplayText.
 */
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class DefectDisplayOption : IComplexDisplay
    {
        [ResCategory("显示配置")]
        [ResDescription("显示字体大小")]
        [ResDisplayName("字体大小")]
        public int FontSize { get; set; } = 0;
        [ResCategory("显示配置")]
        [ResDescription("true：显示缺陷名称 false：不显示缺陷名称")]
        [ResDisplayName("\t\t\t\t\t显示缺陷名称")]
        public bool IsShowDefectName { get; set; } = true;
        [ResCategory("显示配置")]
        [ResDescription("true：显示缺陷位置 false：不显示缺陷位置")]
        [ResDisplayName("\t\t\t显示缺陷位置")]
        public bool IsShowDefecLocaiton { get; set; } = false;
        [ResCategory("显示配置")]
        [ResDescription("true：显示缺陷面积 false：不显示缺陷面积")]
        [ResDisplayName("\t\t\t\t显示缺陷面积")]
        public bool IsShowDefectArea { get; set; } = false;
        [ResCategory("显示配置")]
        [ResDescription("true：显示缺陷实际面积 false：不显示缺陷实际面积")]
        [ResDisplayName("\t\t\t\t显示缺陷实际面积")]
        public bool IsShowDefectAreaInMM { get; set; } = false;
        [ResCategory("显示配置")]
        [ResDescription("true：显示缺陷可能性 false：不显示缺陷可能性")]
        [ResDisplayName("\t\t显示缺陷可能性")]
        public bool IsShowProbability { get; set; } = false;
        [ResCategory("显示配置")]
        [ResDescription("true：显示附加信息 false：不显示附加信息")]
        [ResDisplayName("\t\t显示缺陷附加信息")]
        public bool IsShowAttachInfo { get; set; } = false;

        public string GetDisplayText()
        {
            // Each enabled switch appends its label in a fixed order. Name and probability give
            // "显示缺陷名称 可能性". Labels after the name start with a space, so with the name off the
            // text keeps a space after the prefix: location and area alone give "显示缺陷 位置 面积".
            string showStr = "显示缺陷";
            if (IsShowDefectName)
                showStr += "名称";
            if (IsShowDefecLocaiton)
                showStr += " 位置";
            if (IsShowDefectArea)
                showStr += " 面积";
            if (IsShowDefectAreaInMM)
                showStr += " 实际面积";
            if (IsShowProbability)
                showStr += " 可能性";
            if (IsShowAttachInfo) showStr += " 附加信息";
            // An unchanged prefix means no switch is on, so the summary says nothing is shown
            // instead.
            if (showStr == "显示缺陷")
            {
                showStr = "无显示";
            }
            return showStr;
        }
    }
}
