/*
 * Two integer-backed enums: AGV command codes and AGV task states. Every member has an explicit
 * value, so casting between int and these enums depends on those exact numbers, and reordering the
 * members does not change them.
 */
namespace Calnoren.Common.Base
{
    /// <summary>
    /// AGV指令代码
    /// </summary>
    public enum AGVCode : int
    {
        QueryPosition = 1004,
        QueryTaskStatus = 1020,
        QueryIO = 1013,
        CancelTask = 3003,
        PauseTask = 3001,
        TaskOrder = 3051,
        QueryBattery = 1007,
    }

    /// <summary>
    /// AGV任务状态
    /// </summary>
    public enum AGVTaskStatus : int
    {
        None = 0,
        Waiting = 1,
        Running = 2,
        Suspended = 3,
        Completed = 4,
        Failed = 5,
        Cancelled = 6,
    }
}
