/*
 * Holds the settings of a tool pool: initial and maximum tool counts, a recycle threshold and a
 * lock flag. Each property takes its category, description and display name from resource
 * attributes. GetDisplayText folds all four into one summary line, and ToString returns the same
 * text.
 */
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 工具池设置
    /// </summary>
    public class ToolPoolSetting : IComplexDisplay
    {
        [ResCategory("工具池设置")]
        [ResDescription("工具池初始化时创建的工具数量")]
        [ResDisplayName("初始数量")]
        public int InitialNum { get; set; } = 1;

        /// <summary>
        /// A value below InitialNum counts as InitialNum.
        /// </summary>
        [ResCategory("工具池设置")]
        [ResDescription("工具全部被占用时，工具池可扩充到的最大工具数量")]
        [ResDisplayName("最大数量")]
        public int MaxNum { get; set; } = 2;

        [ResCategory("工具池设置")]
        [ResDescription("工具每执行该次数后回收一次资源，小于等于0表示不做此限制")]
        [ResDisplayName("回收阈值")]
        public int RecycleThreshold { get; set; } = 0;

        [ResCategory("工具池设置")]
        [ResDescription("true：工具被取用后锁定，执行完成前不再分配给其它调用 false：不锁定，工具可同时分配给多个调用")]
        [ResDisplayName("工具锁定")]
        public bool IsLockAvaiable { get; set; } = true;

        public string GetDisplayText()
        {
            // With the defaults, this gives the initial count 1, maximum 2 and recycle 0, followed
            // by the locked label.
            return $"初始{InitialNum} 最大{MaxNum} 回收{RecycleThreshold} {(IsLockAvaiable ? "锁定" : "不锁定")}";
        }

        public override string ToString()
        {
            return GetDisplayText();
        }
    }
}
