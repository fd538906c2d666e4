using Calnoren.Common.Helper;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Log settings that each device config carries through IInitialConfig.
    /// </summary>
    public interface ILogConfig
    {
        /// <summary>
        /// 日志路径
        /// </summary>
        string LogPath { get; set; }
        /// <summary>
        /// 日志级别
        /// </summary>
        EnumHelper.LogLevel LogLevel { get; set; }
        /// <summary>
        /// 是否允许输出日志
        /// </summary>
        bool IsEnableLog { get; set; }
    }
}
