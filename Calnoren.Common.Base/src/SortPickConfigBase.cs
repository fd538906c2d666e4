/*
 * Settings for encoder-driven sorting, used both for blow-off sorting and for pick-and-place. They
 * cover the encoder axis and direction, the camera and blow trigger lists with their pulse
 * durations, piece spacing and width limits, encoder speed, and alignment. Subclasses supply the
 * concrete trigger lists and capture parameters through abstract properties. SortPickTrigger is a
 * single trigger point, holding an enable flag, a pulse distance and an output index. Its Copy
 * method makes a field-by-field duplicate. ICaptureOutputParam describes the image source an
 * implementation uses.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 分拣配置类
    /// 用于外观吹气分拣和上下料-搬运分拣
    /// </summary>
    public abstract class SortPickConfigBase : ISortPickConfig
    {
        [ResCategory("编码器设置")]
        [ResDescription("分拣卡执行位置比对的编码器轴号")]
        [ResDisplayName("编码器轴号")]
        public int AxisNum { get; set; } = 0;

        [ResCategory("编码器设置")]
        [ResDescription("设置分拣时编码器的方向 true 编码器方向反转  false  编码器方向不反转")]
        [ResDisplayName("编码器方向")]
        public bool IsSortEncReverse { get; set; }


        [ResCategory("触发设置")]
        [ResDescription("相机触发设置集合")]
        [ResDisplayName("相机触发")]
        [TypeConverter(typeof(CollectionCountConvert))]
        public abstract List<ISortPickTrigger> CameraTriggers { get; set; }

        /// <summary>
        /// The unit is 100 us, so the default of 100 means 10 ms; GetDisplayText divides by 10 to
        /// show milliseconds.
        /// </summary>
        [ResCategory("触发时间")]
        [ResDescription("相机触发时间，单位100us")]
        [ResDisplayName("相机触发时间")]
        public int CameraTriggerTime { get; set; } = 100;

        [ResCategory("触发设置")]
        [ResDescription("吹气触发设置集合")]
        [ResDisplayName("吹气触发")]
        [TypeConverter(typeof(CollectionCountConvert))]
        public abstract List<ISortPickTrigger> BlowTriggers { get; set; }

        [ResCategory("吹气设置")]
        [ResDescription("吹气触发时间，单位100us")]
        [ResDisplayName("吹气触发时间")]
        public int BlowTriggerTime { get; set; } = 100;

        /// <summary>
        /// The default is 500 pulses. At the default EncVel of 30 pulse/ms, that is about 16.7 ms
        /// of travel.
        /// </summary>
        [ResCategory("吹气设置")]
        [ResDescription("吹气指令发出时检查当前位置和吹气执行位置关系，吹气执行位置必须大于当前位置的数值，避免吹气动作来不及执行，单位pulse")]
        [ResDisplayName("吹气指令提前量")]
        public int BlowOrderAheadDistance { get; set; } = 500;

        [ResCategory("工件设置")]
        [ResDescription("最小工件间隔，单位pulse")]
        [ResDisplayName("工件间距")]
        public int MinPieceInterval_Pulse { get; set; } = 0;

        [ResCategory("工件设置")]
        [ResDescription("最小工件时间间隔，单位us")]
        [ResDisplayName("工件时间间距")]
        public int MinPieceInterval_Time { get; set; } = 0;

        [ResCategory("工件设置")]
        [ResDescription("最小工件宽度，单位pulse")]
        [ResDisplayName("最小工件宽度")]
        public int MinPieceWidth { get; set; } = 0;



        [ResCategory("速度设置")]
        [ResDescription("编码器速度，单位pulse/ms")]
        [ResDisplayName("编码器速度")]
        public double EncVel { get; set; } = 30;


        [ResCategory("对齐设置")]
        [ResDescription("true：工件中间对齐 false：工件边缘对齐")]
        [ResDisplayName("工件中心对齐")]
        public bool AlignWithPieceCenter { get; set; } = false;

        [ResCategory("监听配置")]
        [ResDescription("是否监听转盘轴位置 true：监听 false：不监听")]
        [ResDisplayName("监听轴位置")]
        public virtual bool IsMonitorAxisPosition { get; set; } = false;

        public abstract ICaptureOutputParam CaptureParam { get; set; }


        /// <summary>
        /// Reads Count from both trigger lists directly, so a subclass that returns null for either
        /// list makes this throw. For example, 2 camera triggers with CameraTriggerTime 100 produce
        /// 相机触发：2，时长10ms。
        /// </summary>
        public string GetDisplayText()
        {
            return $"相机触发：{CameraTriggers.Count}，时长{CameraTriggerTime / 10d}ms。" + 
                $"吹气触发：{BlowTriggers.Count}，时长{BlowTriggerTime/10d}ms。" ;
        }

    }


    /// <summary>
    /// 分拣触发信号
    /// 分拣卡包括触发限位点功能，到达限位点后信号触发
    /// 不在限位点上时不触发信号
    /// </summary>
    public class SortPickTrigger : IComplexDisplay, ISortPickTrigger
    {
        /// <summary>
        /// PropertyGrid sorts categories by name, and the leading tabs make these categories sort
        /// ahead of untabbed ones. 输出设置 has one extra tab, so it sorts first.
        /// </summary>
        [ResCategory("\t\t\t启用设置")]
        [ResDescription("true：启用触发 false：关闭触发")]
        [ResDisplayName("启动标志")]
        public bool IsEnableTrigger { get; set; }

        [ResCategory("\t\t\t触发设置")]
        [ResDescription("触发距离，以脉冲为单位")]
        [ResDisplayName("触发距离")]
        public int TriggerDistance { get; set; } = 0;

        [ResCategory("\t\t\t\t输出设置")]
        [ResDescription("触发输出IO索引")]
        [ResDisplayName("输出索引")]
        public int TriggerIOIndex { get; set; } = -1;

        /// <summary>
        /// Copies the three values into a new SortPickTrigger. A derived trigger that does not
        /// override this method comes back as a plain SortPickTrigger.
        /// </summary>
        public virtual ISortPickTrigger Copy()
        {
            var tmp = new SortPickTrigger();
            tmp.TriggerDistance = this.TriggerDistance;
            tmp.IsEnableTrigger = this.IsEnableTrigger;
            tmp.TriggerIOIndex = this.TriggerIOIndex;
            return tmp;
        }

        public virtual string GetDisplayText()
        {
            // Disabled triggers get a 禁用 prefix. For example, a disabled trigger at distance 1200
            // on output 3 shows as 禁用 1200 3.
            return $"{(IsEnableTrigger == true ? "" : "禁用 ")}{TriggerDistance} {TriggerIOIndex}";
        }
    }

    /// <summary>
    /// 分拣图像源参数
    /// </summary>
    public interface ICaptureOutputParam : IComplexDisplay
    {
        int AxisNum { get; set; }

        string CaptureSource { get; set; }

        int CaptureMonitorInterval { get; set; }
    }
}
