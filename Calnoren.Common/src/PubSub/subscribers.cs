/*
 * Keeps one tag's subscribers in two places. A dictionary keyed by SubscriberName enforces unique
 * names and serves lookups and removal, and a list keeps subscription order for enumeration. Every
 * add, remove and clear updates both, so the two hold the same subscribers.
 */
using System;
using System.Collections.Generic;

/*****************************************************************
 * 采用订阅者/发布者模式，订阅者订阅指定消息类型，发布者向有特定tag标记的订阅者发布消息、相应订阅者接收消息
 */
namespace Calnoren.Common.PubSub
{
    /// <summary>
    /// 订阅者消息列表
    /// </summary>
    public class Subscribers
    {
        ///用于Rmv方法遍历查找
        private readonly Dictionary<string, ISubscriber> subMap = new Dictionary<string, ISubscriber>();
        /// <summary>
        /// 用于普通遍历
        /// </summary>
        private readonly List<ISubscriber> subList = new List<ISubscriber>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public Subscribers()
        {
        }

        /// <summary>
        /// 添加订阅者
        /// </summary>
        /// <param name="sub">订阅者接口</param>
        /// <returns>是否已添加</returns>
        public bool Add(ISubscriber sub)
        {
            // Duplicate names are rejected, so the first subscriber with a name keeps it. A null
            // SubscriberName makes the dictionary throw ArgumentNullException.
            if ((sub == null) || (subMap.ContainsKey(sub.SubscriberName)))
                return false;
            subMap.Add(sub.SubscriberName, sub);
            subList.Add(sub);
            return true;
        }

        /// <summary>
        /// 删除订阅者
        /// </summary>
        /// <param name="sub">订阅者接口</param>
        /// <returns>是否移除成功</returns>
        public bool Rmv(ISubscriber sub)
        {
            if (sub == null || !subMap.ContainsKey(sub.SubscriberName))
                return false;
            subMap.Remove(sub.SubscriberName);
            subList.Remove(sub);
            return true;
        }


        /// <summary>
        /// 根据名字删除订阅者
        /// </summary>
        /// <param name="name">订阅者名字</param>
        /// <returns>是否移除成功</returns>
        public bool Rmv(string name)
        {
            if (!subMap.ContainsKey(name))
                return false;

            // The stored object is fetched first so the same instance is removed from the list.
            ISubscriber sub = subMap[name];
            subMap.Remove(name);
            subList.Remove(sub);
            return true;
        }

        /// <summary>
        /// 根据订阅方法删除订阅者
        /// </summary>
        /// <param name="method">订阅方法</param>
        /// <returns>是否移除成功</returns>
        public bool Rmv(Func<ISubscriber, object, object, object> method)
        {
            // Matching names are collected first and removed afterwards, because a dictionary
            // cannot be changed while it is being enumerated. Delegates compare equal when they
            // share target and method, so one handler subscribed under several names is removed
            // from all of them.
            List<string> names = new List<string>();

            try
            {
                foreach (var pair in subMap)
                {
                    if (pair.Value == null) continue;
                    if (pair.Value.SubMethod == method)
                        names.Add(pair.Key);
                }
                for (int i = 0; i < names.Count; i++)
                {
                    subList.Remove(subMap[names[i]]);
                    subMap.Remove(names[i]);
                }
                names.Clear();
                // True is returned whether or not anything matched; false comes only after an
                // exception.
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// 是否包含订阅者
        /// </summary>
        /// <param name="sub"></param>
        /// <returns></returns>
        public bool Contains(ISubscriber sub)
        {
            if ((sub == null) || (!subMap.ContainsKey(sub.SubscriberName)))
                return false;
            return true;
        }

        /// <summary>
        /// 取得订阅者
        /// </summary>
        /// <param name="name">订阅者名字</param>
        /// <returns></returns>
        public ISubscriber GetSubscriber(string name)
        {
            if (!subMap.ContainsKey(name))
                return null;
            return subMap[name];
        }

        /// <summary>
        /// 清空所有订阅者
        /// </summary>
        public void Clear()
        {
            subMap.Clear();
            subList.Clear();
        }

        public IEnumerator<ISubscriber> GetEnumerator()
        {
            // Enumerates the live list. Adding or removing while it is being walked makes the
            // enumerator throw, which is why Publish copies it first.
            return subList.GetEnumerator();
        }

        public int GetCount()
        {
            // The count is taken from the map, which always matches the list.
            return subMap.Count;
        }
    }
}
