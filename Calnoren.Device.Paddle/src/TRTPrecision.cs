using System.ComponentModel;

namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// TRT精度
    /// </summary>
    public enum TRTPrecision
    {

        /// <summary>
        /// 浮点32位
        /// </summary>
        [Description("浮点32位")]
        fp32 = 0,

        /// <summary>
        /// 浮点16位
        /// </summary>
        [Description("浮点16位")]
        fp16 = 1,

        /// <summary>
        /// 整形8位
        /// </summary>
        [Description("整形8位")]
        int8 = 2,
    }
}
