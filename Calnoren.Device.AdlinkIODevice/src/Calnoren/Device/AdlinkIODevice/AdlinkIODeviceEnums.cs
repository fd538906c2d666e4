/*
 * Maps the supported Adlink IO card models to their DASK card type codes, and names the negative
 * error codes that DASK functions return.
 */
namespace Calnoren.Device.AdlinkIODevice
{
    /// <summary>
    /// 凌华IO板卡型号，值为DASK的板卡类型代码（Register_Card的CardType）
    /// </summary>
    public enum AdLinkIOCardType
    {
        PCI_7230 = 6,
    }

    /// <summary>
    /// DASK函数返回的错误代码
    /// </summary>
    public enum AdlinkErrors
    {
        ErrorInvalidCardNumber = -2,
        ErrorTooManyCardRegistered = -3,
        ErrorCardNotRegistered = -4,
        ErrorInvalidIoChannel = -6,
    }
}
