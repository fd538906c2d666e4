/*
 * Per-device startup settings: identity, name, enabled flag and driver type string, plus inherited
 * log settings and property-change notification.
 */
namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 初始配置参数接口
    /// </summary>
    public interface IInitialConfig : ILogConfig, System.ComponentModel.INotifyPropertyChanged
    {
        string Id { get; set; }
        string Name { get; set; }
        bool IsEnabled { get; set; }
        string DriverType { get; set; }
    }
}
