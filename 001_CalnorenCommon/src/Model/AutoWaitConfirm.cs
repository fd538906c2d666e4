using System.Threading;

namespace Calnoren.Common.Model
{
    // 占用UI主线程实现一个简单的同步阻塞功能
    public class AutoWaitConfirm
    {
        /// <summary>
        /// Auto-reset: one Set releases a single waiter and then the handle closes again.
        /// </summary>
        public AutoResetEvent WaitHandle { get; set; } = new AutoResetEvent(false);
        public object InputObj { get; set; }
        public object ResultObj { get; set; }
        public bool IsTimeout { get; set; } = false;
    }
}
