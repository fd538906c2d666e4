using System.Text;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 位置比较源
    /// </summary>
    public enum PositionCompareSource
    {
        /// <summary>
        /// 脉冲计数器
        /// </summary>
        [ResDescription("脉冲计数器")]
        PulseCount,
        /// <summary>
        /// 编码器
        /// </summary>
        [ResDescription("编码器")]
        Encoder
    }

    /// <summary>
    /// 脉冲输出的方式
    /// </summary>
    public enum PositionComparePulseType
    {
        /// <summary>
        /// 脉冲输出
        /// </summary>
        [ResDescription("脉冲输出")]
        Pulse,
        /// <summary>
        /// 电平输出
        /// </summary>
        [ResDescription("电平输出")]
        Level
    }
}
