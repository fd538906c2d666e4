/*
 * Holds the settings a TCP server device reads when it starts listening and when it handles
 * incoming messages, with property-grid attributes for editing them. TcpDataBind is the
 * per-connection state each pending read carries, so partial messages and split characters stay
 * with their own client.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// TCP通信初始化配置基类
    /// </summary>
    [Device("TcpListenerWrap", "TCP服务端基类初始化配置", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class TcpCommInitialConfigBase : InitialConfigBase, IMonitorConfig<TcpMonitorSet>
    {
        /// <summary>
        /// When false, received messages are still raised and stored for replies, but no monitor
        /// set is checked.
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("true：启动监听 false：关闭监听")]
        [ResDisplayName("监听启用")]
        public bool IsEnableMonitor { get; set; }

        [Browsable(false)]
        public int MonitorInterval { get; set; }

        [Browsable(false)]
        public int MonitorTimeout { get; set; }

        /// <summary>
        /// Must parse with IPAddress.Parse; a blank or whitespace value makes startup fail.
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("指定IP地址。服务器端指定监听IP，客户端指定本地通信IP地址")]
        [ResDisplayName("本地IP")]
        public string LocalIpAddress { get; set; }

        /// <summary>
        /// Zero makes startup fail, so the listener cannot be left to pick any free port.
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("指定端口。服务器端指定监听开启端口，客户端指定本地通信端口")]
        [ResDisplayName("本地端口")]
        public int LocalPort { get; set; }

        /// <summary>
        /// 获取所有检测信息设置
        /// </summary>
        /// <returns></returns>
        public List<IMonitorSet> GetAllMonitorSet()
        {
            // Returns the live list, not a copy, so changes made by callers affect this config.
            return MonitorSetCollection;
        }

        /// <summary>
        /// Only enabled TcpMonitorSet entries are checked; other IMonitorSet types in the list are
        /// skipped.
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("监听操作配置集合")]
        [ResDisplayName("监听配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<TcpMonitorSet>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<IMonitorSet> MonitorSetCollection { get; set; } = new List<IMonitorSet>();

        /// <summary>
        /// Sizes each client's read buffer; a read that fills it is taken as part of a longer
        /// message. Example: 5000 bytes arriving as reads of 2048, 2048 and 904 are joined and
        /// raised once, at the 904-byte read.
        /// </summary>
        [ResCategory("其他设置")]
        [ResDescription("数据缓冲区大小，单位：byte")]
        [ResDisplayName("数据缓冲区大小")]
        public int BufferLimit { get; set; } = 2048;

        /// <summary>
        /// Milliseconds each client's reply wait may take before it reports a timeout.
        /// </summary>
        [ResCategory("其他设置")]
        [ResDescription("数据读取超时，单位：ms")]
        [ResDisplayName("数据读取超时")]
        public int ReadTimeout { get; set; } = 3000;
    }

    /// <summary>
    /// 绑定的客户端SOCKET信息
    /// </summary>
    public class TcpDataBind
    {
        public TcpClient Client { get; set; }

        /// <summary>
        /// 带无效位
        /// </summary>
        public byte[] DataBuffer { get; set; }

        /// <summary>
        /// 数据字符串
        /// </summary>
        public string DataStrBuffer { get; set; } = "";

        /// <summary>
        /// Keeps the bytes of a character split between two reads until the next read completes it
        /// </summary>
        public Decoder DataDecoder { get; } = Encoding.UTF8.GetDecoder();
    }
}
