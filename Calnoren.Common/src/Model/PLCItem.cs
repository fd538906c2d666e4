/*
 * Describes one PLC register operation: a register code and starting word address, how many
 * registers it spans, a list of register values, and a timestamp taken when the item is created.
 * GetDisplayText builds a one-line summary from these fields, and ToString returns that same
 * summary.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// PLC操作地址相关
    /// </summary>
    public class PLCItem : IComplexDisplay
    {
        [ResCategory("通信设置")]
        [ResDescription("字地址索引")]
        [ResDisplayName("寄存器字地址")]
        public int Address { get; set; }

        [ResCategory("通信设置")]
        [ResDescription("地址类型，寄存器代码")]
        [ResDisplayName("寄存器代码")]
        public string RegisterCode { get; set; } = "";


        /// <summary>
        /// Defaults to 1. This code never compares it with ItemValues.Count, so the summary shows
        /// both exactly as set.
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("操作寄存器长度")]
        [ResDisplayName("操作寄存器长度")]
        public int ItemLength { get; set; } = 1;


        [ResCategory("通信设置")]
        [ResDescription("寄存器数据")]
        [ResDisplayName("寄存器数据")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> ItemValues { get; set; } = new List<int>();


        /// <summary>
        /// Set when the item is constructed; read-only in the property grid.
        /// </summary>
        [ResCategory("时间戳")]
        [ResDescription("时间戳")]
        [ResDisplayName("时间戳")]
        [ReadOnly(true)]
        public DateTime OpTimeStamp { get; set; } = DateTime.Now;

        public string GetDisplayText()
        {
            string strValue = "";
            // An empty value list leaves the summary ending at the length. ItemValues [5,7] adds
            // "数值：5,7".
            if (ItemValues.Count > 0)
            {
                strValue = "数值：" + string.Join(",", ItemValues);
            }
            // The address is zero-padded to at least 4 digits. Example: RegisterCode "D", Address
            // 12, ItemLength 2 gives "起始地址D0012，长度2。".
            return $"起始地址{RegisterCode}{Address.ToString().PadLeft(4, '0')}，长度{ItemLength}。{strValue}";
        }

        /// <summary>
        /// Shows the same text as GetDisplayText wherever the item is converted to a string.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }
    }
}
