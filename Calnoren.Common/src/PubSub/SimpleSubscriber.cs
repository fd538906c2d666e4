/*
 * A plain ISubscriber holding a name and a callback. SimplePubSubCenter creates one for each
 * delegate subscription and names it by its hash code.
 */
using System;

namespace Calnoren.Common.PubSub
{
    public class SimpleSubscriber : ISubscriber
    {
        /// <summary>
        /// 订阅者名称,唯一
        /// </summary> 
        public string SubscriberName
        {
            get; set;
        }
        /// <summary>
        /// 发布者通过调用订阅者的该方法与其通信
        /// </summary>
        public Func<ISubscriber, Object, Object, Object> SubMethod
        {
            get; set;
        }
    }
}
