/*
 * Keeps per-axis state for a motion card in dictionaries keyed by axis index, implements the pause
 * and resume hooks of the device lifecycle, and declares the motion primitives a card driver must
 * supply. Pause closes the shared step handle, then flags and closes the per-axis handle of each
 * enabled axis set for immediate pause. Resume clears every flag and opens every per-axis handle
 * before it reopens the shared step handle. StateChange calls these hooks after the state is
 * already DSPause or DSOpen, and both take the same static lock, so the two never interleave
 * across card instances.
 */
using Calnoren.Common.Model;
using System.Collections.Concurrent;
using Timer = System.Threading.Timer;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 运动板卡基类的轴状态、暂停控制和板卡驱动需实现的运动方法
    /// </summary>
    public abstract partial class MotionCardBase
    {
        /// <summary>
        /// 立即暂停标识的锁
        /// </summary>
        protected static readonly object _motionImmediatePauseLock;

        /// <summary>
        /// 轴已报警标识，已报警的轴不再由极限计时器重复报警
        /// </summary>
        protected Dictionary<int, bool> _axisAlarmRaisedFlag = new Dictionary<int, bool>();

        /// <summary>
        /// 轴停留在极限位置的报警计时器
        /// </summary>
        protected Dictionary<int, Timer> _axisLimitTimer = new Dictionary<int, Timer>();

        /// <summary>
        /// 轴运动状态，由 Monitor 轮询更新
        /// </summary>
        public List<AxisMovingStatus> AxisStatusList { get; set; } = new List<AxisMovingStatus>();

        /// <summary>
        /// 轴立即暂停标识：为 true 时轴运动结束后等待恢复并重新执行
        /// </summary>
        protected ConcurrentDictionary<int, bool> axisImmediatePauseFlag = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// 轴暂停后恢复标识：为 false 时轴不再执行运动
        /// </summary>
        protected ConcurrentDictionary<int, bool> axisPauseResumeFlag = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// 轴立即暂停句柄，无信号时轴运动前等待
        /// </summary>
        protected Dictionary<int, ManualResetEvent> axisImmediatePauseHandleDict = new Dictionary<int, ManualResetEvent>();

        /// <summary>
        /// 复位中，复位时不执行绝对运动
        /// </summary>
        protected bool _isResetting = false;

        /// <summary>
        /// 暂停句柄，无信号时运行步骤在下一阶段前等待
        /// </summary>
        protected ManualResetEvent _pauseHandle = new ManualResetEvent(true);

        /// <summary>
        /// 暂停：运行步骤在下一阶段前等待，启用立即暂停的轴在下一次运动前等待
        /// </summary>
        protected override void Pause()
        {
            // The shared handle is reset first, so running steps block at their next wait even
            // before any axis flag is set.
            _pauseHandle.Reset();
            lock (_motionImmediatePauseLock)
            {
                // OfType skips axis settings that are not AxisSetting. Only enabled axes with
                // IsImmediatePause are paused, and other axes keep moving until the step handle
                // stops them.
                IConfig.AxisSettings.OfType<AxisSetting>().Where(a => a.IsAxisEnabled && a.IsImmediatePause).ToList().ForEach(a =>
                {
                    axisImmediatePauseFlag[a.AxisIndex] = true;
                    // The dictionary indexer requires a handle already registered for every such
                    // axis index. A missing key throws KeyNotFoundException, which StateChange
                    // turns into DSExcept.
                    axisImmediatePauseHandleDict[a.AxisIndex].Reset();
                });
            }
        }

        /// <summary>
        /// 恢复：释放暂停的运行步骤和轴
        /// </summary>
        protected override void Resume()
        {
            lock (_motionImmediatePauseLock)
            {
                // Every known flag is cleared, including flags for axes that the last Pause did
                // not touch.
                axisImmediatePauseFlag.Keys.ToList().ForEach(k => axisImmediatePauseFlag[k] = false);
                axisImmediatePauseHandleDict.Values.ToList().ForEach(h => h.Set());
            }
            // The step handle opens last, so axes are free again before the steps that command
            // them continue.
            _pauseHandle.Set();
        }

        /// <summary>
        /// 单轴绝对运动
        /// </summary>
        public abstract bool P2PMoveAbs(MovingOption optionPara);

        /// <summary>
        /// 单轴回原点
        /// </summary>
        public abstract bool P2PGoHome(MovingOption optionPara);

        /// <summary>
        /// Jog停止
        /// </summary>
        public abstract bool JogStop(MovingOption optionPara);

        /// <summary>
        /// Jog运动，方向由运动模式决定
        /// </summary>
        public abstract bool JogMove(MovingOption optionPara);

        /// <summary>
        /// 开始/结束二维位置比较输出
        /// </summary>
        public abstract bool PositionCompare2D(bool isStart, PositionCompareParam compareParam = null);

        /// <summary>
        /// 直线插补运动
        /// </summary>
        public abstract bool LineCoordinate(List<MovingOption> movingOps);

        /// <summary>
        /// 读取板卡IO
        /// </summary>
        public abstract List<IOItem> GetMonitorValues();

        /// <summary>
        /// 读取轴运动状态
        /// </summary>
        public abstract List<AxisMovingStatus> GetAxisMovingStatus();
    }
}
