using Calnoren.Common.Model;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 监测设置
    /// </summary>
    public interface IMonitorSet : ISourceDevice
    {
        /// <summary>
        /// 标识
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// 待监控的设备ID
        /// </summary>
        string ExecuteDevice { get; set; }
        /// <summary>
        /// 监控方法代码
        /// </summary>
        string MethodCode { get; set; }
        /// <summary>
        /// 监控方法与描述
        /// </summary>
        string MethodDesc { get; }
        /// <summary>
        /// 正式监控项
        /// </summary>
        IOperationConfig OpConfig { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 显示文本
        /// </summary>
        string DisplayText { get; }
        /// <summary>
        /// 监控响应：采集到的数据的记录
        /// </summary>
        ResponseMessage Response { get; set; }
        /// <summary>
        /// 是否要落盘保存
        /// </summary>
        bool IsOriginOutput { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        bool IsEnable { get; set; }
    }
}
