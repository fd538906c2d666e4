/*
 * Routes messages by tag string. Each tag maps to a Subscribers collection, and Publish calls
 * every subscriber's SubMethod with the subscriber itself and two parameters. A tag's entry is
 * created on its first successful subscription and dropped when its last subscriber is removed by
 * name or delegate, or by RemoveSubscribers. PubSubCenter gives the process one shared center,
 * created on the first call to GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calnoren.Common.PubSub
{
    public class PubSubCenter : SimplePubSubCenter
    {
        private static PubSubCenter inst;
        public static PubSubCenter GetInstance()
        {
            // The private constructor leaves GetInstance as the only way to obtain this center.
            if (inst == null) inst = new PubSubCenter();
            return inst;
        }
        private PubSubCenter()
        {
        }
    }
    /// <summary>
    /// 消息中心简单实现版
    /// </summary>
    public class SimplePubSubCenter : IPubSubCenter
    {
        private readonly Dictionary<string, Subscribers> subMap = new Dictionary<string, Subscribers>();

        /// <summary>
        /// 订阅者注册
        /// </summary>
        /// <param name="tag">标记</param>
        /// <param name="method">订阅者方法(使用默认订阅类)</param>
        /// <returns>是否订阅成功</returns>
        public bool Subscribe(string tag, Func<ISubscriber, object, object, object> method)
        {
            SimpleSubscriber simple = new SimpleSubscriber();
            // The hash code serves as the unique name. If that name is already present under the
            // tag, Add refuses it and false is returned.
            simple.SubscriberName = simple.GetHashCode().ToString();
            simple.SubMethod = method;

            return Subscribe(tag, simple);
        }

        /// <summary>
        /// 订阅者注册
        /// </summary>
        /// <param name="tag">标记</param>
        /// <param name="subscribe">订阅者</param>
        /// <returns>是否订阅成功</returns>
        public bool Subscribe(string tag, ISubscriber subscribe)
        {
            if (tag == null || subscribe == null) return false;

            // For an existing tag, the result is Add's, which is false for a duplicate name.
            if (subMap.ContainsKey(tag))
            { 
                Subscribers subscribers = subMap[tag];
                return subscribers.Add(subscribe);
            }
            else
            {
                Subscribers subscribers = new Subscribers();
                // The new collection is stored only after a successful add, so this path never
                // maps a tag to an empty collection.
                if (!subscribers.Add(subscribe))
                    return false;
                subMap.Add(tag, subscribers);
                return true;
            }
        }

        /// <summary>
        /// 发布消息
        /// </summary>
        /// <param name="tag">标记</param>
        /// <param name="param1">参数1</param>
        /// <param name="param2">参数2</param>
        public void Publish(string tag, object param1, object param2, bool isAsync = false)
        {
            if (tag == null) return;
            Subscribers subscribers = GetSubscribers(tag);
            if (subscribers == null) return;
            // This walks a copy of the subscriber list taken before any handler runs, so a handler
            // that subscribes or unsubscribes during a synchronous publish does not disturb the walk.
            IEnumerator<ISubscriber> enumerator = subscribers.GetEnumerator();
            if (enumerator == null) return;
            List<ISubscriber> snapshot = new List<ISubscriber>();
            while (enumerator.MoveNext())
                snapshot.Add(enumerator.Current);
            enumerator = snapshot.GetEnumerator();

            while (enumerator.MoveNext())
            {
                ISubscriber sub = enumerator.Current;
                if (sub == null || sub.SubMethod == null) continue;
                // Synchronous delivery follows subscription order, and an exception from one
                // handler stops the rest. Asynchronous delivery gives each handler its own Task,
                // whose exceptions reach no caller. Handler return values are discarded in both
                // modes.
                if (!isAsync)
                    sub.SubMethod(sub, param1, param2);
                else
                    Task.Run(() =>
                    {
                        // Each loop iteration declares its own sub, so every task calls the
                        // subscriber it was started for.
                        sub.SubMethod(sub, param1, param2);
                    });
            }
        }

        /// <summary>
        /// 获取标记的订阅者列表
        /// </summary>
        /// <param name="tag">标记</param>
        /// <returns></returns>
        public Subscribers GetSubscribers(string tag)
        {
            // Returns the live collection, not a copy, so changes made through it affect later
            // publishes.
            if (!subMap.ContainsKey(tag))
                return null;
            return subMap[tag];
        }

        /// <summary>
        /// 获取标记的订阅者
        /// </summary>
        /// <param name="tag">标记</param>
        /// <param name="name">订阅者名字</param>
        /// <returns></returns>
        public ISubscriber GetSubscriber(string tag, string name)
        {
            Subscribers subscribers = GetSubscribers(tag);
            if (subscribers == null) return null;
            return subscribers.GetSubscriber(name);
        }

        /// <summary>
        /// 删除指定的订阅者
        /// </summary>
        /// <param name="tag">标记</param>
        /// <param name="name">订阅者名字</param>
        /// <returns></returns>
        public bool RemoveSubscriber(string tag, string name)
        {
            Subscribers subscribers = GetSubscribers(tag);
            if (subscribers == null) return false;
            if (!subscribers.Rmv(name)) return false;

            // Dropping the empty tag makes GetSubscribers return null once the last subscriber is
            // gone.
            if (subscribers.GetCount() == 0)
                subMap.Remove(tag);

            return true;
        }

        /// <summary>
        /// 删除指定的订阅者
        /// </summary>
        /// <param name="tag">标记</param>
        /// <param name="method"></param>
        /// <returns></returns>
        public bool RemoveSubscriber(string tag, Func<ISubscriber, object, object, object> method)
        {
            Subscribers subscribers = GetSubscribers(tag);
            if (subscribers == null) return false;
            // Rmv by delegate reports true even when nothing matched, so for an existing tag this
            // method returns true in that case as well.
            if (!subscribers.Rmv(method)) return false;

            if (subscribers.GetCount() == 0)
                subMap.Remove(tag);

            return true;
        }

        /// <summary>
        /// 删除指定标记的所有订阅者
        /// </summary>
        /// <param name="tag">标记</param>
        /// <returns></returns>
        public bool RemoveSubscribers(string tag)
        {
            Subscribers subscribers = GetSubscribers(tag);
            if (subscribers == null) return false;
            // The collection itself is not cleared, so a reference obtained earlier from
            // GetSubscribers still lists the old subscribers.
            subMap.Remove(tag);
            return true;
        }
    }
}
