/*
 * Wraps one HDevEngine procedure, loaded from ToolParam.AlgorithemPath, and runs it on a single
 * long-lived background worker. LoadProcedure creates the procedure call and any configured Halcon
 * handles, then starts the worker, which waits on _handleBefore for a job. Each RunProcedure
 * overload writes its inputs into shared fields under _execLock, signals the worker, then waits on
 * _handleAfter while the worker fills _result or _halconResult. _workerVersion and _isRunning let
 * Dispose and ResetEngine retire an old worker. The pool members (IsAvailable, CompareTo,
 * CreateNewTool, RecycleTimes) let a tool pool choose and recycle instances.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Helper;
using HalconDotNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Base
{
    public class HDevEngineTool : IDisposable, IPoolTool, IComparable<IPoolTool>
    {
        /// <summary>
        /// Bound to procedure. LoadProcedure replaces it and Dispose sets it to null. Inputs,
        /// execution and outputs all go through this one object, under _execLock, apart from the
        /// handle binding done when a worker starts.
        /// </summary>
        private HDevProcedureCall procedureCall;
        /// <summary>
        /// Applies Halcon system parameters stored as a JSON object in HalconParam.dat, one
        /// property per parameter, each value read as a string. A missing or blank file applies
        /// nothing. Each name that is set without error is added to _paramNames, so GetSystemInfo
        /// logs it later. A failing name is logged and the rest are still applied. Example:
        /// {"a":"1"} sets a to "1" and adds a to the list.
        /// </summary>
        public static void Initial()
        {
            if (TempFileHelper.ReadTempFile("HalconParam.dat", out string str))
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    var obj = JsonConvert.DeserializeObject<JObject>(str);
                    obj.Properties().ToList().ForEach(j =>
                    {
                        var val = j.Value.Value<string>();
                        try
                        {
                            HOperatorSet.SetSystem(j.Name, val);
                            if (!_paramNames.Contains(j.Name))
                            {
                                _paramNames.Add(j.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"Halcon系统设置{j.Name}为{val}异常，{ExceptionHelper.GetExceptionMessage(ex)}");
                        }
                    });
                }
            }
            GetSystemInfo();
        }
        /// <summary>
        /// Names whose current values GetSystemInfo logs. The list starts with three fixed names,
        /// grows through Initial, and the Contains check keeps it free of duplicates.
        /// </summary>
        private static List<string> _paramNames = new List<string> ( new string[] {"global_mem_cache", "temporary_mem_cache", "parallelize_operators" });

        /// <summary>
        /// Builds one log line of name:value pairs from GetSystem for every entry in _paramNames. A
        /// name that cannot be read is logged on its own and left out, and the line is still
        /// written.
        /// </summary>
        private static void GetSystemInfo()
        {
            string str = "当前Halcon系统设置，";
            _paramNames.ForEach(u =>
            {
                try
                {
                    HOperatorSet.GetSystem(u, out HTuple v);
                    str = str + u + ":" + v.S + "；";
                }
                catch (Exception ex)
                {
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, "Halcon系统获取参数" + u + "异常，" + ExceptionHelper.GetExceptionMessage(ex));
                }
            });
            CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, str);
        }

        /// <summary>
        /// 算法工具Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 算法工具设置
        /// </summary>
        public HalconToolParam ToolParam { get; set; } = new HalconToolParam();

        /// <summary>
        /// Dispose sets this to null, so ResetEngine builds a new engine before LoadProcedure calls
        /// into it again.
        /// </summary>
        private HDevEngine MyEngine = new HDevEngine();
        private string ProcedurePath = "";
        private string ProcedureName = "";
        private HDevProcedure procedure = null;

        /// <summary>
        /// 脚本运行锁
        /// </summary>
        private object _runLock = new object();

        /// <summary>
        /// Held by the worker for one run, while inputs are written, and while handles are freed.
        /// </summary>
        private object _execLock = new object();
        /// <summary>
        /// Generation number of the current worker. Each worker takes ++_workerVersion when it
        /// starts, and Dispose bumps it. Example: the first load gives 1, Dispose makes 2 and
        /// ResetEngine's reload makes 3. An old worker holding 1 that wakes late then exits, even
        /// though _isRunning is true again.
        /// </summary>
        private int _workerVersion;

        /// <summary>
        /// 执行次数
        /// </summary>
        public int ExecuteTimes { get; set; } = 1;
        private bool isAvailable = true;

        /// <summary>
        /// Chooses where the worker stores the next result: true fills _result for the tuple
        /// overload, false fills _halconResult. It is volatile because the worker thread reads it.
        /// </summary>
        private volatile bool _isResultTuple=true;
        /// <summary>
        /// Result slot for the tuple overload: success flag, output control values, output iconic
        /// objects, accumulated error text and elapsed milliseconds.
        /// </summary>
        private Tuple<bool, Dictionary<string, HTuple>, Dictionary<string, HObject>, string,int> _result;
        private HalconResult _halconResult;
        /// <summary>
        /// Manual-reset signals: _handleBefore tells the worker a job is ready, and _handleAfter
        /// tells the caller the job has finished. A set event stays set until it is reset, so the
        /// worker resets _handleBefore and callers reset _handleAfter, each while holding
        /// _execLock.
        /// </summary>
        private ManualResetEvent _handleBefore = new ManualResetEvent(false);
        private ManualResetEvent _handleAfter = new ManualResetEvent(false);

        /// <summary>
        /// The current job's inputs and requested output names. RunProcedure writes them under
        /// _execLock and the worker reads them under the same lock. A null or empty collection
        /// makes the worker skip that step.
        /// </summary>
        Dictionary<string, HTuple> _inputHTupleDict;
        Dictionary<string, HObject> _inputImgDict;
        List<string> _outputHTuples;
        List<string> _outputObjs;
        /// <summary>
        /// Creates no procedure and no worker. ToolParam.AlgorithemPath must be set and
        /// LoadProcedure called before a run can return a result.
        /// </summary>
        public HDevEngineTool()
        {
            ProcedureName = "";
            Id = UIDGenerator.Instance.GetUIDWithKey("HalconTool", ProcedureName);
        }
        /// <summary>
        /// Wraps the script path in a default HalconToolParam, so no handles are created. The Id
        /// key uses the file name without its extension.
        /// </summary>
        public HDevEngineTool(string algorithemPath)
        {
            ToolParam.AlgorithemPath = algorithemPath;
            ProcedureName = Path.GetFileNameWithoutExtension(ToolParam.AlgorithemPath);
            Id = UIDGenerator.Instance.GetUIDWithKey("HalconTool", ProcedureName);
            LoadProcedure();
        }
        /// <summary>
        /// Keeps a reference to the given parameter object, so the handles LoadProcedure creates
        /// are stored in that object's HandleDetails entries.
        /// </summary>
        public HDevEngineTool(HalconToolParam halconParam)
        {
            ToolParam = halconParam;
            ProcedureName = Path.GetFileNameWithoutExtension(ToolParam.AlgorithemPath);
            Id = UIDGenerator.Instance.GetUIDWithKey("HalconTool", ProcedureName);
            LoadProcedure();
        }
        /// <summary>
        /// Dispose stops the worker and frees the handles and the engine. A fresh engine and
        /// LoadProcedure then recreate the handles and start a new worker, and the elapsed time is
        /// logged.
        /// </summary>
        public void ResetEngine()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Dispose();
            MyEngine = new HDevEngine();
            LoadProcedure();
            stopwatch.Stop();
            CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"工具{Id}重置完成，耗时{stopwatch.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Splits AlgorithemPath into a directory, registered as the engine's procedure path, and a
        /// name: dir/find.hdvp gives dir and find. Any previous call and procedure are disposed
        /// first, so each tool holds at most one procedure call. Handles are created only after the
        /// procedure has loaded.
        /// </summary>
        public void LoadProcedure()
        {
            ProcedurePath = Path.GetDirectoryName(ToolParam.AlgorithemPath);
            ProcedureName = Path.GetFileNameWithoutExtension(ToolParam.AlgorithemPath);
            MyEngine.AddProcedurePath(ProcedurePath);
            MyEngine.SetProcedurePath(ProcedurePath);
            procedureCall?.Dispose();
            procedureCall = null;
            procedure?.Dispose();
            procedure = null;
            try
            {
                procedure = new HDevProcedure(ProcedureName);
                procedureCall = new HDevProcedureCall(procedure);
            }
            catch (HDevEngineException ex)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception,
                    $"HDevProgram {ex.ProcedureName} Load fail ,Error Line : {ex.LineText}, Line number: {ex.LineNumber}, Halcon error number : {ex.HalconError}");
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, ex.ToString());
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, ex.Message);
                // On load failure no handles are created and no worker starts. The tuple overload
                // of RunProcedure then returns null after TimeOut, the other one at once.
                return;
            }
            // Creates one Halcon handle per configured detail and stores it in that detail's
            // HandleTuple. The worker later passes each non-zero handle to the procedure.
            for (int i = 0; i < ToolParam.HandleDetails.Count; i++)
            {
                var t = ToolParam.HandleDetails[i];
                switch (t.HandleType)
                {
                    case HalconHandleType.MetrologyHandle:
                        HOperatorSet.CreateMetrologyModel(out t.HandleTuple);
                        break;
                    case HalconHandleType.BarcodeHandle:
                        var codeType = "";
                        var hOptions = new List<string>();
                        var hValues = new List<string>();
                        // OptionParams[0] is the code type and the remaining items are read as
                        // name/value pairs. Example: [T, a, 1, b, 2] gives type T, options [a, b]
                        // and values [1, 2].
                        if (t.OptionParams.Count > 0)
                        {
                            codeType = t.OptionParams[0];
                        }
                        for (int j = 1; j < t.OptionParams.Count; j += 2)
                        {
                            hOptions.Add(t.OptionParams[j]);
                            hValues.Add(t.OptionParams[j + 1]);
                        }
                        HOperatorSet.CreateDataCode2dModel(codeType, hOptions.ToArray(), hValues.ToArray(), out t.HandleTuple);
                        break;
                    case HalconHandleType.ShapeHandle:
                        // A shape model is read only from the first file entry, and only when its
                        // path is not blank. Otherwise HandleTuple keeps its value, 0 by default,
                        // and binding and clearing skip it.
                        if (t.FilePathList.Count > 0 && !string.IsNullOrWhiteSpace(t.FilePathList[0].FilePath))
                        {
                            HOperatorSet.ReadShapeModel(t.FilePathList[0].FilePath, out t.HandleTuple);
                        }
                        break;
                }
            }
            // Started last so the worker binds handles that already exist. The call returns
            // without waiting for the worker.
            RunProcedureInStillThreadAsync();
        }

        /// <summary>
        /// 运行流程，非线程安全，使用前请确保脚本中没有共用的句柄赋值或者resultHDict的输出内容为空
        /// </summary>
        /// <returns>成功标志，输出参数结果字典，输出图像结果字典，输出结果消息字符串，耗时（ms）</returns>
        public Tuple<bool,Dictionary<string, HTuple>, Dictionary<string, HObject>, string,int> RunProcedure(Dictionary<string, HTuple> inputHTupleDict, Dictionary<string, HObject> inputImgDict, List<string> outputHTuples = null, List<string> outputObjs = null)
        {
            // _runLock admits one caller at a time for the whole round trip, because the job
            // fields, the result slots and both events are shared.
            lock (_runLock)
            {
                // While an earlier timed-out run is still executing, the worker holds this lock,
                // so a new call blocks here until that run ends. Clearing _result and resetting
                // _handleAfter then discards the late result before the new job is signalled.
                lock (_execLock)
                {
                    _result = null;
                    _isResultTuple = true;
                    _handleAfter.Reset();
                    _inputHTupleDict = inputHTupleDict;
                    _inputImgDict = inputImgDict;
                    _outputHTuples = outputHTuples;
                    _outputObjs = outputObjs;
                    _handleBefore.Set();
                }
                // Returns whatever _result holds when the wait ends: this run's tuple, or null if
                // TimeOut milliseconds passed first.
                _handleAfter.WaitOne(ToolParam.TimeOut);
                return _result;
            }    
        }

        /// <summary>
        /// 只允许自行控制超时时，不再内部等待超时
        /// </summary>
        public HalconResult RunProcedure(HalconRunParam runParam)
        {
            lock (_runLock)
            {
                // Waits with no limit while a worker runs; ToolParam.TimeOut is not used here.
                // Without a worker (the procedure failed to load, or the tool was disposed) it
                // returns null at once.
                lock (_execLock)
                {
                    _halconResult = null;
                    // Same handshake as the tuple overload, except that false routes the worker's
                    // output into _halconResult.
                    _isResultTuple = false;
                    _handleAfter.Reset();
                    _inputHTupleDict = runParam.InputTuples;
                    _inputImgDict = runParam.InputObjs;
                    _outputHTuples = runParam.OutputTuples;
                    _outputObjs = runParam.OutputObjs;
                    _handleBefore.Set();
                }
                if (_isRunning) _handleAfter.WaitOne();
                return _halconResult;
            }
        }

        /// <summary>
        /// Order matters. _handleAfter is set first to release any waiting caller. _isRunning and
        /// _workerVersion change before _handleBefore wakes the worker, so the worker exits instead
        /// of running a job. Taking _execLock then waits for a run in progress to end before
        /// handles and the procedure are freed.
        /// </summary>
        public void Dispose()
        {
            _handleAfter.Set();
            _isRunning = false;
            _workerVersion++;
            _handleBefore.Set();
            lock (_execLock)
            {
                ToolParam.HandleDetails.ForEach(d =>
                {
                    // Zero marks a handle that was never created or was already freed, so a
                    // repeated Dispose skips it. Each freed handle is set back to 0.
                    if (d.HandleTuple == 0) return;
                    switch (d.HandleType)
                    {
                        case HalconHandleType.MetrologyHandle:
                            // Clears the metrology objects and then the model itself. After each
                            // run the worker does only the first of these steps.
                            HOperatorSet.ClearMetrologyObject(d.HandleTuple, "all");
                            HOperatorSet.ClearMetrologyModel(d.HandleTuple);
                            break;
                        case HalconHandleType.BarcodeHandle:
                            HOperatorSet.ClearDataCode2dModel(d.HandleTuple);
                            break;
                        case HalconHandleType.ShapeHandle:
                            HOperatorSet.ClearShapeModel(d.HandleTuple);
                            break;
                    }
                    d.HandleTuple = 0;


                });
                procedureCall?.Dispose();
                procedure?.Dispose();
                procedureCall = null;
                procedure = null;
                // After this MyEngine is null. Within this class, only ResetEngine creates a
                // replacement engine.
                MyEngine.UnloadProcedure(ProcedureName);
                MyEngine.Dispose();
                MyEngine = null;
            }
        }

        #region 工具池接口应用
        public event Action<IPoolTool> OnToolRunDone;
        public event Action<IPoolTool> OnPriorityChanged;

        /// <summary>
        /// OnPriorityChanged fires only when the value actually changes, so setting the same value
        /// twice raises nothing.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
            set
            {
                if (isAvailable != value)
                {
                    isAvailable = value;
                    OnPriorityChanged?.Invoke(this);
                }
            }
        }
        /// <summary>
        /// RecycleTimes counts runs since the last forced collection, and RecycleThreshold sets how
        /// many runs trigger one.
        /// </summary>
        public int RecycleTimes { get; set; }
        public int RecycleThreshold { get; set; }

        /// <summary>
        /// Each new tool loads its own engine, procedure, handles and worker from the given
        /// parameter object.
        /// </summary>
        public IPoolTool CreateNewTool(object obj)
        {
            return new HDevEngineTool(obj as HalconToolParam);
        }
        /// <summary>
        /// Orders by ExecuteTimes, lowest first: 3 compared with 5 gives -2, so the tool with fewer
        /// executions sorts first. This class never changes ExecuteTimes from its default of 1.
        /// </summary>
        public int CompareTo(IPoolTool other)
        {
            return this.ExecuteTimes - other.ExecuteTimes;
        }

        #endregion

        /// <summary>
        /// True while a worker should keep looping. RunProcedureInStillThreadAsync sets it, Dispose
        /// clears it, and the HalconRunParam overload checks it so it never waits with no worker to
        /// answer.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// SpinWait is a struct kept in a field, so repeated SpinOnce calls keep its count and move
        /// from spinning to yielding the thread.
        /// </summary>
        private SpinWait _spinWait = new SpinWait();
        /// <summary>
        /// 独立线程执行脚本，保持控制权一直都存活不会消亡
        /// </summary>
        private async void RunProcedureInStillThreadAsync()
        {
            _isRunning = true;
            int version = ++_workerVersion;
            // Drops any signal left over from Dispose, so the new worker waits for a real job.
            _handleBefore.Reset();
            await Task.Run(() =>
            {
                // Each non-zero handle is bound once per worker, as a control input named INPUT_
                // plus HandleName, and stays bound for every later run.
                ToolParam.HandleDetails.ForEach(d =>
                {
                    if (d.HandleTuple == 0) return;
                    procedureCall.SetInputCtrlParamTuple("INPUT_" + d.HandleName, d.HandleTuple);
                });
                Stopwatch stopwatch = new Stopwatch();
                while (_isRunning)
                {
                    _spinWait.SpinOnce();
                    // Blocks until a RunProcedure call or Dispose sets _handleBefore.
                    _handleBefore.WaitOne();
                    Monitor.Enter(_execLock);
                    // Exits when the tool was disposed or a newer worker has started, releasing
                    // the lock first so Dispose can go on.
                    if (!_isRunning || version != _workerVersion) {
                        Monitor.Exit(_execLock);
                        return;
                    }
                    // Reset while holding the lock, so the next job needs a fresh Set.
                    _handleBefore.Reset();
                    stopwatch.Restart();
                    string err_msg = "";
                    int costTime = 0;
                    var result = true;
                    Dictionary<string, HTuple> outputHTupleDict = new Dictionary<string, HTuple>();
                    Dictionary<string, HObject> outputObjDict = new Dictionary<string, HObject>();
                    try
                    {
                        // Each entry is set using its key as the procedure parameter name. Null or
                        // empty collections are skipped.
                        if (_inputHTupleDict is not null && _inputHTupleDict.Count > 0)
                        {
                            foreach (var item in _inputHTupleDict)
                            {
                                procedureCall.SetInputCtrlParamTuple(item.Key, item.Value);
                            }
                        }
                        if (_inputImgDict is not null && _inputImgDict.Count > 0)
                        {
                            foreach (var item in _inputImgDict)
                            {
                                procedureCall.SetInputIconicParamObject(item.Key, item.Value);
                            }
                        }
                        procedureCall.Execute();
                    }
                    catch (HDevEngineException ex)
                    {
                        result = false;
                        err_msg += $"HDevProgram {ex.ProcedureName} Run fail , Line number: {ex.LineNumber}, Halcon error number : {ex.HalconError},ex:{ex.Message}";
                    }
                    // The elapsed time covers setting inputs and Execute, but not reading the
                    // outputs.
                    stopwatch.Stop();
                    costTime = (int)stopwatch.ElapsedMilliseconds;
                    try
                    {
                        // Outputs are read only after a successful run. A name that cannot be read
                        // maps to null, marks the whole result failed and adds its message, while
                        // the other names are still read. Example: outputs [a, b] with b failing
                        // give {a: value, b: null} and a result of false.
                        if (result)
                        {
                            if (_outputHTuples is not null && _outputHTuples.Count > 0)
                            {
                                _outputHTuples.ForEach(t =>
                                {
                                    try
                                    {
                                        outputHTupleDict[t] = procedureCall.GetOutputCtrlParamTuple(t);
                                    }
                                    catch (Exception ex)
                                    {
                                        result = false;
                                        err_msg += "\r\n获取" + t + "结果异常：" + ex.Message;
                                        outputHTupleDict[t] = null;
                                    }
                                });
                            }
                            if (_outputObjs is not null && _outputObjs.Count > 0)
                            {
                                _outputObjs.ForEach(t =>
                                {
                                    try
                                    {
                                        outputObjDict[t] = procedureCall.GetOutputIconicParamObject(t);
                                    }
                                    catch (Exception ex)
                                    {
                                        result = false;
                                        err_msg += "\r\n获取" + t + "结果异常：" + ex.Message;
                                        outputObjDict[t] = null;
                                    }
                                });
                            }
                        }
                        // The flag written by the caller decides which result slot receives this
                        // run's values.
                        if (_isResultTuple)
                        {
                            _result = new Tuple<bool, Dictionary<string, HTuple>, Dictionary<string, HObject>,string,int>(result, outputHTupleDict, outputObjDict, err_msg,costTime);
                        }
                        else
                        {
                            _halconResult = new HalconResult
                            {
                                IsOK = result,
                                Message = err_msg,
                                CosumedTime = costTime,
                                ResultTuples = outputHTupleDict,
                                ResultObjs = outputObjDict
                            };

                        }
                    }
                    catch (Exception ex)
                    {
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, ProcedureName + "脚本执行赋值时异常，" + ExceptionHelper.GetExceptionMessage(ex));
                    }
                    try
                    {
                        // After every run the objects added to metrology models are cleared, so
                        // the next run starts with empty models. The model handles themselves
                        // stay.
                        ToolParam.HandleDetails.ForEach(d =>
                        {
                            if (d.HandleTuple == 0) return;
                            switch (d.HandleType)
                            {
                                case HalconHandleType.MetrologyHandle:
                                    HOperatorSet.ClearMetrologyObject(d.HandleTuple, "all");
                                    break;
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, ProcedureName + "脚本释放句柄参数时异常，" + ExceptionHelper.GetExceptionMessage(ex));
                    }
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information,
                        $"{Id}执行{(result ? "完成" : $"失败，{err_msg}")}，耗时{costTime}ms");

                    // _handleAfter is set before _execLock is released, so a waiting caller finds
                    // the result slot already filled.
                    _handleAfter.Set();
                    Monitor.Exit(_execLock);

                    // Counted outside the lock. With RecycleThreshold 20, a forced collection runs
                    // on every 20th run. With a threshold of 0 or less it runs on every 101st run,
                    // once the count passes 100. The 100 limit also caps larger thresholds, so 150
                    // still triggers at 101.
                    RecycleTimes++;
                    if ((RecycleThreshold > 0 && RecycleTimes >= RecycleThreshold)||RecycleTimes>100)
                    {
                        RecycleTimes = 0;
                        ResetGCAsync();
                    }
                    // Raised on the worker thread, outside the lock and after the caller has been
                    // released.
                    OnToolRunDone?.Invoke(this);
                }
            });
        }
        /// <summary>
        /// Runs on the worker thread and blocks it through a full collection and the finalizer
        /// wait. It then logs the elapsed time and the current Halcon system parameters.
        /// </summary>
        private void ResetGCAsync()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            stopwatch.Stop();
            CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{Id}显式执行垃圾回收，耗时{stopwatch.ElapsedMilliseconds}ms");
            GetSystemInfo();
        }
    }
}
