using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 工具池。GetCurrentTool hands out the free tool that sorts first by CompareTo (the fewest
    /// ExecuteTimes) and raises its ExecuteTimes. In a locking group (IsLockAvaiable) the tool is
    /// marked unavailable until it raises OnToolRunDone; when every tool is taken the group grows
    /// up to its MaxNum, and after that the caller waits for a tool to come back. Tools of a group
    /// without locking are shared and never wait. RecycleThreshold is handed to every tool, which
    /// does its own recycling.
    /// </summary>
    public class ToolPool<T> where T : IPoolTool
    {
        /// <summary>
        /// Milliseconds that GetCurrentTool and Reset wait for a taken tool to come back.
        /// </summary>
        private const int WaitTimeout = 30000;

        private readonly object _lock = new object();
        private List<ToolGroup> _groups = new List<ToolGroup>();
        private bool _isResetting = false;

        /// <summary>
        /// 池内全部工具。Replaced by a new list on every change, so a caller can walk it while the
        /// pool changes.
        /// </summary>
        public List<T> ToolQueue { get; private set; } = new List<T>();

        /// <summary>
        /// 工具执行完成并归还后触发
        /// </summary>
        public event Action<T> OnElementOutput;

        /// <summary>
        /// Adds a group of tools built by new TTool().CreateNewTool(args[0]). A tool that fails to
        /// build (null or an exception) is left out. Throws when initialNum is above zero and no
        /// tool could be built.
        /// </summary>
        /// <param name="initialNum">初始数量</param>
        /// <param name="maxNum">最大数量，小于初始数量时按初始数量</param>
        /// <param name="recycleThreshold">回收阈值，设置到每个工具</param>
        /// <param name="isLockAvaiable">工具取用后是否锁定到执行完成</param>
        /// <param name="args">args[0]为创建工具的参数</param>
        public void Initial<TTool>(int initialNum, int maxNum, int recycleThreshold, bool isLockAvaiable, object[] args) where TTool : T, new()
        {
            var group = new ToolGroup
            {
                Factory = new TTool(),
                Arg = args != null && args.Length > 0 ? args[0] : null,
                InitialNum = Math.Max(initialNum, 0),
                MaxNum = Math.Max(maxNum, initialNum),
                RecycleThreshold = recycleThreshold,
                IsLockAvaiable = isLockAvaiable,
            };
            var tools = CreateTools(group, group.InitialNum);
            if (group.InitialNum > 0 && tools.Count == 0)
            {
                throw new InvalidOperationException("工具池初始化失败，未能创建任何工具");
            }
            lock (_lock)
            {
                group.Tools.AddRange(tools);
                tools.ForEach(Attach);
                _groups.Add(group);
                RefreshQueue();
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Moves the tools of another pool into this one. Each group keeps its own limits, and the
        /// tools report to this pool from now on; the other pool is left empty.
        /// </summary>
        public void Add(ToolPool<T> pool)
        {
            if (pool == null || pool == this)
            {
                return;
            }
            List<ToolGroup> groups;
            lock (pool._lock)
            {
                groups = pool._groups;
                pool._groups = new List<ToolGroup>();
                groups.SelectMany(g => g.Tools).ToList().ForEach(pool.Detach);
                pool.RefreshQueue();
            }
            lock (_lock)
            {
                _groups.AddRange(groups);
                groups.SelectMany(g => g.Tools).ToList().ForEach(Attach);
                RefreshQueue();
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// 获取一个可用工具，超时或工具池为空时返回默认值(null)
        /// </summary>
        public T GetCurrentTool()
        {
            return GetCurrentTool(null);
        }

        /// <summary>
        /// 获取一个可用工具，超时或工具池为空时返回默认值(null)
        /// </summary>
        /// <param name="path">工具路径，只用于超时日志</param>
        public T GetCurrentTool(string path)
        {
            lock (_lock)
            {
                var deadline = DateTime.Now.AddMilliseconds(WaitTimeout);
                while (true)
                {
                    if (!_isResetting)
                    {
                        if (TryTakeFreeTool(out T tool) || TryGrow(out tool))
                        {
                            return tool;
                        }
                        if (_groups.Count == 0)
                        {
                            return default;
                        }
                    }
                    var remaining = (int)(deadline - DateTime.Now).TotalMilliseconds;
                    if (remaining <= 0)
                    {
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"工具池{path}等待可用工具超时{WaitTimeout}ms");
                        return default;
                    }
                    Monitor.Wait(_lock, remaining);
                }
            }
        }

        /// <summary>
        /// Rebuilds every group with its InitialNum new tools and closes the old ones (Close for an
        /// IMLVisionTool, else Dispose). It first waits up to the timeout for taken tools to come
        /// back; a tool still running after that is closed anyway. GetCurrentTool waits meanwhile.
        /// </summary>
        /// <param name="entrance">复位来源，只用于日志</param>
        public void Reset(Enum entrance)
        {
            lock (_lock)
            {
                _isResetting = true;
                try
                {
                    var deadline = DateTime.Now.AddMilliseconds(WaitTimeout);
                    while (_groups.Any(g => g.IsLockAvaiable && g.Tools.Any(t => !t.IsAvailable)))
                    {
                        var remaining = (int)(deadline - DateTime.Now).TotalMilliseconds;
                        if (remaining <= 0)
                        {
                            CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"工具池复位({entrance})等待工具归还超时，强制复位");
                            break;
                        }
                        Monitor.Wait(_lock, remaining);
                    }
                    foreach (var group in _groups)
                    {
                        var oldTools = group.Tools;
                        oldTools.ForEach(Detach);
                        oldTools.ForEach(CloseTool);
                        group.Tools = CreateTools(group, group.InitialNum);
                        group.Tools.ForEach(Attach);
                        group.CanGrow = true;
                    }
                    RefreshQueue();
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"工具池复位({entrance})完成，工具数量{ToolQueue.Count}");
                }
                finally
                {
                    _isResetting = false;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        /// <summary>
        /// Takes the free tool that sorts first. Called under _lock.
        /// </summary>
        private bool TryTakeFreeTool(out T tool)
        {
            tool = default;
            ToolGroup toolGroup = null;
            foreach (var group in _groups)
            {
                foreach (var t in group.Tools)
                {
                    if (group.IsLockAvaiable && !t.IsAvailable)
                    {
                        continue;
                    }
                    if (toolGroup == null || t.CompareTo(tool) < 0)
                    {
                        tool = t;
                        toolGroup = group;
                    }
                }
            }
            if (toolGroup == null)
            {
                return false;
            }
            Take(toolGroup, tool);
            return true;
        }

        /// <summary>
        /// Builds one more tool in the first group below its MaxNum and takes it. A group whose
        /// build fails stops growing until the next Reset. Called under _lock.
        /// </summary>
        private bool TryGrow(out T tool)
        {
            tool = default;
            foreach (var group in _groups)
            {
                if (!group.CanGrow || group.Tools.Count >= group.MaxNum)
                {
                    continue;
                }
                var tools = CreateTools(group, 1);
                if (tools.Count == 0)
                {
                    group.CanGrow = false;
                    continue;
                }
                tool = tools[0];
                group.Tools.Add(tool);
                Attach(tool);
                RefreshQueue();
                Take(group, tool);
                return true;
            }
            return false;
        }

        private void Take(ToolGroup group, T tool)
        {
            if (group.IsLockAvaiable)
            {
                tool.IsAvailable = false;
            }
            tool.ExecuteTimes++;
        }

        private List<T> CreateTools(ToolGroup group, int count)
        {
            var tools = new List<T>();
            for (int i = 0; i < count; i++)
            {
                try
                {
                    if (group.Factory.CreateNewTool(group.Arg) is T tool)
                    {
                        tool.RecycleThreshold = group.RecycleThreshold;
                        tools.Add(tool);
                    }
                }
                catch (Exception ex)
                {
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"工具池创建工具异常，{ExceptionHelper.GetExceptionMessage(ex)}");
                }
            }
            return tools;
        }

        private void CloseTool(T tool)
        {
            try
            {
                if (tool is IMLVisionTool mlTool)
                {
                    mlTool.Close();
                }
                else if (tool is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception ex)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"工具池关闭工具{tool.Id}异常，{ExceptionHelper.GetExceptionMessage(ex)}");
            }
        }

        private void Attach(T tool)
        {
            tool.OnToolRunDone += ToolRunDone;
            tool.OnPriorityChanged += ToolPriorityChanged;
        }

        private void Detach(T tool)
        {
            tool.OnToolRunDone -= ToolRunDone;
            tool.OnPriorityChanged -= ToolPriorityChanged;
        }

        private void RefreshQueue()
        {
            ToolQueue = _groups.SelectMany(g => g.Tools).ToList();
        }

        /// <summary>
        /// The tool is free again: waiting callers are woken, then OnElementOutput is raised
        /// outside the lock.
        /// </summary>
        private void ToolRunDone(IPoolTool tool)
        {
            lock (_lock)
            {
                tool.IsAvailable = true;
                Monitor.PulseAll(_lock);
            }
            if (tool is T t)
            {
                OnElementOutput?.Invoke(t);
            }
        }

        private void ToolPriorityChanged(IPoolTool tool)
        {
            lock (_lock)
            {
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Tools built from one Initial call, with that call's limits.
        /// </summary>
        private class ToolGroup
        {
            public T Factory;
            public object Arg;
            public int InitialNum;
            public int MaxNum;
            public int RecycleThreshold;
            public bool IsLockAvaiable;
            public bool CanGrow = true;
            public List<T> Tools = new List<T>();
        }
    }
}
