/*
 * Holds the serial settings that ModbusASCIICommBase.Init reads: the port name, the baud rate
 * (kept as text and parsed there), parity, data bits and stop bits. It also holds a read/write
 * timeout and a read wait time, both in milliseconds. Resource-based attributes describe each
 * value for a property grid, and the port and baud rate use their own type converters. StopBits
 * defaults to None, which Init skips when it configures the port.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.ComponentModel;
using System.IO.Ports;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Registered under the same ModbusASCIIComm key as the device and its operation config, and
    /// marked as the initial-config type.
    /// </summary>
    [Device("ModbusASCIIComm", "ModbusASCII通信基类初始化配置", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class ModbusASCIIInitialConfigBase : InitialConfigBase
    {

        /// <summary>
        /// 串口号
        /// </summary>
        [ResCategory("通信设置")]
        [ResDisplayName("串口号")]
        [ResDescription("串口号，默认为COM1")]
        [TypeConverter(typeof(SerialPortConverter))]
        public string Port { get; set; } = "COM1";

        /// <summary>
        /// 波特率
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("波特率")]
        [TypeConverter(typeof(BaudRateConverter))]
        [ResDisplayName("波特率")]
        public string BaudRate { get; set; } = "9600";

        /// <summary>
        /// 奇偶校验位
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("奇偶校验位")]
        [ResDisplayName("校验位")]
        public Parity Parity { get; set; } = Parity.None;

        /// <summary>
        /// 数据位
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("数据位")]
        [ResDisplayName("数据位")]
        public int DataBits { get; set; } = 8;

        /// <summary>
        /// 停止位
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("停止位")]
        [ResDisplayName("停止位")]
        public StopBits StopBits { get; set; } = StopBits.None;

        /// <summary>
        /// 超时时间，单位为ms
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("读写超时，单位为ms")]
        [ResDisplayName("读写超时")]
        public int Timeout { get; set; } = 0;

        /// <summary>
        /// 读取时等待时间
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("读取时等待时间，单位为ms")]
        [ResDisplayName("读取时等待时间")]
        public int ReadWaitTime { get; set; } = 10;

    }
}
