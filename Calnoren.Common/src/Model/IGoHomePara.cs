namespace Calnoren.Common.Model
{
    /// <summary>
    /// 回原点参数
    /// </summary>
    public interface IGoHomePara
    {
        /// <summary>
        /// 回原点速度，为0时表示不修改当前设置
        /// </summary>
        double HomeVelocity { get; set; }

        /// <summary>
        /// 回原点偏移距离
        /// </summary>
        int HomeOffset { get; set; }

        /// <summary>
        /// 回原点起始运动方向：true 正向，false 负向
        /// </summary>
        bool IsHomeDirPositive { get; set; }

        /// <summary>
        /// 原点捕捉方向：true 正向，false 负向
        /// </summary>
        bool IsCaptureDirPositive { get; set; }

        /// <summary>
        /// 回原点超时，单位秒
        /// </summary>
        int GoHomeTimeOut { get; set; }

        /// <summary>
        /// 原点捕获模式，true：使用捕获模式，false：使用原点IO信号
        /// </summary>
        bool IsCaptureMode { get; set; }

        /// <summary>
        /// 前置极限信号，true：原点确认前必须先确认极限信号
        /// </summary>
        bool IsPreLimitNecessary { get; set; }
    }
}
