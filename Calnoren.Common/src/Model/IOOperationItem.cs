using Calnoren.Common.Helper;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// IO操作项：一个IO点及其检查值（预检查、确认时为期望值，输出时为写入值）
    /// </summary>
    public class IOOperationItem : IComplexDisplay
    {
        /// <summary>
        /// Picked from IOItemSource in the property grid; only index and type are kept.
        /// </summary>
        [ResCategory("IO操作")]
        [ResDescription("操作的IO，从执行设备的IO定义中选择")]
        [ResDisplayName("IO")]
        [TypeConverter(typeof(IOItemSelectorConverter))]
        public IOItem IOItem { get; set; } = new IOItem();

        [ResCategory("IO操作")]
        [ResDescription("预检查和确认时为期望值，输出时为写入值")]
        [ResDisplayName("检查值")]
        [TypeConverter(typeof(EnumDescriptionConverter<EnumHelper.IOValue>))]
        public EnumHelper.IOValue CheckValue { get; set; } = EnumHelper.IOValue.TRUE;

        /// <summary>
        /// The IO definitions of the execute device, set by IOOperationItemCollectionEditor before
        /// editing. It is not saved with the config.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<IODefinition> IOItemSource { get; set; } = new List<IODefinition>();

        /// <summary>
        /// The IO text (with its description when IOItemSource defines it) and the check value,
        /// e.g. "INPUT 3 启动按钮 开启".
        /// </summary>
        public string GetDisplayText()
        {
            var definition = IOItemSource?.FirstOrDefault(d => d.IOIndex == IOItem?.IOIndex && d.IOType == IOItem?.IOType);
            var ioText = definition?.GetDisplayText() ?? IOItem?.GetDisplayText() ?? "";
            return $"{ioText} {CheckValue.GetEnumDescription()}";
        }
    }
}
