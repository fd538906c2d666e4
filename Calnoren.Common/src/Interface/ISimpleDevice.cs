namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 简单设备的接口
    /// </summary>
    public interface ISimpleDevice
    {
        /// <summary>
        /// 标识
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }
    }
}
