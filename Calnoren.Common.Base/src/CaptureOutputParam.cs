/*
 * Describes which axis and which signal source a motion card capture watches, and how often it is
 * polled in milliseconds (30 by default). Resource-based category, name and description attributes
 * describe each value for a property grid, and a one-line summary is built for display.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 捕获输出参数
    /// </summary>
    public class CaptureOutputParam : ICaptureOutputParam, IComplexDisplay
    {
        #region 捕获轴位置

        /// <summary>
        /// 捕获轴号
        /// </summary>
        [ResCategory("轴信息")]
        [ResDescription("捕获轴的轴号")]
        [ResDisplayName("轴号")]
        public int AxisNum { get; set; }

        /// <summary>
        /// 捕获信号来源
        /// </summary>
        [ResCategory("捕获来源")]
        [ResDescription("捕获信号来源 板卡捕捉信号来源HOME，Index，Probe")]
        [ResDisplayName("捕获来源")]
        public string CaptureSource { get; set; }

        /// <summary>
        /// 监听间隔
        /// </summary>
        [ResCategory("监听间隔")]
        [ResDescription("捕获信号监听间隔，单位ms")]
        [ResDisplayName("监听间隔")]
        public int CaptureMonitorInterval { get; set; } = 30;

        /// <summary>
        /// Builds the summary from all three values. For example, axis 2, source Probe and interval
        /// 30 give 捕获轴2的Probe信号，间隔30ms.
        /// </summary>
        public string GetDisplayText()
        {
            return $"捕获轴{AxisNum}的{CaptureSource}信号，间隔{CaptureMonitorInterval}ms";
        }

        #endregion
    }
}
