/*
 * Carries input, result and timeout flag with a ManualResetEvent that, once set, stays signaled
 * until reset.
 */
using System.Threading;

namespace Calnoren.Common.Model
{
    // 占用UI主线程实现一个简单的同步阻塞功能
    public class ManualWaitConfirm
    {
        public ManualResetEvent WaitHandle { get; set; } = new ManualResetEvent(false);
        public object InputObj { get; set; }
        public object ResultObj { get; set; }
        public bool IsTimeout { get; set; } = false;
    }
}
