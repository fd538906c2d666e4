/*
 * Abstract PLC device that polls a block of PLC words in the background and turns changes into
 * alarms and triggered operations, with derived classes supplying the actual transport through
 * GetMonitorValues, ReadItem and WriteItem. Start clears MonitorValues and runs Monitor on a task.
 * Each poll is compared with the previous snapshot in MonitorCheckAndInvoke, which raises bit
 * alarms (directly or through debounce checkers) and fires monitor sets whose trigger word
 * changed. OnMethodInvoked later writes a monitor set's response back to the PLC. RunWrap, Read
 * and WriteSingleAddress give direct item access, and GetCurrentAxisInfo reads axis positions from
 * the last polled snapshot.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.ToolTip;
using System.Transactions;
using Calnoren.Common.Base;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Besides device lifecycle, implements monitoring (poll, alarm, reply) and a motion interface
    /// whose move operation is not implemented in the base.
    /// </summary>
    public abstract class PLCBase : DeviceBase, IMonitor, IMotion
    {
        /// <summary>
        /// Null when InitialConfig is not a PLCInitialConfigBase; Monitor checks for that, while
        /// the other members use it directly.
        /// </summary>
        public PLCInitialConfigBase PLCIConfig => InitialConfig as PLCInitialConfigBase;

        /// <summary>
        /// 上次轮询的监听地址值
        /// </summary>
        public List<int> MonitorValues { get; set; } = new List<int>();

        /// <summary>
        /// 读取监听地址段的值，失败时返回空列表
        /// </summary>
        public abstract List<int> GetMonitorValues(int startAddress, int length);

        /// <summary>
        /// 读取PLC项，读取值写入 item.ItemValues
        /// </summary>
        public abstract bool ReadItem(PLCItem item, out string error);

        /// <summary>
        /// 写入PLC项
        /// </summary>
        public abstract bool WriteItem(PLCItem item, out string error);

        /// <summary>
        /// A blank or whitespace registerCode falls back to the configured register. Example:
        /// Read(100, 4, out e) reads 4 values from address 100 of the default register. A failed
        /// read returns an empty list with the reason in error.
        /// </summary>
        public virtual List<int> Read(int startAddress, int length,out string error, string registerCode = "")
        {
            PLCItem readItem = new PLCItem();
            if (string.IsNullOrWhiteSpace(registerCode))
            {
                readItem.RegisterCode = PLCIConfig.RegisterCode;
            }
            else
            {
                readItem.RegisterCode = registerCode;
            }
            readItem.Address = startAddress;
            readItem.ItemLength = length;
            if (ReadItem(readItem, out error))
            {
                return readItem.ItemValues;
            }
            return new List<int>();
        }
        /// <summary>
        /// Wraps the value in a one-element item, so it is written to exactly one address.
        /// </summary>
        public virtual bool WriteSingleAddress(int address, int writeValue, out string error, string registerCode = "")
        {
            PLCItem wItem = new PLCItem();
            if (string.IsNullOrWhiteSpace(registerCode))
            {
                wItem.RegisterCode = PLCIConfig.RegisterCode;
            }
            else
            {
                wItem.RegisterCode = registerCode;
            }
            wItem.Address = address;
            wItem.ItemLength = 1;
            wItem.ItemValues = new List<int>() { writeValue };
            return WriteItem(wItem, out error);
        }
        /// <summary>
        /// The base version does no device I/O; it reports success with an empty result.
        /// </summary>
        public virtual bool ReadString(int startAddress, int readLength, out string result)
        {
            result = "";
            return true;
        }
        /// <summary>
        /// The base version does no device I/O; it reports success with an empty error.
        /// </summary>
        public virtual bool WriteString(int startAddress, string data, out string error)
        {
            error = "";
            return true;
        }

        /// <summary>
        /// Any config that is not a PLCOperationConfigBase fails with a message. Every item is
        /// processed even after an earlier one fails; the result is the AND of all item outcomes
        /// and the message joins the failed items' errors, each followed by a space.
        /// </summary>
        protected override ResponseMessage RunWrap(IOperationConfig config)
        {
            PLCOperationConfigBase plcOpConfig = config as PLCOperationConfigBase;
            if (plcOpConfig!=null)
            {
                bool isOK = true;
                string errorMsg = "";
                if (plcOpConfig.PLCOpType == EnumHelper.PLCOpType.Read)
                {
                    // List.ForEach runs in order on this thread, so the captured isOK and errorMsg
                    // build up item by item.
                    plcOpConfig.Items.ForEach(i =>
                    {
                        bool ok = ReadItem(i, out string error);
                        if (ok)
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"读取成功：{i.GetDisplayText()}");
                        }
                        else
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{i.GetDisplayText()}读取失败,{error}");
                            errorMsg += error + " ";
                        }
                        isOK &= ok;
                    });
                }
                else
                {
                    // Every PLCOpType other than Read is handled as a write.
                    plcOpConfig.Items.ForEach(i =>
                    {
                        bool ok = WriteItem(i, out string error);
                        if (ok)
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"写入成功：{i.GetDisplayText()}");
                        }
                        else
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{i.GetDisplayText()}写入失败,{error}");
                            errorMsg += error + " ";
                        }
                        isOK &= ok;
                    });
                }
                // The data is all items' ItemValues flattened in item order; for a write these are
                // the values that were sent. Example: items holding [1,2] and [3] give [1,2,3].
                ResponseMessage result = new ResponseMessage(isOK, plcOpConfig.Items.SelectMany(u => u.ItemValues).ToList());
                result.Message = errorMsg;
                return result;
            }
            else return new ResponseMessage(false, "操作配置不是PLC基础操作配置");
        }

        /// <summary>
        /// This loop runs until the device is closed or initialised again, or until monitoring is
        /// disabled. It exits without looping when the event range is invalid or the config is
        /// missing.
        /// </summary>
        public virtual void Monitor()
        {
            if (PLCIConfig!=null)
            {
                // A negative start address or interval, or a zero length, ends Monitor without
                // polling.
                if (PLCIConfig.EventStartAddress>=0&&PLCIConfig.EventLength>0&&PLCIConfig.MonitorInterval>=0)
                {
                    // The state is checked before each poll, so Close or a new Init stops the loop
                    // within one interval.
                    while (CurrentState!=EnumHelper.DeviceState.DSInit&&CurrentState!=EnumHelper.DeviceState.DSClose)
                    {
                        // Turning monitoring off ends this call; the loop only starts again
                        // through Start.
                        if (!PLCIConfig.IsEnableMonitor) return;
                        try
                        {
                            List<int> temp = GetMonitorValues(PLCIConfig.EventStartAddress, PLCIConfig.EventLength);
                            // An empty read waits the poll interval before the next poll.
                            if (temp == null || temp.Count == 0) { Thread.Sleep(PLCIConfig.MonitorInterval < 10 ? 10 : PLCIConfig.MonitorInterval); continue; }
                            // Only the comparison and dispatch are timed, not the read; above 20
                            // ms a warning is logged.
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            // The copies are what the parallel handlers read, kept apart from
                            // MonitorValues.
                            List<int> tempNew = new List<int>(temp);
                            List<int> tempOld = new List<int>(MonitorValues);
                            MonitorCheckAndInvoke(tempNew,tempOld);
                            // Stored after dispatch, so the next poll is compared against this
                            // one.
                            MonitorValues = new List<int>(temp);
                            sw.Stop();
                            if (sw.ElapsedMilliseconds > 20)
                            {
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}轮询时间：{sw.ElapsedMilliseconds}");
                            }
                            // The wait is at least 10 ms: an interval of 0 or 5 sleeps 10 ms, one
                            // of 50 sleeps 50 ms.
                            Thread.Sleep(PLCIConfig.MonitorInterval < 10 ? 10 : PLCIConfig.MonitorInterval);
                        }
                        catch (Exception ex)
                        {
                            // Logged and retried after 3 s in every state the loop goes on in,
                            // pause included; after Close or a new Init the loop ends at once.
                            if (CurrentState != EnumHelper.DeviceState.DSInit && CurrentState != EnumHelper.DeviceState.DSClose)
                            {
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"{Name}监听异常，{ExceptionHelper.GetExceptionMessage(ex)}\r\n等待3s后重试");
                                Task.Delay(3000).Wait();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handles warning sets first and monitor sets second; each collection runs in parallel,
        /// and the second starts only after the first has finished.
        /// </summary>
        protected virtual void MonitorCheckAndInvoke(List<int> tempNew, List<int> tempOld)
        {
            Parallel.ForEach(PLCIConfig.WarningSetCollection, ws =>
            {
                PLCWarningSet plcWS = ws as PLCWarningSet;
                if (plcWS!=null)
                {
                    // Word index must fall inside this poll, and bit index must be 0 to 15, each
                    // value being read as a 16-bit word.
                    if (plcWS.WarningIndex_Word < 0 || plcWS.WarningIndex_Word >= tempNew.Count)
                        return;
                    if (plcWS.WarningIndex_Bit < 0 || plcWS.WarningIndex_Bit > 15)
                        return;
                    // Example: word 0x0004 with bit 2 gives (4 >> 2) & 1 = 1, so isOn is true when
                    // TriggerValue is true and false when it is false.
                    bool isOn = (((tempNew[plcWS.WarningIndex_Word] >> plcWS.WarningIndex_Bit) & 1) == (plcWS.TriggerValue ? 1 : 0));
                    // With no debounce, a change of state is applied at once: status and time set,
                    // CSV row saved, alarm raised.
                    if (plcWS.TriggerDebounceTime<=0)
                    {
                        if (plcWS.CurrentStatus != isOn)
                        {
                            plcWS.CurrentStatus = isOn;
                            plcWS.TriggerTime = DateTime.Now;
                            SaveAlarmCSVAsync(DateTime.Now, Name, plcWS);
                            ((IMonitor)this).ExecuteMonitorAlarm(DateTime.Now, this, plcWS);
                        }
                    }
                    else
                    {
                        // Checkers are kept in warningCheckTimerList across polls and matched by
                        // word and bit, so a pending check outlives a single poll.
                        WarningSetDebounceTimerCheck check = warningCheckTimerList.FirstOrDefault(u=>(u.WarningSet as PLCWarningSet).WarningIndex_Bit==plcWS.WarningIndex_Bit&&(u.WarningSet as PLCWarningSet).WarningIndex_Word==plcWS.WarningIndex_Word);
                        if (check==null)
                        {
                            check = new WarningSetDebounceTimerCheck(plcWS,OnWarningSetTimeDone);
                            warningCheckTimerList.Add(check);
                        }
                        // A state that differs from the stored status starts a check with the
                        // debounce time; one that matches it again calls CancelTimerCheck.
                        // OnWarningSetTimeDone, given to the checker, is what applies a debounced
                        // change.
                        if (plcWS.CurrentStatus!=isOn)
                        {
                            check.StartTimerCheck(plcWS.TriggerDebounceTime,isOn);
                        }
                        else
                        {
                            check.CancelTimerCheck();
                        }
                    }
                }
            });

            Parallel.ForEach(PLCIConfig.MonitorSetCollection, set =>
            {
                PLCMonitorSet plcMS = set as PLCMonitorSet;
                // Disabled sets and trigger indexes outside this poll are skipped.
                if (!plcMS.IsEnable || plcMS.TriggerIndex < 0 || plcMS.TriggerIndex >= tempNew.Count) 
                { return; }
                int triggerValue = tempNew[plcMS.TriggerIndex];
                int triggerOldValue = triggerValue;
                // On the first poll after Start there is no old snapshot: with IsOriginOutput the
                // old value becomes -999, so the first reading counts as a change; without it the
                // first poll never fires.
                if (tempOld.Count==0)
                {
                    if (plcMS.IsOriginOutput)
                    {
                        triggerOldValue = -999;
                    }
                }
                else
                {
                    triggerOldValue = tempOld[plcMS.TriggerIndex];
                }
                if (triggerValue != triggerOldValue)
                {
                    // A -999 entry in TriggerValues matches any new value. Example: with
                    // TriggerValues [1,2], a change from 0 to 1 fires and a change from 1 to 0
                    // does not.
                    if (plcMS.TriggerValues.Contains(-999) || plcMS.TriggerValues.Contains(triggerValue))
                    {
                        // The set's OpConfig receives the new trigger value and, as InputPara, the
                        // values of this poll at InputDataIndex; indexes [3,5] give [tempNew[3],
                        // tempNew[5]].
                        if (plcMS.OpConfig == null) { plcMS.OpConfig = new OperationConfigBase(); }
                        plcMS.OpConfig.TriggerValue = triggerValue;
                        plcMS.OpConfig.InputPara = plcMS.InputDataIndex.ConvertAll(index =>
                        {
                            return tempNew[index];
                        }).ToList();
                        ((IMonitor)this).ExecuteMonitorInvoke(DateTime.Now, plcMS.ExecuteDevice, this, plcMS);
                    }
                }
            });
        }

        /// <summary>
        /// Callback of a debounce checker; applies the change the same way as the undebounced path.
        /// </summary>
        private void OnWarningSetTimeDone(IWarningSet ws, bool isOn)
        {
            ws.CurrentStatus = isOn;
            ws.TriggerTime = DateTime.Now;
            SaveAlarmCSVAsync(DateTime.Now, Name,ws);
            ((IMonitor)this).ExecuteMonitorAlarm(DateTime.Now, this, ws);
        }

        /// <summary>
        /// A response marked IGNORE writes nothing back. Otherwise the response data, if any and if
        /// ReplyDataAddress is not -1, is written to consecutive addresses of the default register,
        /// each element converted through ToString and int.Parse. The Result code then goes to
        /// NoticeAddress unless that is -1, so the notice follows the data. Failures are logged,
        /// not returned.
        /// </summary>
        public void OnMethodInvoked(IMonitorSet ms)
        {
            PLCMonitorSet deviceMS = ms as PLCMonitorSet;
            ResponseMessage response = deviceMS.Response;
            if (response.Result == (int)EnumHelper.ReturnValue.IGNORE) return;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (deviceMS.ReplyDataAddress != -1 && response.DataList.Count>0)
            {
                PLCItem param = new PLCItem
                {
                    RegisterCode = PLCIConfig.RegisterCode,
                    ItemLength = response.DataList.Count,
                    Address = deviceMS.ReplyDataAddress,
                    ItemValues = response.DataList.ConvertAll(s => int.Parse(s.ToString())).ToList()
                };
                bool isOk = WriteItem(param, out string error);
                if (!isOk) { LogAsync(DateTime.Now,EnumHelper.LogLevel.Exception, $"{Name} {param.GetDisplayText()}反馈数据异常，{error}"); }
            }
            if (deviceMS.NoticeAddress!=-1)
            {
                bool isOK = WriteSingleAddress(deviceMS.NoticeAddress, response.Result,out string error);
                if (!isOK) { LogAsync(DateTime.Now,EnumHelper.LogLevel.Exception, $"{Name} 写入{deviceMS.NoticeAddress}通知异常，{error}"); }
            }
            sw.Stop();
            // A write-back taking over 10 ms is logged as a warning with the response.
            if (sw.ElapsedMilliseconds>10)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}反馈完成，耗时{sw.ElapsedMilliseconds}ms，{response.GetDisplayText()}");
            }
        }

        /// <summary>
        /// Only the in-memory status is cleared; nothing is written to the PLC and no alarm
        /// callback runs.
        /// </summary>
        public virtual void ResetAlarm()
        {
            // CurrentStatus means the alarm is raised, so resetting clears it whatever the trigger
            // value.
            PLCIConfig.WarningSetCollection.ForEach(u=>u.CurrentStatus=false);
        }

        /// <summary>
        /// Pause and Resume do nothing here, so the monitor loop keeps polling while paused.
        /// </summary>
        protected override void Pause()
        {
        }

        protected override void Resume()
        {
        }

        /// <summary>
        /// The snapshot is cleared first so the first poll is treated as an origin reading by
        /// IsOriginOutput sets.
        /// </summary>
        protected override void Start()
        {
            Task.Run(() => {
                MonitorValues = new List<int>();
                Monitor();
            });
        }

        /// <summary>
        /// No names selects every configured axis. Each position is built from the two snapshot
        /// values starting at RegisterIndex, so it is only as current as the last poll.
        /// </summary>
        public List<AxisInfo> GetCurrentAxisInfo(params string[] axisName)
        {
            List<PLCMotionDefinition_State> motionStates = new List<PLCMotionDefinition_State>(PLCIConfig.MotionStateCollection);
            if (axisName.Length>0)
            {
                motionStates = motionStates.Where(u=>axisName.Contains(u.AxisName)).ToList();
            }
            List<AxisInfo> axisInfos = motionStates.ConvertAll(u =>
            {
                AxisInfo axis = new AxisInfo();
                axis.AxisName = u.AxisName;
                axis.AxisLocation = StaticHelper.ParseUnsignShortListToInt(MonitorValues.Skip(u.RegisterIndex).Take(2).ToList(), 2, false)[0];
                return axis;
            }).ToList();
            return axisInfos;
        }
        /// <summary>
        /// The base version moves nothing and returns Result -1 with a message.
        /// </summary>
        public virtual ResponseMessage MoveToPoint(IOperationConfig opConfig)
        {
            ResponseMessage res = new ResponseMessage();
            res.Result = -1;
            res.Message = "运动方法未实现";
            return res;
        }
    }
}
