using Calnoren.Common.Interface;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 设备与其操作配置的绑定
    /// </summary>
    public class DeviceOpBind
    {
        /// <summary>
        /// 设备Id
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// 操作配置
        /// </summary>
        public IOperationConfig OpConfig { get; set; }
    }
}
