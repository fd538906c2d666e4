using System;
using System.Collections.Concurrent;

namespace Calnoren.Common.PubSub
{
    /// <summary>
    /// 发布订阅
    /// </summary>
    public interface IPublisher
    {
        /// <summary>
        /// 发布标签
        /// </summary>
        string PublishTag { get; set; }

        /// <summary>
        /// 发布数据
        /// </summary>
        object PublishData { get; set; }
    }

    /// <summary>
    /// 订阅者
    /// </summary>
    public interface ISubscriber
    {
        /// <summary>
        /// 订阅者名称
        /// </summary>
        string SubscriberName { get; set; }

        /// <summary>
        /// 接收处理
        /// </summary>
        Func<ISubscriber, object, object, object> SubMethod { get; set; }
    }

    /// <summary>
    /// 发布订阅中心
    /// </summary>
    public interface IPubSubCenter
    {
        /// <summary>
        /// 订阅
        /// </summary>
        /// <param name="tag">标签</param>
        /// <param name="method">回调</param>
        /// <returns>成功</returns>
        public bool Subscribe(string tag, Func<ISubscriber, object, object, object> method);

        /// <summary>
        /// 订阅
        /// </summary>
        /// <param name="tag">标签</param>
        /// <param name="subscribe">事件</param>
        /// <returns>成功</returns>
        public bool Subscribe(string tag, ISubscriber subscribe);

        /// <summary>
        /// 发布
        /// </summary>
        /// <param name="tag">发布标签</param>
        /// <param name="param1">数据</param>
        /// <param name="param2">数据</param>
        /// <param name="isAsync">异步</param>
        public void Publish(string tag, object param1, object param2, bool isAsync);

        /// <summary>
        /// Tag下的所有订阅者
        /// </summary>
        /// <param name="tag">标签</param>
        /// <returns>订阅者集合</returns>
        public Subscribers GetSubscribers(string tag);

        /// <summary>
        /// Tag下的名称订阅者
        /// </summary>
        /// <param name="tag">标签</param>
        /// <param name="name">名称</param>
        /// <returns>订阅者</returns>
        public ISubscriber GetSubscriber(string tag, string name);

        /// <summary>
        /// 移除订阅者
        /// </summary>
        /// <param name="tag">标签</param>
        /// <param name="name">名称</param>
        /// <returns>成功</returns>
        public bool RemoveSubscriber(string tag, string name);

        /// <summary>
        /// 移除标签的所有订阅者
        /// </summary>
        /// <param name="tag">标签</param>
        /// <returns>成功</returns>
        public bool RemoveSubscribers(string tag);
    }
}
