using Calnoren.Common.Model;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Warning is 0 and the default; Hint is 1 and ProgramNotice is 2, by declaration order.
    /// </summary>
    public enum WarningLevel
    {
        /// <summary>
        /// 警告
        /// </summary>
        [ResDescription("报警")]
        Warning,
        /// <summary>
        /// 提示
        /// </summary>
        [ResDescription("提示")]
        Hint,
        /// <summary>
        /// 程序内部通知
        /// </summary>
        [ResDescription("程序内部通知")]
        ProgramNotice
    }
}
