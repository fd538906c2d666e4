using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 操作配置
    /// </summary>
    public interface IOperationConfig
    {
        /// <summary>
        /// 失败后重试的次数
        /// </summary>
        int ReTryTimes { get; set; }
        /// <summary>
        /// 输入参数列表
        /// </summary>
        List<int> InputPara { get; set; }
        /// <summary>
        /// 触发监控条件
        /// </summary>
        int TriggerValue { get; set; }
        /// <summary>
        /// 触发监控条件：字符串模式
        /// </summary>
        string TriggerStr { get; set; }
        /// <summary>
        /// 触发监控的出处
        /// </summary>
        string TriggerSource { get; set; }
        /// <summary>
        /// 异常值参数
        /// </summary>
        int ExceptionValue { get; set; }
        /// <summary>
        /// 监控设置ID
        /// </summary>
        string MonitorSetId { get; set; }
        /// <summary>
        /// 执行设备ID
        /// </summary>
        string ExecuteDeviceId { get; set; }
        /// <summary>
        /// 输出结果值
        /// </summary>
        string OutputData { get; set; }

        /// <summary>
        /// 执行前的延时
        /// </summary>
        int DelayBefore { get; set; }
        /// <summary>
        /// 执行后的延时
        /// </summary>
        int DelayAfter { get; set; }
    }
}
