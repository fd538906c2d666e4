/*
 * A reusable tool held in a pool, with an Id, an availability flag and counters for executions and
 * recycles. A RecycleThreshold of zero or less means there is no recycle limit. CreateNewTool
 * builds a replacement, CompareTo orders tools, and events report priority changes and finished
 * runs.
 */
namespace Calnoren.Common.Model
{
    public interface IPoolTool:System.IComparable<IPoolTool>
    {
        string Id { get; set; }
        bool IsAvailable { get; set; }

        int ExecuteTimes { get; set; }

        int RecycleTimes { get; set; }

        /// <summary>
        /// 回收阈值,如果<=0 则不存在这样的回收限制
        /// </summary>
        int RecycleThreshold { get; set; }

        /// <summary>
        /// 创建一个新的工具----除了视觉句柄之外的数据应当继承过来
        /// </summary>
        /// <returns></returns>
        IPoolTool CreateNewTool(object obj);

        /// <summary>
        /// 当优先级别发生了变化
        /// </summary>
        event System.Action<IPoolTool> OnPriorityChanged;

        /// <summary>
        /// 当视觉工具工作完成后
        /// </summary>
        event System.Action<IPoolTool> OnToolRunDone;
    }
}
