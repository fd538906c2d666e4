/*
 * Abstract AGV device that keeps its current position, task status and battery level, and raises a
 * timestamped event from each setter when the stored value changes. Init creates BatteryHandle
 * unsignaled and Stop signals it, so Init must run before Stop. Monitoring, alarm reset and
 * post-call feedback are left to subclasses through the abstract IMonitor members.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// agv基类
    /// </summary>
    public abstract class AGVBase : DeviceBase, IMonitor
    {
        #region 事件声明

        /// <summary>
        /// 当前AGV位置变更事件
        /// </summary>
        public event Action<DateTime, string> OnAGVPositoinChanged;
        /// <summary>
        /// AGV任务状态变更事件
        /// </summary>
        public event Action<DateTime, AGVTaskStatus> OnAGVTaskStatusChanged;
        /// <summary>
        /// AGV电池状态变更事件
        /// </summary>
        public event Action<DateTime, float,float> OnAGVBatteryLvlChanged;

        /// <summary>
        /// AGV输出变更事件
        /// </summary>
        public event Action<DateTime, Common.Model.IODefinition> OnAGVIOChanged;
        #endregion

        #region 外部可访问参数属性
        /// <summary>
        /// 智能指针互转
        /// </summary>
        public virtual AGVInitialConfigBase IConfig => InitialConfig as AGVInitialConfigBase;

        /// <summary>
        /// Null until the first assignment. The setter stores blank values silently and raises
        /// OnAGVPositoinChanged only for non-blank ones, so A → "" → A raises the event for each A
        /// but not for the blank.
        /// </summary>
        private string currentPosition;
        /// <summary>
        /// 当前AGV位置
        /// </summary>
        public string CurrentPosition
        {
            get => currentPosition;
            set
            {
                if (currentPosition != value)
                {
                    currentPosition = value;
                    if (!string.IsNullOrWhiteSpace(currentPosition))
                    {
                        OnAGVPositoinChanged?.Invoke(DateTime.Now, currentPosition);
                    }
                }
            }
        }
        /// <summary>
        /// Starts at None. A change into None is stored without an event, so only changes to a
        /// non-None status reach OnAGVTaskStatusChanged.
        /// </summary>
        private AGVTaskStatus taskStatus = AGVTaskStatus.None;
        /// <summary>
        /// 当前AGV任务状态
        /// </summary>
        public AGVTaskStatus TaskStatus
        {
            get => taskStatus;
            set
            {
                if (taskStatus != value)
                {
                    taskStatus = value;
                    if (taskStatus != AGVTaskStatus.None)
                    {
                        OnAGVTaskStatusChanged?.Invoke(DateTime.Now, taskStatus);
                    }
                }
            }
        }

        private float batteryLvl;
        /// <summary>
        /// AGV电池电量
        /// </summary>
        public float BatteryLvl
        {
            get => batteryLvl;
            set
            {
                if (batteryLvl != value)
                {
                    // The previous level is captured before the overwrite so the event carries
                    // both values, e.g. 80 → 75 raises (now, 80, 75). Exact float comparison means
                    // any nonzero difference raises it.
                    float oldVal = batteryLvl;
                    batteryLvl = value;
                    OnAGVBatteryLvlChanged?.Invoke(DateTime.Now, oldVal, batteryLvl);
                }
            }
        }
        #endregion

        /// <summary>
        /// 电量等待句柄
        /// </summary>
        protected ManualResetEvent BatteryHandle;

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void Init()
        {
            // Created unsignaled, so anything waiting on the handle blocks until it is set.
            BatteryHandle = new ManualResetEvent(false);
        }

        /// <summary>
        /// 停止
        /// </summary>
        protected override void Stop()
        {
            // Signalling releases every thread blocked on BatteryHandle; this throws if Init has
            // not created the handle yet.
            BatteryHandle.Set();
        }

        #region IMonitor
        /// <summary>
        /// 监听AGV状态
        /// </summary>
        public abstract void Monitor();

        /// <summary>
        /// 复位报警
        /// </summary>
        public abstract void ResetAlarm();

        /// <summary>
        /// 监听调用完成后的反馈
        /// </summary>
        public abstract void OnMethodInvoked(IMonitorSet monitorSet);
        #endregion
    }
}
