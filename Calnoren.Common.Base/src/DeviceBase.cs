/*
 * Gives every device a shared lifecycle, logging, operation entry point and alarm record.
 * StateChange is the only place that calls the abstract Init, Start, Resume, Pause and Stop hooks.
 * It first checks the requested state against the current one, then publishes the new state, then
 * runs the hook. An exception from the hook turns into DSExcept plus a notification, not a throw.
 * Run wraps RunWrap in the same way and returns a failed response. Log messages always go to
 * OnLog, and they also go to a per-device file logger when the configuration asks for one.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 设备基类
    /// 状态切换遵循 DeviceState 的 PreState 规则：DSInit 执行 Init，DSOpen 执行 Start（从暂停恢复时执行 Resume），
    /// DSPause 执行 Pause，DSClose 执行 Stop。目标状态在动作执行前设置，监听循环据此运行或结束；
    /// 动作失败时状态为 DSExcept，并通过 OnExceptionOccured 通知。
    /// </summary>
    public abstract class DeviceBase : IDevice
    {
        /// <summary>
        /// 初始配置
        /// </summary>
        public IInitialConfig InitialConfig { get; set; }

        /// <summary>
        /// 设备标识，即初始配置的Id
        /// </summary>
        public string Id { get => InitialConfig?.Id; set => InitialConfig.Id = value; }

        /// <summary>
        /// 设备名称，即初始配置的名称
        /// </summary>
        public string Name { get => InitialConfig?.Name; set => InitialConfig.Name = value; }

        /// <summary>
        /// Devices begin uninitialised, so the first valid step in StateChange is whatever
        /// DeviceState allows to follow DSUninit.
        /// </summary>
        private DeviceState currentState = DeviceState.DSUninit;
        /// <summary>
        /// 当前状态，变化时通知 OnDeviceStateChanged 和 PropertyChanged
        /// </summary>
        public DeviceState CurrentState
        {
            // The setter raises both events synchronously on the calling thread, and only on a
            // real change. Assigning the same value twice notifies once.
            get => currentState;
            set
            {
                if (currentState != value)
                {
                    currentState = value;
                    OnDeviceStateChanged?.Invoke(this, value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentState)));
                }
            }
        }

        /// <summary>
        /// Raised before PropertyChanged with the new value. StateChange calls it once for the
        /// target state and, on failure, a second time for DSExcept.
        /// </summary>
        public event Action<IDevice, DeviceState> OnDeviceStateChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<LogMsg> OnLog;
        /// <summary>
        /// This is a settable delegate, not an event, so assigning it replaces any earlier handler.
        /// StationProcess sets it to forward to its own handler.
        /// </summary>
        public Action<DateTime, Exception> OnExceptionOccured { get; set; }

        /// <summary>
        /// 监控触发时的执行回调（IMonitor）
        /// </summary>
        public Action<DateTime, string, IDevice, IMonitorSet> OnMonitorInvoke { get; set; }

        /// <summary>
        /// 监控报警时的回调（IMonitor）
        /// </summary>
        public Action<DateTime, IDevice, IWarningSet> OnMonitorAlarm { get; set; }

        /// <summary>
        /// 报警去抖计时器
        /// </summary>
        protected ConcurrentBag<WarningSetDebounceTimerCheck> warningCheckTimerList = new ConcurrentBag<WarningSetDebounceTimerCheck>();

        /// <summary>
        /// Created on the first LogAsync call that qualifies for file logging, and reused after
        /// that.
        /// </summary>
        private LoggerHelper _logger;
        /// <summary>
        /// Serialises the CSV appends of this instance, because each SaveAlarmCSVAsync call runs on
        /// its own pool task and several can overlap on one file.
        /// </summary>
        private readonly object _alarmLock = new object();

        /// <summary>
        /// The five hooks run only from StateChange, after CurrentState already holds the target
        /// state. A derived loop can therefore test the state to decide whether to keep running.
        /// </summary>
        protected abstract void Init();
        protected abstract void Start();
        protected abstract void Stop();
        protected abstract void Pause();
        protected abstract void Resume();

        /// <summary>
        /// 切换设备状态。PreState 不允许的切换抛出 ProcessException，状态不变；切换到当前状态不做任何动作。
        /// </summary>
        public virtual void StateChange(DeviceState stateToBe)
        {
            // The previous state is captured before the change, because the DSOpen branch needs it
            // to choose Resume over Start.
            DeviceState preState = CurrentState;
            if (preState == stateToBe)
                return;
            // The target state decides whether the current one may precede it. This check throws
            // outside the try block, so the caller sees the ProcessException and the state stays
            // unchanged.
            if (!stateToBe.CheckPreStateValid((int)preState))
                throw new ProcessException($"{Name}当前状态{preState}不能切换到{stateToBe}");
            CurrentState = stateToBe;
            try
            {
                // Targets with no case here, such as DSExcept or DSUninit, only set the state and
                // log.
                switch (stateToBe)
                {
                    case DeviceState.DSInit:
                        Init();
                        break;
                    case DeviceState.DSOpen:
                        if (preState == DeviceState.DSPause)
                            Resume();
                        else
                            Start();
                        break;
                    case DeviceState.DSPause:
                        Pause();
                        break;
                    case DeviceState.DSClose:
                        Stop();
                        break;
                }
                // Logged only after the hook returns without an exception.
                LogAsync(DateTime.Now, LogLevel.Action, $"{Name}状态切换：{preState}->{stateToBe}");
            }
            catch (Exception ex)
            {
                // Setting DSExcept fires OnDeviceStateChanged a second time. The exception is
                // logged and handed to OnExceptionOccured, and it is not rethrown.
                CurrentState = DeviceState.DSExcept;
                LogAsync(DateTime.Now, LogLevel.Exception, $"{Name}切换到{stateToBe}异常，{ex.GetExceptionMessage()}");
                OnExceptionOccured?.Invoke(DateTime.Now, ex);
            }
        }

        /// <summary>
        /// 执行操作配置。运行中的异常转为失败的响应。
        /// </summary>
        public ResponseMessage Run(IOperationConfig config)
        {
            try
            {
                // Derived devices override RunWrap. Any exception from it is caught here, so Run
                // itself does not throw for a failing operation.
                return RunWrap(config);
            }
            catch (Exception ex)
            {
                // The failure response is filled from the exception and returned.
                // OnExceptionOccured is not raised on this path, only the log is written.
                var res = new ResponseMessage();
                res.GetMessageFromException(ex);
                LogAsync(DateTime.Now, LogLevel.Exception, $"{Name}执行异常，{res.Message}");
                return res;
            }
        }

        /// <summary>
        /// 设备执行操作配置的主体；没有操作的设备答复失败
        /// </summary>
        protected virtual ResponseMessage RunWrap(IOperationConfig config)
        {
            // Default for devices that have no operations: a failed response that carries the
            // device name.
            return new ResponseMessage(false, $"{Name}没有可执行的操作");
        }

        public void LogAsync(DateTime dt, LogLevel logLevel, string msg)
        {
            LogAsync(new LogMsg(dt, logLevel, msg));
        }

        /// <summary>
        /// 通知 OnLog；配置启用日志且指定了日志路径时写入设备的日志文件
        /// </summary>
        public void LogAsync(LogMsg msg)
        {
            // The source is overwritten with the device name even when the caller already set one.
            msg.MsgSource = Name;
            OnLog?.Invoke(msg);
            // File logging needs a configuration, IsEnableLog set, and a non-blank LogPath.
            // Without all three the message only reaches OnLog.
            if (InitialConfig != null && InitialConfig.IsEnableLog && !string.IsNullOrWhiteSpace(InitialConfig.LogPath))
            {
                _logger ??= new LoggerHelper(InitialConfig.LogPath, Name, InitialConfig.LogLevel);
                // Path and level are applied again on every call, so a change to InitialConfig
                // reaches the existing logger without building a new one.
                _logger.LogPath = InitialConfig.LogPath;
                _logger.SetLogLevel(InitialConfig.LogLevel);
                _logger.LogAsync(msg);
            }
        }

        /// <summary>
        /// 按天保存报警记录：日志路径下的 Alarm_{Name}_{yyyyMMdd}.csv，日志路径为空时不保存
        /// </summary>
        protected async void SaveAlarmCSVAsync(DateTime now, string deviceName, IWarningSet ws)
        {
            // Returns before any task is queued when no log path is set.
            if (string.IsNullOrWhiteSpace(InitialConfig?.LogPath))
                return;
            // The method is async void, so callers cannot await it or see its errors. Failures
            // inside are caught and logged instead.
            await Task.Run(() =>
            {
                try
                {
                    lock (_alarmLock)
                    {
                        // CreateDirectory does nothing when the directory already exists.
                        Directory.CreateDirectory(InitialConfig.LogPath);
                        string file = Path.Combine(InitialConfig.LogPath, $"Alarm_{Name}_{now:yyyyMMdd}.csv");
                        // Existence is checked before opening, because the appending StreamWriter
                        // creates the file. The header is therefore written exactly once, into a
                        // newly created day file.
                        bool isFileExist = File.Exists(file);
                        using (StreamWriter sw = new StreamWriter(file, true, Encoding.UTF8))
                        {
                            if (!isFileExist)
                                sw.WriteLine("Time,Source,AlarmCode,AlarmDescription,AlarmStatus");
                            // The file name uses the date of now and the row uses its time, so one
                            // file collects each calendar day. A true CurrentStatus writes 报警 and
                            // false writes 停止.
                            sw.WriteLine($"{now:HH:mm:ss.fff},{deviceName},{ws.WarningCode},{ws.WarningDescription},{(ws.CurrentStatus ? "报警" : "停止")}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogAsync(DateTime.Now, LogLevel.Error, $"{Name}保存报警记录异常，{ex.GetExceptionMessage()}");
                }
            });
        }

        /// <summary>
        /// 释放时关闭运行中或暂停的设备
        /// </summary>
        public virtual void Dispose()
        {
            // Only running or paused devices are closed. A device in any other state is left as it
            // is.
            if (CurrentState == DeviceState.DSOpen || CurrentState == DeviceState.DSPause)
                StateChange(DeviceState.DSClose);
        }
    }
}
