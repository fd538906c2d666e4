/*
 * Defines alarm settings that share the IWarningSet contract: a reset placeholder, a simple set,
 * and PLC and IO sets that point at a signal and can be filled from one comma-separated text line
 * through GetWarningSet. Configured fields carry resource attributes for property-grid editing.
 * Runtime state such as CurrentStatus, SourceDevice and the trigger times is hidden from the grid,
 * and in the PLC and IO sets it is also left out of JSON. In the simple, PLC and IO sets
 * DisplayText just calls GetDisplayText. GetWarningSet returns true when it fills the object, but
 * the reset and simple sets return true without reading the text.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// Has no grid attributes and no IComplexDisplay, so it carries no editable settings of its
    /// own.
    /// </summary>
    public class ResetWaringSet : IWarningSet
    {
        /// <summary>
        /// Always shows nothing, and GetWarningSet accepts any text without parsing it.
        /// </summary>
        public string DisplayText { get =>  ""; }

        /// <summary>
        /// Every property here except WarningLvl has no initializer, so strings start as null and
        /// dates as DateTime's default value.
        /// </summary>
        public bool TriggerValue { get ; set ; }
        public string WarningCode { get; set; }
        public string WarningDescription { get; set; }
        public WarningLevel WarningLvl { get; set; } = WarningLevel.Warning;
        public bool CurrentStatus { get; set; }
        public string SourceDevice { get; set; }
        public DateTime TriggerTime { get; set; }
        public DateTime LastTriggerTime { get; set; }

        public bool GetWarningSet(string txt)
        {
            return true;
        }
    }

    /// <summary>
    /// 简单警报设置
    /// 警报级别：常规警报
    /// 警报原因：没有原因给字符串
    /// 原因代码：没有代码
    /// 警报来源：""
    /// </summary>
    public class SimpleWarningSet : IWarningSet,IComplexDisplay
    {
        public SimpleWarningSet() { }
        public string DisplayText { get => GetDisplayText(); }

        public bool TriggerValue { get; set; }
        public string WarningCode { get; set; }
        public string WarningDescription { get; set; }
        public WarningLevel WarningLvl { get; set; } = WarningLevel.Warning;
        /// <summary>
        /// Starts as active, unlike the PLC and IO sets which start inactive.
        /// </summary>
        public bool CurrentStatus { get; set; } = true;
        public string SourceDevice { get; set; } = "";
        /// <summary>
        /// The initializer stamps the time the object was built, not a real trigger, and
        /// LastTriggerTime keeps its default value.
        /// </summary>
        public DateTime TriggerTime { get; set; } = DateTime.Now;

        public DateTime LastTriggerTime { get; set; }

        public string GetDisplayText()
        {
            // A null WarningDescription concatenates as empty, which leaves only the level
            // description and the full-width colon.
            return Common.Helper.EnumHelper.GetEnumDescription(WarningLvl) + "： "+ WarningDescription;
        }

        public bool GetWarningSet(string txt)
        {
            return true;
        }
    }

    /// <summary>
    /// PLC 警报设置
    /// 警报触发值：高电平触发（默认）
    /// 信号防抖动时间：0ms（默认）
    /// 警报级别：常规警报（默认）
    /// 警报来源：""（默认）
    /// 警报索引
    /// </summary>
    public class PLCWarningSet :  IComplexDisplay, IWarningSet
    {
        /// <summary>
        /// Word and bit indexes are shown together as "word:bit" at the start of the display text.
        /// </summary>
        [ResCategory("索引设置")]
        [ResDescription("PLC警报索引——字索引")]
        [ResDisplayName("警报字索引")]
        public int WarningIndex_Word { get; set; }
        [ResCategory("索引设置")]
        [ResDescription("PLC警报索引——位索引")]
        [ResDisplayName("警报位索引")]
        public int WarningIndex_Bit { get; set; }
        [ResCategory("触发设置")]
        [ResDescription("true：高电平触发报警 false：低电平触发报警")]
        [ResDisplayName("警报值")]
        public bool TriggerValue { get; set; } = true;
        [ResCategory("触发设置")]
        [ResDescription("信号防抖动时间设置，该时间长度内的信号反复变化不做触发。单位：ms")]
        [ResDisplayName("信号防抖动时间")]
        public int TriggerDebounceTime { get; set; } = 0;
        [ResCategory("警报内容")]
        [ResDescription("警报代码")]
        [ResDisplayName("警报代码")]
        public string WarningCode { get; set; } = "";
        [ResCategory("警报内容")]
        [ResDescription("警报描述")]
        [ResDisplayName("警报描述")]
        public string WarningDescription { get; set; } = "";

        [ResCategory("级别设置")]
        [ResDescription("警报级别")]
        [ResDisplayName("警报级别")]
        [TypeConverter(typeof(Common.Helper.EnumDescriptionConverter<WarningLevel>))]
        public WarningLevel WarningLvl { get; set; } = WarningLevel.Warning;

        /// <summary>
        /// Runtime state is marked JsonIgnore so saved configs do not persist it.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public bool CurrentStatus { get; set; } = false;
        [Browsable(false)]
        [JsonIgnore]
        public string SourceDevice { get; set; } = "";
        [Browsable(false)]
        [JsonIgnore]
        public DateTime TriggerTime { get; set; } = DateTime.Now;

        [Browsable(false)]
        [JsonIgnore]
        public DateTime LastTriggerTime { get; set; }

        [Browsable(false)]
        public string DisplayText { get => GetDisplayText(); }

        public string GetDisplayText()
        {
            // For example, word 3, bit 5, code E01 and description Door give "3:5-E01-Door".
            return $"{WarningIndex_Word}:{WarningIndex_Bit}-{WarningCode}-{WarningDescription}";
        }

        /// <summary>
        /// Expected text is code,description,word,bit; any fields beyond four are ignored. Empty
        /// fields are dropped before indexing, so a blank field shifts the later ones left.
        /// </summary>
        public bool GetWarningSet(string txt)
        {
            if (!string.IsNullOrWhiteSpace(txt))
            {
                var warningItems = txt.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // When there are fewer than four non-empty fields, the method returns false and
                // leaves every property as it was.
                if (warningItems.Length >= 4)
                {
                    this.WarningCode = warningItems[0];
                    this.WarningDescription = warningItems[1];
                    // The level is forced back to Warning whatever it was before, because the text
                    // has no level field.
                    this.WarningLvl = WarningLevel.Warning;
                    // int.Parse throws on a non-numeric index instead of returning false, and by
                    // then code, description and level have already been overwritten.
                    this.WarningIndex_Word = int.Parse(warningItems[2]);
                    this.WarningIndex_Bit = int.Parse(warningItems[3]);                 
                    return true;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// IO警报设置
    /// 信号防抖动时间：0ms（默认）
    /// 警报级别：常规警报（默认）
    /// 警报来源：""（默认）
    /// 警报索引
    /// </summary>
    public class IOWarningSet : IComplexDisplay, IWarningSet
    {
        [ResCategory("触发设置")]
        [ResDescription("当该触发索引的值与设置的TriggerValue相同时，警报触发")]
        [ResDisplayName("触发索引")]
        public int TriggerIndex { get; set; }
        [ResCategory("警报设置")]
        [ResDisplayName("警报类型")]
        [ResDescription("警报设置：运动板卡 IO 类型（IN OUT）")]
        public Common.Helper.EnumHelper.IOType IOType { get; set; }
        [ResCategory("触发设置")]
        [ResDescription("true：高电平触发报警 false：低电平触发报警")]
        [ResDisplayName("触发值")]
        public bool TriggerValue { get; set; } = true;



        /// <summary>
        /// 信号防抖动时间机制：防止因为信号抖动产生报警，可认为是一种滤波机制。
        /// 通过本设置，设置滤波器的时间窗口，在该时间窗口内的信号状态变化不做触发。
        /// </summary>
        /// 滤波器的判断逻辑：在时间窗口开始后，该时间窗口内的信号状态变化不做触发，如果多次反复变化，以最初的判定结果为准
        [ResCategory("触发设置")]
        [ResDescription("信号防抖动时间设置，该时间长度内的信号反复变化不做触发。单位：ms")]
        [ResDisplayName("信号防抖动时间")]
        public int TriggerDebounceTime { get; set; } = 0;

        /// <summary>
        /// Unlike the PLC set, code and description have no initializers, so they start as null and
        /// show as empty in the display text.
        /// </summary>
        [ResCategory("警报内容")]
        [ResDescription("警报代码")]
        [ResDisplayName("警报代码")]
        public string WarningCode { get; set; }
        [ResCategory("警报内容")]
        [ResDescription("警报描述")]
        [ResDisplayName("警报描述")]
        public string WarningDescription { get; set; }
        [ResCategory("级别设置")]
        [ResDescription("警报级别")]
        [ResDisplayName("警报级别")]
        [TypeConverter(typeof(Common.Helper.EnumDescriptionConverter<WarningLevel>))]
        public WarningLevel WarningLvl { get; set; } = WarningLevel.Warning;
        [Browsable(false)]
        [JsonIgnore]
        public bool CurrentStatus { get; set; } = false;
        [Browsable(false)]
        [JsonIgnore]
        public string SourceDevice { get; set; } = "";
        [Browsable(false)]
        [JsonIgnore]
        public DateTime TriggerTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Unlike the PLC set, LastTriggerTime starts at construction time instead of DateTime's
        /// default value.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public DateTime LastTriggerTime { get; set; } = DateTime.Now;
        
        [Browsable(false)]
        public string DisplayText { get => GetDisplayText(); }

        public string GetDisplayText()
        {          
            // The IO type's enum description comes first, for example "<IOType
            // description>:E02-Door open".
            return $"{Common.Helper.EnumHelper.GetEnumDescription(IOType)}:{WarningCode}-{WarningDescription}";
        }

        /// <summary>
        /// Expected text is code,description,index,triggerValue,ioType; a trigger value of 1 means
        /// true and any other integer means false.
        /// </summary>
        public bool GetWarningSet(string txt)
        {
            if (!string.IsNullOrWhiteSpace(txt))
            {
                var warningItems = txt.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Five non-empty fields are required here; with fewer, the method returns false
                // and changes nothing.
                if (warningItems.Length >= 5)
                {
                    this.WarningCode = warningItems[0];
                    this.WarningDescription = warningItems[1];
                    this.WarningLvl = WarningLevel.Warning;
                    // As in the PLC set, a non-numeric field makes int.Parse throw after code,
                    // description and level have already been overwritten.
                    this.TriggerIndex = int.Parse(warningItems[2]);
                    // For example "E02,Door open,12,1,0" sets index 12, TriggerValue true and
                    // IOType cast from 0, while a fourth field of 0 or 2 gives false.
                    this.TriggerValue = (int.Parse(warningItems[3]) == 1) ? true : false;
                    // The cast accepts any integer, including values that are not defined in
                    // IOType.
                    this.IOType = (Common.Helper.EnumHelper.IOType)(int.Parse(warningItems[4]));
                    return true;
                }
            }
            return false;
        }
    }
}
