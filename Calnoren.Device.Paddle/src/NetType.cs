using System.ComponentModel;

namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// 深度学习推理类型
    /// </summary>
    public enum NetType
    {
        /// <summary>
        /// 分类网络
        /// </summary>
        [Description("分类网络")]
        clas = 0,

        /// <summary>
        /// 语义分割
        /// </summary>
        [Description("语义分割")]
        seg = 1,

        /// <summary>
        /// 目标检测
        /// </summary>
        [Description("目标检测")]
        det = 2,

        /// <summary>
        /// 实例分割
        /// </summary>
        [Description("实例分割")]
        paddlex = 3,


    }
}
