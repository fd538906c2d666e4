using System;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 远端消息（通过网络通讯收到的远端消息），发送的消息
    /// </summary>
    public interface IRemoteMessage
    {
        /// <summary>
        /// ID
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        string MessageType { get; set; }
        /// <summary>
        /// 是否要求响应
        /// </summary>
        bool IsEcho { get; set; }
        /// <summary>
        /// 是否已返回响应
        /// </summary>
        bool EnableEcho { get; set; }
        /// <summary>
        /// 解析消息
        /// </summary>
        /// <returns>返回解析消息结果</returns>
        ResponseMessage ResolveMessage(DateTime dt);
    }
}
