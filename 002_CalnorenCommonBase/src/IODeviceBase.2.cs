using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// IO设备类
    /// </summary>
    public abstract partial class IODeviceBase : DeviceBase, IMonitor
    {

        /// <summary>
        /// 获取IO设备初始化配置
        /// </summary>
        public virtual IOInitialConfigBase IConfig => InitialConfig as IOInitialConfigBase;

        /// <summary>
        /// 启动时在后台任务中执行监控方法
        /// </summary>
        protected override void Start()
        {
            // Monitor runs on a pool thread so Start returns at once; exceptions inside Monitor
            // are not observed here.
            Task.Run(() => {            
                Monitor();
            });
        }

        /// <summary>
        /// IO设备执行包裹方法
        /// </summary>
        /// <param name="config">运动执行配置类</param>
        /// <returns></returns>
        protected override ResponseMessage RunWrap(IOperationConfig config)
        {
            var res = new ResponseMessage();
            // Starts as success; every failure path below overwrites it with -1.
            res.Result = 1;
            if (config is IOOperationConfigBase ioConfig)
            {
                // Step0 预检查
                foreach (var preCheck in ioConfig.PreCheckIOCollection)
                {
                    EnumHelper.IOValue? currentValue = null;
                    // If the device is not Initialized the wait is skipped, currentValue stays
                    // null and the check below fails unless CheckValue is also null.
                    if (CurrentState == DeviceState.Initialized)
                    {
                        int timeout = ioConfig.PreCheckIOTimeout;
                        while (CurrentState == DeviceState.Initialized)
                        {
                            Thread.Sleep(10);
                            // The value is matched on both index and type; an IO missing from
                            // CurrentIOs yields null and never matches.
                            currentValue = CurrentIOs.FirstOrDefault(u => u.IOIndex == preCheck.IOItem.IOIndex && u.IOType == preCheck.IOItem.IOType)?.IOValue;
                            timeout -= 10;
                            // A timeout of zero or less never ends the wait on time, so the loop
                            // polls every 10 ms until the value matches or the state leaves
                            // Initialized. With 100 ms the loop ends after about 11 polls.
                            if (preCheck.CheckValue == currentValue || (ioConfig.PreCheckIOTimeout > 0 && timeout < 0))
                                break;
                        }
                    }
                    
                    // Checked after the loop so a state change or timeout both end up here as a
                    // mismatch.
                    if (preCheck.CheckValue != currentValue)
                    {
                        res.Result = -1;
                        res.Message = $"预检查不通过，配置：{preCheck.GetDisplayText()}，当前值：{currentValue}";
                        return res;
                    }
                }                

                // Step1 输出设置
                if (CurrentState == DeviceState.Initialized)
                {
                    foreach (var ioOutput in ioConfig.IOOutputCollection)
                    {
                        // State is rechecked per output so a stop midway leaves the remaining
                        // outputs unwritten.
                        if (CurrentState == DeviceState.Initialized)
                        {
                            // Only the index is passed, so the output's IOType is not used when
                            // writing.
                            WriteOutput((short)ioOutput.IOItem.IOIndex, ioOutput.CheckValue == EnumHelper.IOValue.High ? true : false);
                        }
                    }
                }

                // Step2 输出确认
                if (CurrentState == DeviceState.Initialized)
                {
                    foreach (var ioConfirm in ioConfig.IOConfirmCollection)
                    {
                        // Each confirm item gets its own full timeout, so total wait can reach the
                        // timeout times the item count.
                        int timeout = ioConfig.IOConfirmTimeout;
                        EnumHelper.IOValue? currentValue = null;
                        while (CurrentState == DeviceState.Initialized)
                        {
                            Thread.Sleep(10);
                            currentValue = CurrentIOs.FirstOrDefault(u => u.IOIndex == ioConfirm.IOItem.IOIndex && u.IOType == ioConfirm.IOItem.IOType)?.IOValue;
                            timeout -= 10;
                            if (ioConfirm.CheckValue == currentValue || (ioConfig.IOConfirmTimeout > 0 && timeout < 0))
                                break;
                        }

                        if (ioConfirm.CheckValue != currentValue)
                        {
                            res.Result = -1;
                            res.Message = $"IO确认不通过，配置：{ioConfirm.GetDisplayText()}，当前值：{currentValue}";
                            return res;
                        }
                    }
                }
            }
            else
            {
                res.Result = -1;
                res.Message = "输入操作配置不是IO设备操作配置，无法执行";
            }

            return res;
        }

        /// <summary>
        /// 重置警报
        /// </summary>
        public virtual void ResetAlarm()
        {
            (InitialConfig as MotionCardInitialConfigBase).WarningSetCollection.ForEach(ws => ws.CurrentStatus = false);
            LogAsync(DateTime.Now, LogLevel.Information, $"{Name}重置报警");
        }

        #region 重写方法
        /// <summary>
        /// 监控方法
        /// </summary>
        public virtual void MonitorCheckAndInvoke(List<IOItem> tempNew, List<IOItem> tempOld)
        {
            Parallel.ForEach(this.IConfig.WarningSetCollection, wSet =>
            {
                IOWarningSet warningSet = wSet as IOWarningSet;
                // A missing IO gives null, which never equals 0 or 1, so isOn is false.
                bool isOn = (int)tempNew.FirstOrDefault(u => u.IOIndex == warningSet.TriggerIndex && u.IOType == warningSet.IOType)?.IOValue == (warningSet.TriggerValue == true ? 1 : 0);
                // Without debounce the alarm flips and is logged immediately on each change.
                if (warningSet.TriggerDebounceTime <= 0)
                {
                    if (warningSet.CurrentStatus != isOn)
                    {
                        warningSet.CurrentStatus = isOn;
                        warningSet.TriggerTime = DateTime.Now;
                        SaveAlarmCSVAsync(DateTime.Now, this.Name, warningSet);
                        this.ExecuteMonitorAlarm(DateTime.Now, this, warningSet);
                    }
                    
                }
                else
                {
                    // One debounce timer per IO type and index, created lazily and reused; the
                    // list is touched from parallel iterations.
                    var timerCheck = this.warningCheckTimerList.FirstOrDefault(u => (u.WarningSet as IOWarningSet).IOType == warningSet.IOType && (u.WarningSet as IOWarningSet).TriggerIndex == warningSet.TriggerIndex);
                    if (timerCheck == null)
                    {
                        timerCheck = new WarningSetDebounceTimerCheck(warningSet, OnWarningSetTimeDone);
                        this.warningCheckTimerList.Add(timerCheck);
                    }

                    if (warningSet.CurrentStatus != isOn)
                    {
                        // A difference restarts the delay; if the value returns before it expires
                        // the timer is cancelled and no alarm fires.
                        timerCheck.StartTimerCheck(warningSet.TriggerDebounceTime, isOn);
                    }
                    else
                    {
                        timerCheck.CancelTimerCheck();
                    }
                }                
            });
            
            Parallel.ForEach(this.IConfig.MonitorSetCollection, mSet =>
            {
                IOMonitorSet monitorSet = mSet as IOMonitorSet;
                // Disabled sets and out-of-range indexes are skipped before any lookup.
                if (!monitorSet.IsEnable || monitorSet.TriggerIndex < 0 || monitorSet.TriggerIndex > tempNew.Count)
                {
                    return;
                }
                IOItem ioNew = tempNew.FirstOrDefault(u => u.IOIndex == monitorSet.TriggerIndex && u.IOType == monitorSet.IOType);
                IOItem ioOld = tempOld.FirstOrDefault(u => u.IOIndex == monitorSet.TriggerIndex && u.IOType == monitorSet.IOType);
                // Fires only on an edge; Unknow means any edge, otherwise only the edge into
                // TriggerValue.
                if (ioNew?.IOValue != ioOld?.IOValue
                && (monitorSet.TriggerValue == EnumHelper.IOValue.Unknow || ioNew.IOValue == monitorSet.TriggerValue))
                {
                    if (monitorSet.OpConfig == null)
                    {
                        monitorSet.OpConfig = new OperationConfigBase();
                    }
                    // ioNew is dereferenced here, so a trigger IO absent from tempNew but present
                    // in tempOld would throw.
                    monitorSet.OpConfig.TriggerValue = (int)ioNew.IOValue;
                    this.ExecuteMonitorInvoke(DateTime.Now, monitorSet.ExecuteDevice, this, monitorSet);
                }
            });
        }

        /// <summary>
        /// Called when a debounce delay completes; applies the same update, log and alarm as the
        /// immediate path.
        /// </summary>
        private void OnWarningSetTimeDone(IWarningSet ws, bool isOn)
        {
            ws.CurrentStatus = isOn;
            ws.TriggerTime = DateTime.Now;
            SaveAlarmCSVAsync(DateTime.Now, this.Name, ws);
            this.ExecuteMonitorAlarm(DateTime.Now, this, ws);
        }

        /// <summary>
        /// 收到反馈发送反馈指令
        /// </summary>
        /// <param name="ms">监控配置</param>
        public virtual void OnMethodInvoked(IMonitorSet ms)
        {
            IOMonitorSet monitorSet = ms as IOMonitorSet;
            ResponseMessage resValues = monitorSet.Response;
            // A Result of -999 means no reply is written.
            if (resValues.Result == -999)
            {
                return;
            }
            else
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                monitorSet.ReplyModelSetList.ForEach(u => {
                    // Only reply sets whose ReturnValue equals the response Result write their
                    // outputs.
                    if (u.ReturnValue != resValues.Result)
                    { 
                        return;
                    }
                    u.Details.ForEach(d =>
                    {
                        WriteOutput(d.ReplyAddress, d.ReplyValue == EnumHelper.IOValue.High ? true : false, (int)d.ElapsedTime);
                    });
                });
                sw.Stop();
                // Replies longer than 10 ms are logged as a warning with the response text.
                if(sw.ElapsedMilliseconds > 10L)
                {

                    LogAsync(DateTime.Now, LogLevel.Warning, $"{Name}反馈完成，耗时{sw.ElapsedMilliseconds}ms，{resValues.GetDisplayText()}");
                }
            }            
        }
        #endregion 重写方法
    }
}
