using System.Threading;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// Counts one tick per 1000 ms and raises OnTimeout once when the count reaches MaxLimit, then
    /// stops. The default of 250 is about 250 s.
    /// </summary>
    public class TimeOutHelper
    {
        private const int TIMEINTERVAL = 1000;

        public int MaxLimit { get; set; } = 250;

        public event OnTimeoutDelegate OnTimeout;

        public System.Threading.Timer MonitorTimer { get; set; }

        //是否手动暂停计时
        private bool isPause = false;

        private int timeTick = 0;

        #region - constructor function -



        public TimeOutHelper()
        {
            InitialTimer();
        }

        /// <summary>
        /// 初始化计时器
        /// </summary>
        void InitialTimer()
        {
            // An infinite due time creates the timer idle until Start is called.
            MonitorTimer = new System.Threading.Timer(new TimerCallback(OnTimeTick), null, Timeout.Infinite, TIMEINTERVAL);
        }

        private void OnTimeTick(dynamic state)
        {
            // Pause stops counting but the timer keeps firing, and Resume continues from the saved
            // count.
            if (!isPause)
            {
                timeTick++;
            }

            if (timeTick >= MaxLimit)
            {
                // Stopped before the handler runs, so a handler slower than one tick cannot be
                // raised again. It runs on a thread-pool thread, so handlers that touch controls
                // must marshal to the UI thread.
                Stop();
                OnTimeout?.Invoke();
            }
        }

        public TimeOutHelper(int limit)
        {
            MaxLimit = limit;
            InitialTimer();
        }

        public void Start()
        {
            // Start always restarts the count from zero.
            timeTick = 0;
            MonitorTimer.Change(0, TIMEINTERVAL);
        }

        /// <summary>
        /// 暂停计时器
        /// </summary>
        public void Pause()
        {
            isPause = true;
        }

        /// <summary>
        /// 恢复计时器
        /// </summary>
        public void Resume()
        {
            isPause = false;
        }

        /// <summary>
        /// 停止计时器
        /// </summary>
        public void Stop()
        {
            MonitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        #endregion - constructor function -
    }

}
