using Calnoren.Common.Interface;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 监控配置参数，T 为其监控设置的类型
    /// </summary>
    public interface IMonitorConfig<T> : IMonitorConfig where T : IMonitorSet
    {
    }
}
