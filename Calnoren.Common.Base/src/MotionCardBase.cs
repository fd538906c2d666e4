/*
 * Drives a motion card on top of the IO device base: it turns operation configs into axis moves,
 * runs staged operation sets, and polls IO and axis status in the background. Start builds
 * per-axis status, alarm flags, limit timers and pause handles for the enabled axes and then
 * launches Monitor, so these maps exist only after Start. RunWrap passes each operation set to
 * RunOperationSet, which calls MoveToPoint, which sends the moves either to linear interpolation
 * or to SingleAxisMoving for each axis. Monitor refreshes CurrentIOs and AxisStatusList, which the
 * IO checks and GetCurrentAxisInfo read, and raises position and alarm events when values change.
 * Each motion step is gated by the device state, the shared pause handle and the per-axis pause
 * flags and handles.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 用于IO控制拓展的类
    /// 调用时通过工作流对各种类进行协调调用
    /// </summary>
    public abstract partial class MotionCardBase : IODeviceBase, IMotionCard, IMotion
    {
        static MotionCardBase()
        {
            // Assigned in the static constructor, so every motion-card instance shares this one
            // lock object.
            _motionImmediatePauseLock = new object();
        }

        /// <summary>
        /// 轴位置变化事件
        /// 先为轴索引，后为当前位置（1um为单位）
        /// </summary>
        public event Action<int, int> OnAxisPositionChanged;

        /// <summary>
        /// 轴参数
        /// </summary>
        public virtual MotionCardInitialConfigBase IConfig => InitialConfig as MotionCardInitialConfigBase;

        /// <summary>
        /// Shared by the servo-alarm path in AxisStatusCheck and the limit-dwell timer path; both
        /// end here with a CSV record and a monitor notification.
        /// </summary>
        public async void AxisAlarmRaised(int axisIndex, string msg)
        {
            // Setting the flag lets OnAxisLimitAlarmRaised skip repeat limit alarms for this axis
            // while the flag stays true.
            _axisAlarmRaisedFlag[axisIndex] = true;
            var warningSet = new SimpleWarningSet
            {
                WarningCode = "轴" + axisIndex,
                WarningDescription = msg,
                TriggerTime = DateTime.Now,
                SourceDevice = this.Name,
                CurrentStatus = true,
            };

            // The CSV record and the monitor notification use the same TriggerTime, so both show
            // one timestamp for the alarm.
            SaveAlarmCSVAsync(warningSet.TriggerTime, this.Name, warningSet);

            //向监听的窗体发送异常状态
            (this as IMonitor).ExecuteMonitorAlarm(warningSet.TriggerTime, this, warningSet);
        }

        /// <summary>
        /// 轴位置变化事件的异步逻辑
        /// </summary>
        public async void AxisPositionChangedAsync(int axisIndex, int currentPosition)
        {
            // The event is raised on the thread pool so subscribers do not hold up the caller; the
            // null-conditional call skips it when nothing is subscribed.
            await Task.Run(() => { OnAxisPositionChanged?.Invoke(axisIndex, currentPosition); });
        }

        /// <summary>
        /// 极限位置停留_轴报警委托方法
        /// </summary>
        protected virtual void OnAxisLimitAlarmRaised(object state)
        {
            // The timer state is the boxed axis index supplied in Start, so it converts back to
            // that index.
            var axisIndex = Convert.ToInt32(state);
            // Timers exist only for enabled axes, and Start gives each of them a flag, so this
            // lookup finds its key.
            if (!_axisAlarmRaisedFlag[axisIndex])
            {
                AxisAlarmRaised(axisIndex, $"轴{axisIndex}停留在极限位置");
            }
        }

        /// <summary>
        /// Only enabled axes get status entries, alarm flags, timers and pause handles; lookups for
        /// other axes in these dictionaries throw. Two enabled settings with the same AxisIndex
        /// make ToDictionary throw an ArgumentException.
        /// </summary>
        protected override void Start()
        {
            //常规赋值
            var axisSettings = IConfig.AxisSettings.Where(a => a.IsAxisEnabled).ToList();
            AxisStatusList = axisSettings.ConvertAll(a => new AxisMovingStatus
            {
                AxisIndex = a.AxisIndex,
                AxisName = a.AxisName
            });
            _axisAlarmRaisedFlag = axisSettings.ToDictionary(a => a.AxisIndex, a => false);
            // Both due time and period are Timeout.Infinite, so no timer fires until something
            // changes it.
            _axisLimitTimer = axisSettings.ToDictionary(a => a.AxisIndex, a => new Timer(OnAxisLimitAlarmRaised, a.AxisIndex, Timeout.Infinite, Timeout.Infinite));
            // Each handle starts signalled, so SingleAxisMoving does not block until the handle is
            // reset.
            axisImmediatePauseHandleDict = axisSettings.ToDictionary(a => a.AxisIndex, a => new ManualResetEvent(true));

            // The poll loop runs on the thread pool, so Start returns without waiting for it.
            Task.Run(() => { this.Monitor(); });
        }

        /// <summary>
        /// 根据轴名称列表获取当前轴坐标
        /// </summary>
        /// <param name="axisName">轴名称列表</param>
        /// <returns>轴位置信息</returns>
        public virtual List<AxisInfo> GetCurrentAxisInfo(params string[] axisName)
        {
            // One entry is added per requested name, in request order; a repeated name gives a
            // repeated entry.
            var ret = new List<AxisInfo>();
            axisName.ToList().ForEach(a =>
            {
                var axisInfo = new AxisInfo() { AxisName = a };
                var axisStatus = AxisStatusList.FirstOrDefault(u => u.AxisName == a);

                // An unknown name reads as 0 rather than failing; for example ("X", "Q") with no
                // axis named Q returns X at its encoder position and Q at 0.
                axisInfo.AxisLocation = axisStatus == null ? (double)0 : Convert.ToDouble(axisStatus.EncPosition);
                ret.Add(axisInfo);
            });

            return ret;
        }

        /// <summary>
        /// 运动控制
        /// 用于轴1D,2D,并同步,XY2D插补,Jog,归零等控制
        /// 各个参数可以通过迭代重写该类或函数来定制需要的控制
        /// 仅支持执行一次完整的运动周期
        /// </summary>
        /// <param name="opConfig">单轴参数结构体或者多轴参数结构体</param>
        /// <returns>轴运动的结果</returns>
        public virtual ResponseMessage MoveToPoint(IOperationConfig opConfig)
        {
            // The result starts at -1, so only a branch that succeeds sets it to 1.
            var ret = new ResponseMessage(-1);

            switch (opConfig)
            {
                // If any op in the collection is LineCoordinate, the whole list goes to
                // LineCoordinate, including its other ops.
                case MotionOperationCollection moCollection:
                    //处理插补运动
                    if (moCollection.MovingOps.Any(u => u.MoveMode == EnumHelper.MotionMode.LineCoordinate))
                    {
                        ret.Result = this.LineCoordinate(moCollection.MovingOps) ? 1 : -1;
                    }
                    else
                    {
                        var resultList = new List<bool>();
                        // Each op runs on its own worker and blocks on its task; an exception
                        // thrown inside reaches the caller wrapped in an AggregateException.
                        Parallel.ForEach(moCollection.MovingOps, movingOp =>
                        {
                            // Clearing the immediate-pause flag and setting the resume flag lets
                            // SingleAxisMoving run its loop once instead of returning early; only
                            // the first axis index of each op is used.
                            axisImmediatePauseFlag[movingOp.AxisIndexes[0]] = false;
                            axisPauseResumeFlag[movingOp.AxisIndexes[0]] = true;

                            var movingResult = this.SingleAxisMoving(movingOp).Result;
                            // List<bool> is not thread-safe, so the parallel workers add their
                            // results under a lock.
                            lock (resultList)
                            {
                                resultList.Add(movingResult);
                            }
                        });
                        // An empty MovingOps list gives an empty result list, and All on it is
                        // true, so the result is 1; results true and false give -1.
                        ret.Result = resultList.All(u => u == true) ? 1 : -1;
                    }
                    break;
                case MovingOption movingOption:
                    if (movingOption.MoveMode == EnumHelper.MotionMode.LineCoordinate)
                    {
                        ret.Result = this.LineCoordinate(new List<MovingOption>() { movingOption }) ? 1 : -1;
                    }
                    else
                    {
                        axisImmediatePauseFlag[movingOption.AxisIndexes[0]] = false;
                        axisPauseResumeFlag[movingOption.AxisIndexes[0]] = true;

                        ret.Result = this.SingleAxisMoving(movingOption).Result ? 1 : -1;
                    }
                    break;
            }

            // Any other config type leaves Result at -1 and is reported as a failure here.
            if (ret.Result != 1)
            {
                ret.Message = "点位运动异常";
            }
            return ret;
        }

        /// <summary>
        /// 单轴运动
        /// </summary>
        /// <param name="optionPara">运动参数结构体</param>
        /// <returns>轴运动的结果</returns>
        public virtual Task<bool> SingleAxisMoving(MovingOption optionPara)
        {
            //异步执行以触发带暂停便利的运动方法
            return Task.Run(() =>
            {
                // Stays false for a disabled axis or an unhandled mode, so those report failure.
                bool ret = false;
                do
                {
                    //运动前检查中止执行标识
                    axisImmediatePauseHandleDict[optionPara.AxisIndexes[0]].WaitOne();
                    // A resume flag set to false ends the move at once and reports success.
                    if (axisPauseResumeFlag.ContainsKey(optionPara.AxisIndexes[0]) && axisPauseResumeFlag[optionPara.AxisIndexes[0]] == false)
                    {
                        return true;
                    }

                    try
                    {
                        //非使能轴不执行运动
                        if (IConfig.AxisSettings.FirstOrDefault(a => a.AxisIndex == optionPara.AxisIndexes[0])?.IsAxisEnabled == true)
                        {
                            switch (optionPara.MoveMode)
                            {
                                case EnumHelper.MotionMode.AbsoluteP2P:
                                    // Absolute moves are refused while a reset is in progress;
                                    // this exits the loop at once with false.
                                    if (_isResetting)
                                    {
                                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, optionPara.AxisIndexes[0].ToString() + "复位中试图启动运动");
                                        return false;
                                    }
                                    ret = P2PMoveAbs(optionPara);
                                    break;
                                case EnumHelper.MotionMode.FindOri:
                                    ret = P2PGoHome(optionPara);
                                    break;
                                case EnumHelper.MotionMode.Jog_Stop:
                                    ret = JogStop(optionPara);
                                    break;
                                case EnumHelper.MotionMode.Jog_Positive:
                                case EnumHelper.MotionMode.Jog_Negative:
                                    ret = JogMove(optionPara);
                                    break;
                                case EnumHelper.MotionMode.PositionCompare_Start:
                                    ret = PositionCompare2D(true, optionPara.PositionCompareParam);
                                    break;
                                case EnumHelper.MotionMode.PositionCompare_End:
                                    ret = PositionCompare2D(false);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the move counts as failed, but the loop still
                        // repeats if the immediate-pause flag is set.
                        ret = false;
                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"轴{optionPara.AxisIndexes[0]}运动异常，{ExceptionHelper.GetExceptionMessage(ex)}");
                    }
                } while (axisImmediatePauseFlag.ContainsKey(optionPara.AxisIndexes[0]) && axisImmediatePauseFlag[optionPara.AxisIndexes[0]] == true);

                return ret;
            });
        }

        /// <summary>
        /// 运行设备流程主体
        /// </summary>
        /// <param name="config">操作配置</param>
        protected override ResponseMessage RunWrap(IOperationConfig config)
        {
            var ret = new ResponseMessage();
            if (config is MotionCardOperationConfigBase motionCardOperationConfig)
            {
                foreach (var operationSet in motionCardOperationConfig.OperationCollection)
                {
                    // Delays are in milliseconds and block the calling thread; zero or negative
                    // skips them.
                    if (operationSet.DelayBefore > 0)
                        Thread.Sleep(operationSet.DelayBefore);

                    ret = this.RunOperationSet(operationSet);
                    if (ret.Result != 1)
                    {
                        // The first failing set stops the collection and skips its own DelayAfter.
                        return ret;
                    }
                    if (operationSet.DelayAfter > 0)
                        Thread.Sleep(operationSet.DelayAfter);
                }
            }
            else if (config is MotionCardOperationSet operationSet)
            {
                if (operationSet.DelayBefore > 0)
                    Thread.Sleep(operationSet.DelayBefore);
                ret = this.RunOperationSet(operationSet);
                // A single set still applies DelayAfter even when it failed.
                if (operationSet.DelayAfter > 0)
                    Thread.Sleep(operationSet.DelayAfter);
            }
            else
            {
                // 其他配置按IO操作配置执行，不是IO操作配置时返回失败
                ret = base.RunWrap(config);
            }

            return ret;
        }

        /// <summary>
        /// 运行设备流程的一步
        /// </summary>
        /// <param name="operationSet">操作集合</param>
        private ResponseMessage RunOperationSet(MotionCardOperationSet operationSet)
        {
            // This starting failure is what comes back when the device is not open at the move
            // stage.
            var ret = new ResponseMessage(false, $"{Name}未运行");

            #region 运行前检查
            // Every stage re-checks Runing, so a stop between stages skips the rest and returns
            // the last result, which is a failure when the move stage did not run.
            if (this.CurrentState == EnumHelper.DeviceState.DSOpen)
            {
                foreach (var preCheck in operationSet.PreCheckIOCollection)
                {
                    //如果暂停事件有信号则监听会进入等待
                    _pauseHandle.WaitOne();
                    EnumHelper.IOValue? value = null;
                    if (CurrentState == EnumHelper.DeviceState.DSOpen)
                    {
                        // The timeout counts down 10 ms per poll; with 50 the sixth poll drops it
                        // to -10 and stops, about 60 ms. Zero or less waits until the value
                        // matches or the device leaves DSOpen.
                        var interval = operationSet.PreCheckIOTimeout;
                        while (CurrentState == EnumHelper.DeviceState.DSOpen)
                        {
                            Thread.Sleep(10);
                            // An IO absent from CurrentIOs reads as null.
                            value = CurrentIOs.FirstOrDefault(u => u.IOIndex == preCheck.IOItem.IOIndex && u.IOType == preCheck.IOItem.IOType)?.IOValue;
                            interval -= 10;

                            if (preCheck.CheckValue == value || (operationSet.PreCheckIOTimeout > 0 && interval < 0))
                            {
                                break;
                            }
                        }
                    }
                    // If the device left DSOpen before a match, the last value read is checked and
                    // the set fails.
                    if (preCheck.CheckValue != value)
                    {
                        ret.Result = -1;
                        ret.Message = $"预检查不通过，配置：{preCheck.GetDisplayText()}，当前值：{value}";
                        return ret;
                    }
                }

                foreach (var axisCheck in operationSet.AxisPositionCheckCollection)
                {
                    var curAxis = this.AxisStatusList.FirstOrDefault(u => u.AxisIndex == axisCheck.AxisIndex);
                    if (curAxis == null)
                    {
                        ret.Result = -1;
                        ret.Message = $"未能获取轴{axisCheck.AxisIndex}的轴信息";
                        return ret;
                    }
                    else
                    {
                        // The encoder position is stored on the check before IsInLimit is read and
                        // is also shown in the failure message.
                        axisCheck.CurrentPosition = curAxis.EncPosition;
                    }

                    if (!axisCheck.IsInLimit)
                    {
                        ret.Result = -1;
                        ret.Message = $"轴{axisCheck.AxisIndex}位置预检失败，当前位置：{curAxis.EncPosition}，要求位置：{axisCheck.LimitMin}-{axisCheck.LimitMax}";
                        return ret;
                    }
                }
            }
            #endregion

            #region 运动
            if (this.CurrentState == EnumHelper.DeviceState.DSOpen)
            {
                _pauseHandle.WaitOne();
                if (this.CurrentState == EnumHelper.DeviceState.DSOpen)
                {
                    // The ops are wrapped in a collection so MoveToPoint takes the collection
                    // branch; an empty list counts as success, and a successful move's response
                    // becomes the set's result.
                    ret = this.MoveToPoint(new MotionOperationCollection() { MovingOps = operationSet.MovingOps });
                    if (ret.Result != 1)
                    {
                        return ret;
                    }
                }
            }
            #endregion

            #region 输出
            if (this.CurrentState == EnumHelper.DeviceState.DSOpen)
            {
                foreach (var ioOut in operationSet.IOOutputCollection)
                {
                    _pauseHandle.WaitOne();//如果暂停事件有信号则监听会进入等待
                    if (this.CurrentState == EnumHelper.DeviceState.DSOpen)
                    {
                        // Each output is written as true only for IOValue.TRUE, and any other
                        // value writes false; the index is narrowed to short.
                        this.WriteOutput((short)ioOut.IOItem.IOIndex, ioOut.CheckValue == EnumHelper.IOValue.TRUE);
                    }
                }
            }
            #endregion

            #region 运行后确认
            if (this.CurrentState == EnumHelper.DeviceState.DSOpen)
            {
                foreach (var ioConfirm in operationSet.IOConfirmCollection)
                {
                    // Uses the same 10 ms countdown as the pre-check, but does not wait on the
                    // pause handle.
                    var interval = operationSet.IOConfirmTimeout;
                    EnumHelper.IOValue? value = null;
                    while (CurrentState == EnumHelper.DeviceState.DSOpen)
                    {
                        Thread.Sleep(10);
                        value = CurrentIOs.FirstOrDefault(u => u.IOIndex == ioConfirm.IOItem.IOIndex && u.IOType == ioConfirm.IOItem.IOType)?.IOValue;
                        interval -= 10;

                        if (ioConfirm.CheckValue == value || (operationSet.IOConfirmTimeout > 0 && interval < 0))
                        {
                            break;
                        }
                    }
                    if (ioConfirm.CheckValue != value)
                    {
                        ret.Result = -1;
                        ret.Message = $"IO确认不通过，配置：{ioConfirm.GetDisplayText()}，当前值：{value}";
                        return ret;
                    }
                }
            }
            #endregion
            // When every stage ran, this is the move's response.
            return ret;
        }


        #region IO监听

        /// <summary>
        /// 监听线程
        /// </summary>
        public override async void Monitor()
        {
            await Task.Run(() =>
            {
                // The loop runs until the device is initialised again or closed; Start launches
                // it, so the state must already be something else.
                while (CurrentState != EnumHelper.DeviceState.DSInit && CurrentState != EnumHelper.DeviceState.DSClose)
                {
                    try
                    {
                        //判断是否运行监听程序，用于界面不需要显示的时候对监听性能的优化
                        if (!IConfig.IsEnableMonitor)
                        {
                            // Returning ends the task, so polling stops rather than pausing while
                            // monitoring is disabled.
                            return;
                        }

                        List<IOItem> valueList = this.GetMonitorValues();//IO监听
                        List<AxisMovingStatus> axisSts = this.GetAxisMovingStatus();//获取轴监听
                        // A null or empty IO or axis read leaves the current lists unchanged.
                        if (valueList == null || valueList.Count == 0 || axisSts == null || axisSts.Count == 0)
                        {
                            // An empty read waits the poll interval before the next poll.
                            Thread.Sleep(IConfig.MonitorInterval < 10 ? 10 : IConfig.MonitorInterval);
                            continue;
                        }

                        //获取新值并对比
                        if (this.CurrentIOs.Count == valueList.Count)
                        {
                            //这里如果直接使用引用会发生因为属性变动导致检查失效
                            var tempNew = new List<IOItem>(valueList);
                            var tempOld = new List<IOItem>(this.CurrentIOs);
                            this.MonitorCheckAndInvoke(tempNew, tempOld);
                        }

                        if (AxisStatusList.Count == axisSts.Count)
                        {
                            var tempNew = new List<AxisMovingStatus>(axisSts);
                            var tempOld = new List<AxisMovingStatus>(AxisStatusList);
                            AxisStatusCheck(tempNew, tempOld);
                        }

                        //值更新
                        this.AxisStatusList = new List<AxisMovingStatus>(axisSts);
                        // Both lists are replaced with new copies rather than edited in place, so
                        // readers never see a half-updated list.
                        this.CurrentIOs = new List<IOItem>(valueList);

                        // An interval of zero or less polls again at once.
                        if (IConfig.MonitorInterval > 0)
                        {
                            Thread.Sleep(IConfig.MonitorInterval);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged only while the device is open, and polling continues
                        // with the next pass.
                        if (CurrentState == EnumHelper.DeviceState.DSOpen)
                        {
                            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"监听异常：{ExceptionHelper.GetExceptionMessage(ex)}");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the thread pool, so the monitor loop goes on without waiting for the comparison.
        /// Axes are matched by AxisIndex, and an axis with no old entry is skipped.
        /// </summary>
        protected virtual async void AxisStatusCheck(List<AxisMovingStatus> tempNew, List<AxisMovingStatus> tempOld)
        {
            await Task.Run(() =>
            {
                foreach (var newSts in tempNew)
                {
                    if (tempOld.FirstOrDefault(u => u.AxisIndex == newSts.AxisIndex) is AxisMovingStatus oldSts)
                    {
                        //找到相应的取值并检查其是否变化
                        if (oldSts.EncPosition != newSts.EncPosition)
                        {
                            //调用中间方法执行事件处理
                            AxisPositionChangedAsync(newSts.AxisIndex, newSts.EncPosition);
                        }
                        //检查报警状态
                        if (newSts.IsAlarmRaised && !oldSts.IsAlarmRaised)
                        {
                            // Only a change from not alarmed to alarmed raises this alarm, so an
                            // alarm that stays raised is reported once; this path does not check
                            // the limit alarm flag.
                            AxisAlarmRaised(newSts.AxisIndex, $"轴{newSts.AxisIndex}:{newSts.AxisName}轴伺服报警");
                        }
                    }
                }
            });
        }
        #endregion
    }
}
