using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 串口操作配置
    /// </summary>
    [Device("SerialPortComm", "串口通信基类", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class SerialPortOperationConfig : OperationConfigBase
    {
        /// <summary>
        /// 写入数据
        /// </summary>
        [ResCategory("写入内容")]
        [ResDescription("写入内容"), ResDisplayName("写入内容")]
        public string WriteData { get; set; }
    }
}
