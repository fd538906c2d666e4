using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// MQ类
    /// 继承DeviceBase类
    /// </summary>
    public abstract class MessageQueueBase : DeviceBase
    {
        /// <summary>
        /// 抽象发送数据
        /// </summary>
        /// <typeparam name="T">接口类型</typeparam>
        /// <param name="t">泛型类型</param>
        /// <param name="isSendChannel">是否发送通道</param>
        /// <returns></returns>
        public abstract ResponseMessage SendMsg<T>(T t, bool isSendChannel = true) where T : IRemoteMessage;
        /// <summary>
        /// 远程消息事件
        /// </summary>
        public event Action<DateTime, IRemoteMessage> OnRemoteMessageReceived;
        /// <summary>
        /// 远程消息接收器
        /// </summary>
        /// <param name="dt">时间</param>
        /// <param name="msg">消息接口</param>
        public virtual void RemoteMessageReceived(DateTime dt, IRemoteMessage msg)
        {
            // Subclasses overriding this must call the base method, or subscribers never receive
            // the message.
            OnRemoteMessageReceived?.Invoke(dt, msg);
        }
    }
}
