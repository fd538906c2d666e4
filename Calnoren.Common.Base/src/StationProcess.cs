/*
 * Loads a station configuration from JSON, or falls back to a factory default, then builds the
 * enabled devices and wires their logs, exceptions, monitor triggers and alarms into this process.
 * A monitor trigger is resolved by method code to a public method marked with
 * ProcessMethodAttribute, and the call runs through reflection. By default that method runs the
 * monitor set's operation on the named device. InitialProcess must run before Open. It also points
 * a static reference at this instance, which container registrations read each time they are
 * resolved. Open starts every device that did not fail initialisation, and Close stops them in
 * reverse order.
 */
using Autofac;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System.Reflection;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 工站流程：按配置创建设备，连接设备监听与调用，打开和关闭设备
    /// </summary>
    [Process(PROCESSCODE, DeviceAttributeType.Device)]
    public class StationProcess : IProcess
    {
        /// <summary>
        /// Used by the Process attribute here and on StationProcessConfig, and passed to the
        /// factory for the default configuration.
        /// </summary>
        public const string PROCESSCODE = "Station";

        /// <summary>
        /// 流程配置的序列化设置，接口类型的配置按实际类型保存
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };

        /// <summary>
        /// 容器中注册的配置、设备和方法都取自当前流程
        /// </summary>
        private static StationProcess current = null;
        /// <summary>
        /// Registrations are added to the shared builder once per application domain. Later
        /// InitialProcess calls only repoint current, which the registered lambdas read when they
        /// are resolved.
        /// </summary>
        private static readonly object registerLock = new object();
        private static bool isRegistered = false;

        /// <summary>
        /// Set by InitialProcess(string). SaveProcessConfig writes to this path and CreateNewConfig
        /// writes beside it.
        /// </summary>
        private string configPath = "";
        /// <summary>
        /// Stays null when logging is disabled. LogAsync then only raises OnLog.
        /// </summary>
        private LoggerHelper logger = null;

        public StationProcess(string productionCode)
        {
            ProductionCode = productionCode;
        }

        /// <summary>
        /// A new Guid is created for each instance and is not stored in the configuration.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public IProcessConfig IConfig { get; set; }
        public List<ProcessMethodAttribute> ProcessMethodCollection { get; set; } = new List<ProcessMethodAttribute>();
        public Dictionary<string, MethodInfo> ProcessMethodDict { get; set; } = new Dictionary<string, MethodInfo>();
        public List<IDevice> DeviceCollection { get; set; } = new List<IDevice>();
        public string ProductionCode { get; set; }
        /// <summary>
        /// Changed only through SetProcessState, which also raises OnProcessStateChanged.
        /// </summary>
        public DeviceState ProcessState { get; set; } = DeviceState.DSUninit;
        public Action<DateTime, Exception> OnExceptionOccured { get; set; }

        public event Action<DeviceState> OnProcessStateChanged;
        public event Action<RunState> OnProcessRunStateChanged;
        public event Action<IWarningSet> OnAlarmRaised;
        public event Action<DateTime, string, string, string, List<string>> OnUpdateResult;
        public event Action<object, float> OnUpdateCT;
        public event Action<LogMsg> OnLog;

        /// <summary>
        /// The configuration path is remembered for later saves.
        /// </summary>
        public void InitialProcess(string configPath)
        {
            this.configPath = configPath;
            // When the file is missing, the factory default is used but not written to disk until
            // it is saved.
            IConfig = File.Exists(configPath)
                ? JsonConvert.DeserializeObject<IProcessConfig>(File.ReadAllText(configPath), JsonSettings)
                : ProcessFactory.CreateStationConfig(PROCESSCODE, out _);
            InitialProcess();
        }

        public void InitialProcess()
        {
            // A logger created by an earlier call is not cleared here when logging has since been
            // turned off.
            if (IConfig.IsLogEnabled)
            {
                logger = new LoggerHelper(IConfig.LogPath, "Process", IConfig.DefaultLogLevel);
            }
            GlobalVar.LogFileSizeLimit = IConfig.LogFileSizeLimit;
            // Unsubscribing before subscribing keeps repeated InitialProcess calls from adding
            // duplicate handlers.
            CommonLogger.OnLog -= LogAsync;
            CommonLogger.OnLog += LogAsync;

            // Old devices are disposed first, which closes any that are open or paused, before the
            // list is rebuilt.
            DeviceCollection.ForEach(d => d.Dispose());
            DeviceCollection.Clear();
            // Disabled configurations are skipped. Devices are created in camera, PLC, other
            // order, which also sets the order of Open and the reverse order of Close.
            foreach (var config in IConfig.GetAllDeviceInitialConfigs().Where(c => c.IsEnabled))
            {
                var device = DeviceFactory.GetDeviceInstanceByTypeName(config.DriverType);
                // An unknown driver type is logged and skipped, so one bad entry does not stop the
                // other devices.
                if (device == null)
                {
                    LogAsync(new LogMsg(DateTime.Now, LogLevel.Error, $"设备{config.Name}的类型{config.DriverType}不存在"));
                    continue;
                }
                device.InitialConfig = config;
                device.OnLog += LogAsync;
                // The lambda reads OnExceptionOccured when an exception happens, so a handler
                // assigned after initialisation still receives device exceptions.
                device.OnExceptionOccured = (dt, ex) => OnExceptionOccured?.Invoke(dt, ex);
                if (device is IMonitor monitor)
                {
                    monitor.OnMonitorInvoke = OnMonitorInvoke;
                    // Only the warning set is forwarded. The time and the device are dropped.
                    monitor.OnMonitorAlarm = (dt, d, warningSet) => OnAlarmRaised?.Invoke(warningSet);
                }
                DeviceCollection.Add(device);
            }
            InitialProcessMethods();

            // Current must be assigned before the registrations, because their lambdas dereference
            // it when they are resolved.
            current = this;
            lock (registerLock)
            {
                if (!isRegistered)
                {
                    GlobalVar.Builder.Register(c => current.IConfig).As<IProcessConfig>();
                    GlobalVar.Builder.Register(c => current.DeviceCollection).As<List<IDevice>>();
                    GlobalVar.Builder.Register(c => current.ProcessMethodCollection).As<List<ProcessMethodAttribute>>();
                    // The tool pools are created from whichever configuration is current at the
                    // moment of resolving.
                    GlobalVar.Builder.Register(c => MachineLearningBase.CreateHalconToolPools(current.IConfig));
                    isRegistered = true;
                }
            }

            AutoDeleteHelper.Instance.SetDeleteOption(IConfig);
            AutoDeleteHelper.Instance.Start();
            // Hook failures during Init are caught inside StateChange and leave that device in
            // DSExcept, so initialisation of the remaining devices continues.
            DeviceCollection.ForEach(d => d.StateChange(DeviceState.DSInit));
            SetProcessState(DeviceState.DSInit);
        }

        public void InitialProcessMethods()
        {
            // Both collections are cleared first so that repeated calls do not accumulate entries.
            ProcessMethodCollection.Clear();
            ProcessMethodDict.Clear();
            // GetMethods returns only public methods, including those declared in derived process
            // types.
            foreach (var method in GetType().GetMethods())
            {
                var attr = method.GetCustomAttribute<ProcessMethodAttribute>();
                if (attr != null)
                {
                    ProcessMethodCollection.Add(attr);
                    // When two methods share a MethodCode, the dictionary keeps the last one
                    // found, while the collection lists both attributes.
                    ProcessMethodDict[attr.MethodCode] = method;
                }
            }
        }

        public void Open(bool isServiceMode = false)
        {
            // 初始化失败的设备留在异常状态（原因已记入其日志），不妨碍其他设备打开
            DeviceCollection.Where(d => d.CurrentState != DeviceState.DSExcept).ToList().ForEach(d => d.StateChange(DeviceState.DSOpen));
            // The process reports DSOpen even when some devices were skipped or failed to open.
            SetProcessState(DeviceState.DSOpen);
        }

        public void Open()
        {
            Open(false);
        }

        public void Close()
        {
            // 与打开相反的顺序关闭，客户端先于其服务端关闭
            DeviceCollection.AsEnumerable().Reverse().ToList().ForEach(d => d.StateChange(DeviceState.DSClose));
            // The auto-delete helper started in InitialProcess is stopped after the devices.
            AutoDeleteHelper.Instance.Close();
            SetProcessState(DeviceState.DSClose);
        }

        private void SetProcessState(DeviceState state)
        {
            // The event is raised on every call, even when the state has not changed.
            ProcessState = state;
            OnProcessStateChanged?.Invoke(state);
        }

        /// <summary>
        /// 设备监听触发：执行监听设置指定的流程方法，结果作为监听设备的回复
        /// </summary>
        private void OnMonitorInvoke(DateTime dt, string invokeDevice, IDevice device, IMonitorSet monitorSet)
        {
            try
            {
                // A blank MethodCode falls back to the code "RunDeviceOperation". That resolves
                // only if a marked method was registered under that code.
                string code = string.IsNullOrWhiteSpace(monitorSet.MethodCode) ? nameof(RunDeviceOperation) : monitorSet.MethodCode;
                // The monitor set is passed as the only argument, so each process method must
                // accept it as a single parameter. A return value that is not a ResponseMessage
                // becomes a null response.
                monitorSet.Response = ProcessMethodDict.TryGetValue(code, out var method)
                    ? method.Invoke(this, new object[] { monitorSet }) as ResponseMessage
                    : new ResponseMessage(false, $"流程方法{code}不存在");
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions from the invoked method in
                // TargetInvocationException. The message therefore comes from that wrapper unless
                // GetExceptionMessage unwraps it.
                monitorSet.Response = new ResponseMessage(false, ex.GetExceptionMessage());
                OnExceptionOccured?.Invoke(dt, ex);
            }
        }

        /// <summary>
        /// 在监听设置的调用设备上执行其操作配置
        /// </summary>
        [ProcessMethod("", nameof(RunDeviceOperation), "执行设备操作", InvokeType.TestInvoke)]
        public ResponseMessage RunDeviceOperation(IMonitorSet monitorSet)
        {
            // The device is matched by Id against ExecuteDevice. A matching device that does not
            // derive from DeviceBase is treated the same as a missing one.
            if (DeviceCollection.FirstOrDefault(d => d.Id == monitorSet.ExecuteDevice) is DeviceBase device)
            {
                var response = device.Run(monitorSet.OpConfig);
                // 监听设备按结果回复，文本通信设备回复结果文本
                response.IsReply = true;
                // A DataStr the operation already set is kept. Otherwise the display text of the
                // response is used.
                response.DataStr ??= response.GetDisplayText();
                return response;
            }
            return new ResponseMessage(false, $"调用设备{monitorSet.ExecuteDevice}不存在");
        }

        public void SaveProcessConfig(IProcessConfig config)
        {
            // The declared type IProcessConfig together with TypeNameHandling.Auto writes the root
            // $type, which the interface-typed deserialisation in InitialProcess needs.
            File.WriteAllText(configPath, JsonConvert.SerializeObject(config, typeof(IProcessConfig), JsonSettings));
        }

        public void CreateNewConfig(IProcessConfig config, string newProductionCode)
        {
            // Same folder and extension as the current file. For example, configPath
            // Config\A01.json with code B02 gives Config\B02.json, and an existing file there is
            // overwritten.
            string newPath = Path.Combine(Path.GetDirectoryName(configPath), newProductionCode + Path.GetExtension(configPath));
            File.WriteAllText(newPath, JsonConvert.SerializeObject(config, typeof(IProcessConfig), JsonSettings));
            SettingHelper.AddNewProductionCode(newProductionCode);
        }

        public void LogAsync(LogMsg msg)
        {
            // File logging comes first, then OnLog subscribers.
            logger?.LogAsync(msg);
            OnLog?.Invoke(msg);
        }

        public void Dispose()
        {
            // The same handler removal as in InitialProcess, so the static logger no longer holds
            // this instance.
            CommonLogger.OnLog -= LogAsync;
            DeviceCollection.ForEach(d => d.Dispose());
        }
    }
}
