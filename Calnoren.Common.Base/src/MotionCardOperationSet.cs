/*
 * Describes one motion step for the property grid and builds its one-line summary. GetDisplayText
 * walks five lists, three inherited I/O lists and two declared here, and joins their labelled
 * texts. The retry count, exception value and input parameters are hidden from both the grid and
 * JSON, while the two delays are shown under the motion category. MotionCardOperationSetEditor
 * sets ExecuteDeviceId, which lets MovingOpsCollectionEditor attach a card's axis settings to
 * MovingOps.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// One motion step. The display text lists pre-checks, position checks, outputs, confirmations
    /// and moves, in that order.
    /// </summary>
    [Device("MotionOperationSet", "运动操作配置基类", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class MotionCardOperationSet : IOOperationConfigBase
    {
        /// <summary>
        /// Empty groups are left out, and Trim removes the leading space of the first group.
        /// </summary>
        public override string GetDisplayText()
        {
            // Each group appends every entry's text plus one space, then adds its label only if
            // the string grew; an entry with empty text still adds the space, so the label still
            // appears.
            string preCheck = "";
            PreCheckIOCollection.ForEach(i =>
            {
                preCheck += i.GetDisplayText() + " ";
            });
            // Example: entries "X1" and "X2" give "X1 X2 " and then " IO预检：X1 X2 "; the label's
            // leading space is what separates groups once they are joined.
            if (preCheck != "")
            {
                preCheck = " IO预检：" + preCheck;
            }

            // The output group is built second but is placed after the position group in the
            // result.
            string output = "";
            IOOutputCollection.ForEach(i =>
            {
                output += i.GetDisplayText() + " ";
            });
            if (output != "")
            {
                output = " IO输出：" + output;
            }


            string confirm = "";
            IOConfirmCollection.ForEach(i =>
            {
                confirm += i.GetDisplayText() + " ";
            });
            if (confirm != "")
            {
                confirm = " IO输出确认：" + confirm;
            }


            // Entries "A" and "B" give "AB"; here entries with empty text leave the group empty,
            // so the label is dropped.
            string positionConfirm = "";
            AxisPositionCheckCollection.ForEach(i =>
            {
                // Unlike the other groups, no space is added between position entries.
                positionConfirm += i.GetDisplayText();
            });
            if (positionConfirm != "")
            {
                positionConfirm = " 轴位置确认：" + positionConfirm;
            }



            string moving = "";
            MovingOps.ForEach(i =>
            {
                moving += i.GetDisplayText() + " ";
            });
            if (moving != "")
            {
                moving = " 运动：" + moving;
            }

            // Groups join with a double space, e.g. " IO预检：X1 " + " 轴位置确认：AB" trims to "IO预检：X1
            // 轴位置确认：AB"; Trim also drops the last group's trailing space.
            return (preCheck + positionConfirm + output + confirm + moving).Trim();
        }

        #region 通用

        /// <summary>
        /// 输入参数
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public override List<int> InputPara { get; set; } = new List<int>();

        /// <summary>
        /// 非自检状态下的异常状态返回值
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public override int ExceptionValue { get; set; } = 0;

        /// <summary>
        /// 重试次数
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public override int ReTryTimes { get; set; } = 1;

        #endregion

        /// <summary>
        /// 轴位置检测集合
        /// </summary>
        [ResCategory("\t\t轴位置检测")]
        [ResDescription("轴位置检测集合，确认各轴当前在预计位置")]
        [ResDisplayName("轴位置检测")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<AxisLimit>), typeof(UITypeEditor))]
        public List<AxisLimit> AxisPositionCheckCollection { get; set; } = new List<AxisLimit>();


        /// <summary>
        /// 运动集合
        /// </summary>
        [ResCategory("板卡运动配置")]
        [ResDisplayName("运动配置集合")]
        [ResDescription("MovingOps：运动配置集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(MovingOpsCollectionEditor), typeof(UITypeEditor))]
        public List<MovingOption> MovingOps { get; set; } = new List<MovingOption>();

        /// <summary>
        /// 运动前延时，单位ms
        /// </summary>
        [ResCategory("板卡运动配置")]
        [ResDescription("运动前延时，单位ms")]
        public override int DelayBefore { get; set; } = 0;

        /// <summary>
        /// 运动后延时，单位ms
        /// </summary>
        [ResCategory("板卡运动配置")]
        [ResDescription("运动后延时，单位ms")]
        public override int DelayAfter { get; set; } = 0;
    }

}
