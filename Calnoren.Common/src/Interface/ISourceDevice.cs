/*
 * Implementers record the Id of the device a value comes from.
 */
namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 来源设备接口
    /// </summary>
    public interface ISourceDevice
    {
        string SourceDeviceId { get; set; }
    }
}
