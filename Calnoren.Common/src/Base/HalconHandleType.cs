/*
 * Names three kinds of Halcon handle (metrology, barcode and shape matching), each tagged with a
 * ResDescription display label.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Base
{
    public enum HalconHandleType
    {
        /// <summary>拟合句柄</summary>
        [ResDescription("拟合句柄")]
        MetrologyHandle,
        /// <summary>条码句柄</summary>
        [ResDescription("条码句柄")]
        BarcodeHandle,
        /// <summary>形状匹配句柄</summary>
        [ResDescription("形状匹配句柄")]
        ShapeHandle
    }
}
