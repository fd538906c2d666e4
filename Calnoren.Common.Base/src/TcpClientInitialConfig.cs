/*
 * Adds a remote endpoint and a keep-alive choice to the shared TCP settings, for a client that
 * connects out to a server. RemoteIpAddress has no default and RemotePort defaults to 0, so a new
 * config carries no endpoint until both are set. IsKeepAlive defaults to true.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Net.Sockets;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// TCP客户端配置，只针对客户端使用
    /// </summary>
    [Device("TcpClientWrap", "TCP客户端基类初始化配置", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class TcpClientInitialConfig : TcpCommInitialConfigBase
    {
        [ResCategory("通信设置")]
        [ResDisplayName("远程IP"), ResDescription("指定远程IP地址。客户端指定远程连接IP地址，服务端暂不需要")]
        public string RemoteIpAddress { get; set; }

        [ResCategory("通信设置")]
        [ResDisplayName("远程端口"), ResDescription("指定端口。客户端指定远程连接端口，服务端暂不需要")]
        public Int32 RemotePort { get; set; }

        [ResCategory("通信设置")]
        [ResDisplayName("保持连接"), ResDescription("客户端与服务端是否保持长连接。False的情况下连接中断在未主动通信的情况下不去再次发起连接")]
        public bool IsKeepAlive { get; set; } = true;

    }
}
