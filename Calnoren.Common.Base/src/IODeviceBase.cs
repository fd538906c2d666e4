/*
 * Abstract IO device that runs operations against polled IO values and reacts to IO changes. Start
 * launches Monitor on its own thread; the summaries describe Monitor as refreshing CurrentIOs and
 * passing each new and old sample to MonitorCheckAndInvoke. That method debounces warning sets and
 * fires monitor callbacks on edges. RunWrap runs an operation in three stages (pre-checks, output
 * writes, confirmations), polling CurrentIOs every 10 ms, so it depends on Monitor keeping that
 * list fresh. After a triggered call, OnMethodInvoked writes the reply outputs that match the
 * call's result.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Diagnostics;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// IO设备基类
    /// </summary>
    public abstract partial class IODeviceBase : DeviceBase, IMonitor
    {
        /// <summary>
        /// 当前IO值，由 Monitor 轮询更新
        /// </summary>
        public List<IOItem> CurrentIOs { get; set; } = new List<IOItem>();

        /// <summary>
        /// 轮询IO并调用 MonitorCheckAndInvoke，设备运行时循环
        /// </summary>
        public abstract void Monitor();

        /// <summary>
        /// 写输出。elaspedTime：-1 保持输出，0 使用默认信号时长，其他为信号时长（ms）后复位
        /// </summary>
        public abstract ResponseMessage WriteOutput(int index, bool isOpen, int elaspedTime = -1);

        /// <summary>
        /// 启动
        /// </summary>
        protected override void Start()
        {
            // Monitoring runs on its own thread so Start returns at once; the loop would hold a pool
            // thread for good and starve the pool (alarm, pulse and CSV tasks).
            Task.Factory.StartNew(() =>
            {
                Monitor();
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 执行运行
        /// </summary>
        protected override ResponseMessage RunWrap(IOperationConfig config)
        {
            // Result is only changed to -1 on a failed check or a wrong config type, so stages
            // skipped because the device left DSOpen still return 1.
            ResponseMessage resMsg = new() { Result = 1 };
            if (config is IOOperationConfigBase pConfig)
            {
                // Pre-checks run in order, and the first mismatch returns before any output is
                // written.
                foreach ( var preCheck in pConfig.PreCheckIOCollection)
                {
                    // Stays null if the device is not open, and the comparison below is then made
                    // against null.
                    IOValue? val = null;
                    if (CurrentState == EnumHelper.DeviceState.DSOpen)
                    {
                        // With a positive timeout the loop polls every 10 ms until timeout drops
                        // below zero, e.g. 100 gives 11 polls. A timeout of 0 or less polls until
                        // the value matches or the device leaves DSOpen.
                        int timeout = pConfig.PreCheckIOTimeout;

                        while (CurrentState == EnumHelper.DeviceState.DSOpen)
                        {
                            Thread.Sleep(10);
                            // Matches on both index and type; an IO absent from CurrentIOs reads
                            // as null.
                            val = CurrentIOs.FirstOrDefault((u) => u.IOIndex == preCheck.IOItem.IOIndex && u.IOType == preCheck.IOItem.IOType)?.IOValue;
                            timeout -= 10;
                            if (preCheck.CheckValue == val || pConfig.PreCheckIOTimeout > 0 && timeout < 0)
                            {
                                break;
                            }
                        }
                    }

                    if (preCheck.CheckValue != val)
                    {
                        resMsg.Result = -1;
                        resMsg.Message = $"预检查不通过，配置：{preCheck.GetDisplayText()}，当前值：{val}";
                        return resMsg;
                    }
                }
               
                // Outputs are written only after every pre-check has passed. The state is
                // rechecked before each write, so a close midway stops the remaining writes.
                if (CurrentState == EnumHelper.DeviceState.DSOpen)
                {
                    foreach (var output in pConfig.IOOutputCollection)
                    {
                        // WriteOutput gets its default elaspedTime of -1, so each output is held
                        // rather than pulsed.
                        if (CurrentState == EnumHelper.DeviceState.DSOpen)
                        {
                            // Any CheckValue other than TRUE writes false.
                            WriteOutput((short)output.IOItem.IOIndex, output.CheckValue == IOValue.TRUE ? true : false);
                        }
                    }
                }
               
                if (CurrentState == EnumHelper.DeviceState.DSOpen)
                {
                    foreach (var ioConfirm in pConfig.IOConfirmCollection)
                    {
                        // Each confirmation gets the full IOConfirmTimeout and uses the same 10 ms
                        // polling rule as the pre-checks, so the total wait can reach the timeout
                        // times the number of confirmations.
                        int timeout = pConfig.IOConfirmTimeout;
                        IOValue? val = null;
                        while (CurrentState == EnumHelper.DeviceState.DSOpen)
                        {
                            Thread.Sleep(10);
                            val = CurrentIOs.FirstOrDefault((u) => u.IOIndex == ioConfirm.IOItem.IOIndex && u.IOType == ioConfirm.IOItem.IOType)?.IOValue;
                            timeout -= 10;
                            if (ioConfirm.CheckValue == val || pConfig.IOConfirmTimeout > 0 && timeout < 0)
                            {
                                break;
                            }
                        }

                        // If the device closes while polling, val keeps its last sample and is
                        // judged here.
                        if (ioConfirm.CheckValue != val)
                        {
                            resMsg.Result = -1;
                            resMsg.Message = $"IO确认不通过，配置：{ioConfirm.GetDisplayText()}，当前值：{val}";
                            return resMsg;
                        }
                    }
                }
            }
            else
            {
                // A config that is not an IOOperationConfigBase fails without touching any IO.
                resMsg.Result = -1;
                resMsg.Message = $"输入操作配置不是IO设备操作配置，无法执行";
            }

            return resMsg;
        }

        /// <summary>
        /// 重置报警
        /// </summary>
        public virtual void ResetAlarm() {
            // Clears every warning's status directly, without the CSV row or ExecuteMonitorAlarm
            // call that a detected change would produce.
            IConfig.WarningSetCollection.ForEach((ws) => ws.CurrentStatus = false);
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, Name + "重置报警");
        }

        /// <summary>
        /// IO监控检查
        /// </summary>
        public virtual void MonitorCheckAndInvoke(List<IOItem> tempNew , List<IOItem> tempOld)
        {
            #region 报警检查
            // Warning sets are checked in parallel, so CSV and alarm calls for different sets may
            // run concurrently and in any order.
            Parallel.ForEach(IConfig.WarningSetCollection, (wSet) =>
            {
                IOWarningSet warningSet = wSet as IOWarningSet;

                // ret is true when the sampled value, as an integer, equals 1 for a true
                // TriggerValue or 0 for a false one.
                IOValue? proVal = tempNew.FirstOrDefault((u) => u.IOIndex == warningSet.TriggerIndex && u.IOType == warningSet.IOType)?.IOValue;
                // A trigger IO missing from tempNew gives null, which reads as not raised.
                bool ret = (int?)proVal == (warningSet.TriggerValue ? 1 : 0);
                // Without debounce the raw result is committed at once, and the alarm path runs
                // only when CurrentStatus actually changes.
                if (warningSet.TriggerDebounceTime <= 0)
                {
                    if (warningSet.CurrentStatus != ret)
                    {
                        warningSet.CurrentStatus = ret;
                        warningSet.TriggerTime = DateTime.Now;
                        SaveAlarmCSVAsync(DateTime.Now, Name, warningSet);
                        (this as IMonitor).ExecuteMonitorAlarm(DateTime.Now, this, warningSet);
                    }
                }
                else
                {
                    // One debounce timer per IO type and trigger index is reused across polls. It
                    // is created on first need with OnWarningSetTimeDone as its completion
                    // callback.
                    var timerObj = warningCheckTimerList.FirstOrDefault((u) => (u.WarningSet as Model.IOWarningSet).IOType == warningSet.IOType && (u.WarningSet as Model.IOWarningSet).TriggerIndex == warningSet.TriggerIndex);
                    if (timerObj == null)
                    {
                        timerObj = new WarningSetDebounceTimerCheck(warningSet, OnWarningSetTimeDone);
                        warningCheckTimerList.Add(timerObj);
                    }

                    // A raw result that differs from the committed status calls StartTimerCheck
                    // toward that value. A poll back at the committed status cancels the timer, so
                    // a glitch shorter than TriggerDebounceTime leaves CurrentStatus unchanged.
                    if (warningSet.CurrentStatus != ret)
                    {
                        timerObj.StartTimerCheck(warningSet.TriggerDebounceTime, ret);
                    }
                    else
                    {
                        timerObj.CancelTimerCheck();
                    }
                }
            });
            #endregion

            #region 监控IO变化,执行信号变化时执行回调
            Parallel.ForEach(IConfig.MonitorSetCollection, (mSet) =>
            {
                IOMonitorSet monitorSet = mSet as IOMonitorSet;
                // Disabled sets and negative trigger indexes are skipped. The Count comparison
                // drops sets whose index is greater than the number of sampled items.
                if (monitorSet.IsEnable && monitorSet.TriggerIndex >= 0)
                {
                    if (monitorSet.TriggerIndex > tempNew.Count)
                    {
                        return;
                    }
                    IOItem iNew = tempNew.FirstOrDefault((u) => u.IOIndex == monitorSet.TriggerIndex && u.IOType == monitorSet.IOType);
                    IOItem iOld = tempOld.FirstOrDefault((u) => u.IOIndex == monitorSet.TriggerIndex && u.IOType == monitorSet.IOType);
                    // Fires only on an edge between the old and new sample; an item missing from
                    // the new sample fires nothing.
                    if (iNew != null && iNew.IOValue != iOld?.IOValue)
                    {
                        // REVERSE fires on either edge; otherwise only the edge into TriggerValue
                        // fires. For example, FALSE → TRUE with TriggerValue TRUE fires, but TRUE
                        // → FALSE does not.
                        if (monitorSet.TriggerValue == IOValue.REVERSE || iNew.IOValue == monitorSet.TriggerValue)
                        {
                            // OpConfig is created on first use and then reused. Its TriggerValue
                            // is overwritten with the new sample so the invoked device receives
                            // the value that fired.
                            if (monitorSet.OpConfig == null)
                            {
                                monitorSet.OpConfig = new OperationConfigBase();
                            }
                            monitorSet.OpConfig.TriggerValue = (int)iNew.IOValue;

                            (this as IMonitor).ExecuteMonitorInvoke(DateTime.Now, monitorSet.ExecuteDevice,this, monitorSet);
                        }
                    }
                }
            });
            #endregion
        }

        /// <summary>
        /// 报警去抖时间到位
        /// </summary>
        void OnWarningSetTimeDone(IWarningSet ws, bool isOn)
        {
            // Runs when a debounce timer completes and commits the debounced value through the
            // same CSV and alarm path as the undebounced branch.
            ws.CurrentStatus = isOn;
            ws.TriggerTime = DateTime.Now;
            SaveAlarmCSVAsync(DateTime.Now, Name, ws);
            (this as IMonitor).ExecuteMonitorAlarm(DateTime.Now, this, ws);
        }

        /// <summary>
        /// 调用方法后
        /// </summary>
        public virtual void OnMethodInvoked(IMonitorSet ms)
        {
            IOMonitorSet monitorSet = ms as IOMonitorSet;
            ResponseMessage resValues = monitorSet.Response;
            // An IGNORE result skips all reply writes.
            if (resValues.Result == (int)ReturnValue.IGNORE)
            {
                return;
            }
            Stopwatch sw = new();
            sw.Start();
            // Every reply set whose ReturnValue equals the call's Result writes all its details in
            // order. Each output is held or pulsed according to its ElapsedTime, as WriteOutput
            // defines.
            monitorSet.ReplyModelSetList.ForEach(u =>
            {
                if (u.ReturnValue == resValues.Result)
                {
                    u.Details.ForEach(d =>
                    {
                        WriteOutput(d.ReplyAddress, d.ReplyValue == EnumHelper.IOValue.TRUE, d.ElapsedTime);
                    });
                }
            });
            sw.Stop();
            // Reply writes that take over 10 ms in total are logged as a warning along with the
            // response text.
            if (sw.ElapsedMilliseconds > 10)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}反馈完成，耗时{sw.ElapsedMilliseconds}ms，{resValues.GetDisplayText()}");
            }
        }
    }
}
