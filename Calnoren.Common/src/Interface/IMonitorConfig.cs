namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 监控配置参数
    /// </summary>
    public interface IMonitorConfig : IMonitorSetCollection
    {
        /// <summary>
        /// MonitorInterval and MonitorTimeout are in seconds; convert them before passing to
        /// millisecond-based timers.
        /// </summary>
        bool IsEnableMonitor { get; set; }
        /// <summary>
        /// 监控间隔（单位：秒）
        /// </summary>
        int MonitorInterval { get; set; }
        /// <summary>
        /// 监控记录显示最长时间（单位：秒）
        /// </summary>
        int MonitorTimeout { get; set; }
    }
}
