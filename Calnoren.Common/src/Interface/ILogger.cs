/*
 * Two logging contracts: ILogger producers raise OnLog and accept LogAsync messages, while
 * ILogOutput consumers display messages and raise OnLogMsgOutput.
 */
using Calnoren.Common.Helper;
using System;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 需要记录日志
    /// </summary>
    public interface ILogger
    {
        event Action<LogMsg> OnLog;
        void LogAsync(LogMsg msg);
    }
    public interface ILogOutput
    {
        event Action<LogMsg> OnLogMsgOutput;
        void LogDisplay(LogMsg msg);
    }
}
