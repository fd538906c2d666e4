using System;
using System.Threading;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 输入相关的变量
    /// </summary>
    public interface IInputConfig : IDisposable
    {
        /// <summary>
        /// 进程ID
        /// </summary>
        string ProcessId { get; set; }
        /// <summary>
        /// InputHandle is an AutoResetEvent: each Set releases one waiter and resets, so signals
        /// sent before anyone waits merge into one.
        /// </summary>
        string ProcessName { get; set; }
        /// <summary>
        /// 输入的信号
        /// </summary>
        AutoResetEvent InputHandle { get; set; }
        /// <summary>
        /// 是否需要输入
        /// </summary>
        bool IsInputNeed { get; set; }
        /// <summary>
        /// 注入的方法名
        /// </summary>
        string InputMethodName { get; set; }
        /// <summary>
        /// 输入的参数
        /// </summary>
        object InputPara { get; set; }
    }
}
