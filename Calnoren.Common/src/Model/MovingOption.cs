/*
 * Configures one multi-axis move and the settings objects it nests. MovingOption pairs AxisIndexes
 * with Destinations by position and adds mode, velocity, timeout, pause, interpolation IO,
 * look-ahead and position-compare settings. Axis names are not stored with the move:
 * SetAxisSetting hands in a settings list that GetDisplayText and AxisIndexConvert both read to
 * turn indexes into names. Until it is called, names come out blank and the converter's table is
 * empty. PositionCompareParam, ComparePositionSetting and CoordinateIOOp are plain holders, with
 * their own display text where they implement it.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 多轴运动控制参数
    /// </summary>
    [Device("MovingOption", "运动配置", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class MovingOption : OperationConfigBase, IComplexDisplay
    {
        /// <summary>
        /// String conversion goes through GetDisplayText, so the move shows as its mode and axes.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }
        /// <summary>
        /// Lists each axis as index-name, plus its destination when one exists at the same
        /// position, after the mode's enum description. AxisIndexes [1,2], Destinations [100] and
        /// axis 1 named X give '&lt;mode&gt;  1-X：100 ;2-'. Destinations beyond the axis count are
        /// not shown.
        /// </summary>
        public string GetDisplayText()
        {
            List<string> pars = new List<string>();
            for (int i = 0; i < AxisIndexes.Count; i++)
            {
                // The first setting with a matching index supplies the name; no match, or a null
                // name, yields an empty name.
                string txt = _axisSettingList.FirstOrDefault(u => u.AxisIndex == AxisIndexes[i])?.AxisName ?? "";
                txt = $"{AxisIndexes[i]}-{txt}";
                if (i < Destinations.Count)
                {
                    txt += $"：{Destinations[i]}";
                }
                pars.Add(txt);
            }
            return EnumHelper.GetEnumDescription(MoveMode) + "  " + string.Join(" ;", pars);
        }

        /// <summary>
        /// A null argument is ignored and the previous list is kept. The list is stored by
        /// reference, so later changes to the caller's list show here too.
        /// </summary>
        public void SetAxisSetting(List<IAxisSetting> settings)
        {
            if (settings != null)
                this._axisSettingList = settings;
        }

        /// <summary>
        /// 运动模式
        /// </summary>
        [ResCategory("运动配置")]
        [ResDisplayName("运动模式")]
        [ResDescription("运动模式。刀向跟随目前只支持齿轮模式相对坐标移动。")]
        [TypeConverter(typeof(EnumDescriptionConverter<MotionMode>))]
        public MotionMode MoveMode { get; set; } = MotionMode.AbsoluteP2P;

        #region 坐标系轴信号及速度
        /// <summary>
        /// Destinations[i] is the target of AxisIndexes[i]; nothing forces the two lists to the
        /// same length.
        /// </summary>
        [ResCategory("运动配置")]
        [ResDisplayName("\t\t运动轴索引")]
        [ResDescription("AxisIndex：运动轴索引")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> AxisIndexes { get; set; } = new List<int>();

        [ResCategory("运动配置")]
        [ResDisplayName("\t目标位置")]
        [ResDescription("Destination：目标位置")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> Destinations { get; set; } = new List<int>();

        //运动参数
        [ResCategory("运动配置")]
        [ResDisplayName("速度参数")]
        [ResDescription("VelocityPara：速度参数")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public VelocityPara VelocityPara { get; set; } = new VelocityPara();

        /// <summary>
        /// The default -1 is below zero, the case its description leaves out of the end-velocity
        /// setup.
        /// </summary>
        [ResCategory("运动配置")]
        [ResDisplayName("结束速度")]
        [ResDescription("结束速度参数，用于插补结束配置。小于0时不参与配置")]
        public double Velocity_End { get; set; } = -1;

        /// <summary>
        /// Milliseconds; the default is 0.
        /// </summary>
        [ResCategory("超时设置")]
        [ResDescription("超时设置，单位：ms")]
        [ResDisplayName("运动超时")]
        public int MovingTimeout { get; set; } = 0;
        #endregion


        [ResCategory("暂停配置")]
        [ResDescription("暂停配置，启用该配置，运动中收到暂停信号，该运动立即停止")]
        [ResDisplayName("启用立即暂停")]
        public bool IsImmediatePause { get; set; } = false;

        #region 插补运动有效
        [ResCategory("插补运动相关")]
        [ResDescription("IO操作")]
        [ResDisplayName("IO操作")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CoordinateIOOp IOOperation { get; set; } = new CoordinateIOOp();

        /// <summary>
        /// Default 0, which its description says turns look-ahead off.
        /// </summary>
        [ResCategory("插补运动相关")]
        [ResDisplayName("前瞻缓存")]
        [ResDescription("前瞻缓存区域大小。仅针对插补运动。设置为0时不启用前瞻功能")]
        public int LookAheadBuf { get; set; } = 0;
        #endregion

        #region 位置比较
        [ResCategory("位置比较相关")]
        [ResDisplayName("位置比较参数")]
        [ResDescription("位置比较参数")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PositionCompareParam PositionCompareParam { get; set; } = new PositionCompareParam();
        #endregion

        /// <summary>
        /// Internal so that AxisIndexConvert can read it; replaced through SetAxisSetting.
        /// </summary>
        internal List<IAxisSetting> _axisSettingList = new List<IAxisSetting>();
    }

    /// <summary>
    /// 位置比较参数配置相关
    /// </summary>
    public class PositionCompareParam : IComplexDisplay
    {
        #region 位置比较相关信号及参数配置
        [ResCategory("位置比较配置")]
        [ResDescription("执行位置比较的轴索引")]
        [ResDisplayName("\t轴索引")]
        public int AxisIndex { get; set; }

        /// <summary>
        /// Defaults to encoder data with pulse output and a starting level of 0.
        /// </summary>
        [ResCategory("位置比较配置")]
        [ResDescription("位置比较数据来源")]
        [ResDisplayName("数据来源")]
        [TypeConverter(typeof(EnumDescriptionConverter<PositionCompareSource>))]
        public PositionCompareSource CompareSource { get; set; } = PositionCompareSource.Encoder;

        [ResCategory("位置比较配置")]
        [ResDescription("输出方式")]
        [ResDisplayName("输出方式")]
        [TypeConverter(typeof(EnumDescriptionConverter<PositionComparePulseType>))]
        public PositionComparePulseType PulseType { get; set; } = PositionComparePulseType.Pulse;

        [ResCategory("位置比较配置")]
        [ResDescription("初始电平")]
        [ResDisplayName("初始电平")]
        public int StartLevel { get; set; } = 0;

        /// <summary>
        /// Pulse time in microseconds, default 100.
        /// </summary>
        [ResCategory("位置比较配置")]
        [ResDescription("脉冲输出时间，单位us")]
        [ResDisplayName("脉冲输出时间")]
        public int TimeElasped { get; set; } = 100;

        [ResCategory("位置比较配置")]
        [ResDescription("true：绝对位置比较 false：相对位置比较")]
        [ResDisplayName("绝对位置")]
        public bool IsAbsoluteCompare { get; set; } = true;

        /// <summary>
        /// Channel 1 and channel 2 points are kept as separate lists; these two, not
        /// ComparePositionCollection, are what GetDisplayText shows.
        /// </summary>
        [ResCategory("位置比较配置")]
        [ResDescription("通道1位置比较点位")]
        [ResDisplayName("通道1位置比较点位")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> ComparePositions_1 { get; set; } = new List<int>();

        [ResCategory("位置比较配置")]
        [ResDescription("通道2位置比较点位")]
        [ResDisplayName("通道2位置比较点位")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> ComparePositions_2 { get; set; } = new List<int>();

        [ResCategory("位置比较配置")]
        [ResDisplayName("全部位置比较点位")]
        [ResDescription("全部位置比较点位")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<ComparePositionSetting>), typeof(UITypeEditor))]
        public List<ComparePositionSetting> ComparePositionCollection { get; set; } = new List<ComparePositionSetting>();

        public override string ToString()
        {
            return GetDisplayText();
        }

        /// <summary>
        /// Null or empty channel lists are skipped. AxisIndex 2, absolute compare, channel 1 [10,
        /// 20] and an empty channel 2 give '轴2绝对位置：通道1：10 20； '.
        /// </summary>
        public string GetDisplayText()
        {
            string channelText = "";
            if (ComparePositions_1 != null && ComparePositions_1.Count > 0)
            {
                channelText += "通道1：" + string.Join(" ", ComparePositions_1) + "； ";
            }
            if (ComparePositions_2 != null && ComparePositions_2.Count > 0)
            {
                channelText += "通道2：" + string.Join(" ", ComparePositions_2) + " ";
            }
            return $"轴{AxisIndex}{(IsAbsoluteCompare ? "绝对位置" : "相对位置")}：{channelText}";
        }
        #endregion
    }

    /// <summary>
    /// One entry of ComparePositionCollection: ChannelNum with its list of points. It has no
    /// display text of its own.
    /// </summary>
    public class ComparePositionSetting
    {
        [ResCategory("位置比较点位")]
        [ResDescription("输出通道数")]
        [ResDisplayName("输出通道数")]
        public int ChannelNum { get; set; }

        [ResCategory("位置比较点位")]
        [ResDescription("位置比较点位信息")]
        [ResDisplayName("位置比较点位信息")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> ComparePosition { get; set; } = new List<int>();
    }

    /// <summary>
    /// IO_Bits and IO_Values are parallel lists; nothing here checks that their lengths match.
    /// </summary>
    public class CoordinateIOOp : IComplexDisplay
    {
        #region 插补运动IO配置
        [ResCategory("插补运动IO配置")]
        [ResDescription("IO操作位数索引，从0开始")]
        [ResDisplayName("IO点位")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> IO_Bits { get; set; } = new List<int>();

        [ResCategory("插补运动IO配置")]
        [ResDescription("IO操作数值")]
        [ResDisplayName("IO设置值")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> IO_Values { get; set; } = new List<int>();
        #endregion
        public override string ToString()
        {
            return GetDisplayText();
        }
        public string GetDisplayText()
        {
            // Bits [0, 3] with values [1, 0] give '点位：0 3, 设置值：1 0'.
            return "点位：" + string.Join(" ", IO_Bits) + ", 设置值：" + string.Join(" ", IO_Values);
        }
    }

    public class AxisIndexConvert : ComboBoxItemTypeConvert
    {
        /// <summary>
        /// Builds a map from axis index text to axis name out of the edited MovingOption's settings
        /// list; for any other instance the map is empty. Because it assigns through the indexer, a
        /// repeated index keeps the last name instead of throwing as Add would.
        /// </summary>
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();

            if (context.Instance is MovingOption item)
            {
                item._axisSettingList.ForEach(a =>
                {
                    table[a.AxisIndex.ToString()] = a.AxisName;
                });
            }
            return table;
        }
    }
}
