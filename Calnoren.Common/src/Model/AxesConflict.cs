/*
 * Describes axis-conflict rules and the runtime values they are checked against. AxisConflictSet
 * groups two condition lists, one of axis ranges and one of IO signals. It adds a list of
 * permitted axis ranges, a list of permitted IO outputs and an enable flag. AxisLimit stores an
 * inclusive range and recomputes IsInLimit each time CurrentPosition is written; both of those
 * runtime members are left out of JSON and the property grid. IOLimit pairs an IO index with a
 * signal value, and AxisMovingStay pairs a position and velocity with two wait handles.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Newtonsoft.Json;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 轴冲突检测，检测到轴或IO不符合匹配设定，则不允许轴运动
    /// </summary>
    public class AxisConflictSet : IComplexDisplay
    {
        /// <summary>
        /// 轴冲突条件，满足全部条件时轴运动需要检查冲突
        /// </summary>
        [ResCategory("1.轴冲突条件")]
        [ResDescription("轴冲突条件，满足全部条件时轴运动需要检查冲突")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<AxisLimit>), typeof(UITypeEditor))]
        public List<AxisLimit> AxisOptions { get; set; } = new List<AxisLimit>();

        /// <summary>
        /// IO冲突条件，满足全部条件时轴运动需要检查冲突
        /// </summary>
        [ResCategory("1.轴冲突条件")]
        [ResDescription("IO冲突条件，满足全部条件时轴运动需要检查冲突")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<IOLimit>), typeof(UITypeEditor))]
        public List<IOLimit> IOOptions { get; set; } = new List<IOLimit>();

        /// <summary>
        /// 轴冲突限制，轴运动允许区间
        /// </summary>
        [ResCategory("2.轴冲突限制")]
        [ResDescription("轴冲突限制，轴运动允许区间")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<AxisLimit>), typeof(UITypeEditor))]
        public List<AxisLimit> AxisLimits { get; set; } = new List<AxisLimit>();

        /// <summary>
        /// IO允许条件
        /// </summary>
        [ResCategory("2.轴冲突限制")]
        [ResDescription("IO允许条件，允许输出的IO")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<IOLimit>), typeof(UITypeEditor))]
        public List<IOLimit> IOOutputs { get; set; } = new List<IOLimit>();


        /// <summary>
        /// Defaults to true, so a new set, or one read from JSON that lacks this field, starts
        /// enabled.
        /// </summary>
        [ResCategory("3.轴冲突启用")]
        [ResDescription("true：启用轴冲突限制 false：不启用轴冲突限制")]
        public bool IsEnabled { get; set; } = true;


        /// <summary>
        /// Only AxisOptions and AxisLimits are shown; the two IO lists never appear. One option
        /// 'Index:1,0-&gt;100' and no limits give 'Options:Index:1,0-&gt;100|Limits:'.
        /// </summary>
        public string GetDisplayText()
        {
            string optionsText = "Options:" + string.Join(";", AxisOptions.Select(a => a.GetDisplayText()));
            string limitsText = "Limits:" + string.Join(";", AxisLimits.Select(a => a.GetDisplayText()));

            return optionsText + "|" + limitsText;
        }
    }

    public class AxisLimit : IComplexDisplay
    {
        [ResCategory("1.轴号")]
        [ResDescription("1.轴号")]
        public int AxisIndex { get; set; }

        [ResCategory("2.轴最小限制")]
        [ResDescription("2.轴最小限制")]
        public int LimitMin { get; set; }

        [ResCategory("3.轴最大限制")]
        [ResDescription("3.轴最大限制")]
        public int LimitMax { get; set; }

        /// <summary>
        /// The position starts at 0 and IsInLimit starts false until a position is assigned.
        /// </summary>
        private int currentPosition = 0;
        /// <summary>
        /// Not serialized, so a deserialized limit has position 0 and IsInLimit false until this
        /// setter runs.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public int CurrentPosition
        {
            get => currentPosition;
            set
            {
                // IsInLimit is recomputed on every assignment, so the same position after an
                // edit of LimitMin or LimitMax, or a first position of 0, is judged afresh.
                // Both bounds are inclusive. With LimitMin 0 and LimitMax 1000, 1000 is in and
                // 1001 is out. If LimitMin > LimitMax, no position is in.
                if (value >= LimitMin && value <= LimitMax)
                {
                    IsInLimit = true;
                }
                else
                {
                    IsInLimit = false;
                }
                currentPosition = value;
            }
        }

        /// <summary>
        /// Writable on its own; a value set here stands only until the next CurrentPosition
        /// assignment recomputes it.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsInLimit { get; set; }
        /// <summary>
        /// Routes string conversion to GetDisplayText, so the item shows as its index and range.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }

        public string GetDisplayText()
        {
            // AxisIndex 3, LimitMin -100 and LimitMax 2000 give 'Index:3,-100->2000'.
            return string.Format("Index:{0},{1}->{2}", AxisIndex, LimitMin, LimitMax);
        }
    }
    public class IOLimit : IComplexDisplay
    {
        [ResCategory("1.IO限制")]
        [ResDescription("IO索引")]
        public int IOIndex { get; set; } = 0;
        /// <summary>
        /// IO限制值
        /// true：输入判断时，IO为true时启用限制条件
        /// false：输入判断时，IO为false时启用限制条件
        /// true：输出判断时，允许输出的IO为 true
        /// </summary>
        [ResCategory("1.IO限制")]
        [ResDescription("IO限制值。输入判断时该值作为启用判断值，输出判断时该值作为允许输出值")]
        public bool IOSignal { get; set; }

        public string GetDisplayText()
        {
            // IOIndex 5 with IOSignal true gives '5--True', because bool.ToString capitalizes.
            return IOIndex.ToString() + "--" + IOSignal.ToString();
        }
    }


    /// <summary>
    /// Both handles start unsignaled, so a first WaitOne blocks until Set is called; each Set
    /// releases one waiter and then resets itself. Every instance creates its own pair.
    /// </summary>
    public class AxisMovingStay
    {
        public int Position { get; set; }
        public int Velocity { get; set; }
        public System.Threading.AutoResetEvent MoveHandle { get; set; } = new System.Threading.AutoResetEvent(false);
        public System.Threading.AutoResetEvent MoveSendHandle { get; set; } = new System.Threading.AutoResetEvent(false);
    }
}
