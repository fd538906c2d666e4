/*
 * Partial AGV device class that exposes the initial configuration cast to its AGV type and keeps
 * position, task status and battery level in properties whose setters raise change events only
 * when the stored value really differs. It also creates a battery wait handle in Init and signals
 * it in Stop, so Stop relies on Init having run first.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;

using System;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// AGV设备基类
    /// </summary>
    public abstract partial class AGVBase : DeviceBase, IMonitor
    {
        /// <summary>
        /// 获取当前实例的 AGV图基于初始配置
        /// </summary>
        /// <returns>如果实例的类型将AGV图为 AGV图基于初始配置并且不为空 <see langword="null"/>, 否则 <see langword="null"/></returns>
        public virtual AGVInitialConfigBase IConfig => this.InitialConfig as AGVInitialConfigBase;

        #region AGV属性

        /// <summary>
        /// AGV当前位置
        /// </summary>
        public string CurrentPosition
        {
            get => currentPosition;
            set
            {
                // Assigning the same value again neither stores nor notifies, so duplicate
                // position reports raise no event.
                if (currentPosition != value)
                {
                    currentPosition = value;

                    // 当AGV当前位置更新且不为空时引发AGV位置发生改变事件
                    if (!string.IsNullOrWhiteSpace(currentPosition))
                    {
                        // A null or blank position is still stored but not announced, so a change
                        // from "A" to "" updates silently.
                        OnAGVPositoinChanged?.Invoke(DateTime.Now, currentPosition);
                    }
                }
            }
        }

        /// <summary>
        /// AGV当前任务状态
        /// </summary>
        public AGVTaskStatus TaskStatus
        {
            get => taskStatus;
            set
            {
                if (taskStatus != value)
                {
                    taskStatus = value;

                    // 当AGV任务状态发生改变且不为AGVTaskStatus.None引发AGV任务状态发生改变事件
                    if (taskStatus != AGVTaskStatus.None)
                    {
                        // Returning to None is stored without notifying subscribers.
                        OnAGVTaskStatusChanged?.Invoke(DateTime.Now, taskStatus);
                    }
                }
            }
        }

        /// <summary>
        /// AGV当前电池信息
        /// </summary>
        public float BatteryLvl
        {
            get => batteryLvl;
            set
            {
                // Floats are compared exactly, so even a tiny change raises the event.
                if (batteryLvl != value)
                {
                    // The old value is kept before overwriting so handlers receive both; 80 then
                    // 75 invokes with (now, 80, 75).
                    float oldValue = batteryLvl;
                    batteryLvl = value;
                    OnAGVBatteryLvlChanged?.Invoke(DateTime.Now, oldValue, batteryLvl);
                }
            }
        }

        #endregion AGV属性

        #region 事件

        /// <summary>
        /// 当AGV当前位置发生改变时引发
        /// </summary>
        public event Action<DateTime, string> OnAGVPositoinChanged;

        /// <summary>
        /// 当AGV当前任务状态发生改变时引发
        /// </summary>
        public event Action<DateTime, AGVTaskStatus> OnAGVTaskStatusChanged;

        /// <summary>
        /// 当AGV当前电池信息发生改变时引发
        /// </summary>
        public event Action<DateTime, float, float> OnAGVBatteryLvlChanged;

        /// <summary>
        /// 当AGV IO发生跳变时引发
        /// </summary>
        public event Action<DateTime, IODefinition> OnAGVIOChanged;

        #endregion 事件

        #region 实现抽象方法

        /// <summary>
        /// 初始化方法
        /// </summary>
        protected override void Init()
        {
            // The handle starts non-signaled, so anything waiting on it blocks until Stop.
            this.BatteryHandle = new System.Threading.ManualResetEvent(false);
        }

        /// <summary>
        /// 停止方法
        /// </summary>
        protected override void Stop()
        {
            // Being manual-reset, the handle stays signaled after Set and releases every waiter.
            this.BatteryHandle.Set();
        }
        #endregion 实现抽象方法
    }
}
