using Calnoren.Common.Interface;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 监控类型模型数据
    /// </summary>
    public class MonitorSourceModel
    {
        /// <summary>
        /// 主键，唯一
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 监控名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 监控类型,数据类型设置，继承<typeparamref name="IMonitorSetType"/>的类型
        /// </summary>
        public Type MonitorSetType { get; set; }
    }
}
