/*
 * Debounces an alarm signal with one one-shot timer per warning set. A generation counter and a
 * null check stop a callback from a cancelled or replaced timer from reporting. For example,
 * Start(500, true) at 0 ms followed by Start(500, false) at 200 ms is ignored, and true is
 * reported at 500 ms. If Cancel and a new Start happen in between, the old callback sees a stale
 * generation and returns. The callback runs outside the lock.
 */
using Calnoren.Common.Interface;
using Timer = System.Threading.Timer;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 报警信号去抖检查：信号与当前报警状态不同时开始计时，计时到达后回调新的状态；
    /// 计时期间信号回到当前状态则取消。窗口内信号反复变化时以最初的判定为准，重复开始不重新计时。
    /// </summary>
    public class WarningSetDebounceTimerCheck
    {
        private readonly Action<IWarningSet, bool> _onTimeDone;
        private readonly object _lock = new object();
        private Timer _timer;
        /// <summary>
        /// Incremented on each real start. A callback queued by a disposed timer can still run, and
        /// this value identifies it as stale.
        /// </summary>
        private int _generation;
        private bool _isOn;

        /// <summary>
        /// 检查的报警设置
        /// </summary>
        public IWarningSet WarningSet { get; }

        public WarningSetDebounceTimerCheck(IWarningSet warningSet, Action<IWarningSet, bool> onTimeDone)
        {
            WarningSet = warningSet;
            _onTimeDone = onTimeDone;
        }

        /// <summary>
        /// 开始计时，debounceTime 毫秒后以 isOn 回调；已在计时中时不做任何操作
        /// </summary>
        public void StartTimerCheck(int debounceTime, bool isOn)
        {
            lock (_lock)
            {
                if (_timer != null)
                    return;
                _isOn = isOn;
                int generation = ++_generation;
                // Timeout.Infinite makes the timer fire once. The period is never repeated.
                _timer = new Timer(_ => TimeDone(generation), null, debounceTime, Timeout.Infinite);
            }
        }

        /// <summary>
        /// 取消计时
        /// </summary>
        public void CancelTimerCheck()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void TimeDone(int generation)
        {
            bool isOn;
            lock (_lock)
            {
                // 已取消或已重新开始的计时不再回调
                if (generation != _generation || _timer == null)
                    return;
                _timer.Dispose();
                _timer = null;
                isOn = _isOn;
            }
            // Called outside the lock, so other threads calling Start or Cancel are not blocked
            // while the handler runs.
            _onTimeDone(WarningSet, isOn);
        }
    }
}
