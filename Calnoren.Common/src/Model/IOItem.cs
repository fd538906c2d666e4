using Calnoren.Common.Helper;
using System.ComponentModel;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// IO点：索引、类型及当前值
    /// </summary>
    public class IOItem : IComplexDisplay
    {
        [ResCategory("IO设置")]
        [ResDescription("IO索引，从0开始")]
        [ResDisplayName("IO索引")]
        public int IOIndex { get; set; }

        [ResCategory("IO设置")]
        [ResDescription("IO类型（INPUT OUTPUT）")]
        [ResDisplayName("IO类型")]
        public EnumHelper.IOType IOType { get; set; } = EnumHelper.IOType.INPUT;

        /// <summary>
        /// The value read from the device. It is a run-time reading, so the property grid does not
        /// show it.
        /// </summary>
        [Browsable(false)]
        public EnumHelper.IOValue IOValue { get; set; } = EnumHelper.IOValue.FALSE;

        /// <summary>
        /// Type and index, e.g. "INPUT 3".
        /// </summary>
        public virtual string GetDisplayText()
        {
            return $"{IOType.GetEnumDescription()} {IOIndex}";
        }

        public override string ToString()
        {
            return GetDisplayText();
        }
    }
}
