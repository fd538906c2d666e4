/*
 * Bundles an auto-resetting wait signal with an input, a result and a timeout flag for a blocking
 * handoff. It also holds settings for an optional minimum wait: a threshold, random bounds for the
 * total time and a timeout-warning limit, all in milliseconds.
 */
using System.Threading;

namespace Calnoren.Common.Model
{
    // 占用UI主线程实现一个简单的同步阻塞功能
    public class AutoWaitConfirm
    {
        /// <summary>
        /// Starts unsignaled; each Set releases one waiter, then resets by itself.
        /// </summary>
        public AutoResetEvent WaitHandle { get; set; } = new AutoResetEvent(false);
        public object InputObj { get; set; }
        public object ResultObj { get; set; }
        public bool IsTimeout { get; set; } = false;

        /// <summary>
        /// 是否启用检测最短耗时等待（关闭时不等待）
        /// </summary>
        public bool IsEnabled { get; set; } = false;
        /// <summary>
        /// 检测耗时判断值，单位ms
        /// </summary>
        public int DefectTime { get; set; }
        /// <summary>
        /// 检测总耗时随机取值的下限和上限，单位ms
        /// </summary>
        public int DefectTimeMin { get; set; }
        public int DefectTimeMax { get; set; }
        /// <summary>
        /// 等待超过该值时记录超时警告，单位ms
        /// </summary>
        public int TimeoutWaring { get; set; }
    }
}
