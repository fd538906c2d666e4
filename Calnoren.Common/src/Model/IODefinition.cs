using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// IO定义：设备上一个IO点及其说明
    /// </summary>
    public class IODefinition : IOItem
    {
        [ResCategory("IO设置")]
        [ResDescription("IO说明")]
        [ResDisplayName("IO说明")]
        public string Description { get; set; } = "";

        /// <summary>
        /// Type, index and description, e.g. "INPUT 3 启动按钮".
        /// </summary>
        public override string GetDisplayText()
        {
            return $"{base.GetDisplayText()} {Description}";
        }
    }
}
