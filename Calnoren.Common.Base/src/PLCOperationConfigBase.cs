/*
 * Abstract base for PLC operation configs. It holds a read or write direction, which defaults to
 * Read and is shown by its enum description, and a list of PLC register items edited in a property
 * grid through the complex collection editor.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{

    /// <summary>
    /// Carries no Device attribute; concrete PLC operation configs derive from it.
    /// </summary>
    public abstract class PLCOperationConfigBase : OperationConfigBase
    {
        /// <summary>
        /// PLC操作类型
        /// </summary>
        [ResCategory("读写类型")]
        [ResDisplayName("读写操作")]
        [ResDescription("确认读操作还是写操作")]
        [TypeConverter(typeof(EnumDescriptionConverter<PLCOpType>))]
        public PLCOpType PLCOpType { get; set; } = PLCOpType.Read;

        /// <summary>
        /// PLC地址及数据
        /// </summary>
        [ResCategory("操作地址")]
        [ResDescription("PLC操作的寄存器地址设置")]
        [ResDisplayName("寄存器地址")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<PLCItem>), typeof(UITypeEditor))]
        public List<PLCItem> Items { get; set; } = new List<PLCItem>();
    }
}
