/*
 * Holds one axis's homing settings as a plain property bag behind IGoHomePara. The defaults are
 * velocity 50, offset 0, positive start and capture directions, a 60 second timeout, capture mode
 * on and the pre-limit check required.
 */
namespace Calnoren.Common.Model
{
    public class GoHomePara : IGoHomePara
    {
        [ResCategory("回原点速度")]
        [ResDisplayName("回原点速度")]
        [ResDescription("HomeVelocity：速度,为0时表示不修改当前设置")]
        public double HomeVelocity { get; set; } = 50;

        [ResCategory("回原点偏移")]
        [ResDisplayName("偏移距离")]
        [ResDescription("HomeOffset：偏移距离")]
        public int HomeOffset { get; set; } = 0;

        /// <summary>
        /// Start direction and capture direction are separate flags, so an axis can search one way
        /// and capture the origin while moving the other way.
        /// </summary>
        [ResCategory("回原点方向")]
        [ResDisplayName("起始运动方向")]
        [ResDescription("回原点时，轴的初始运动方向：true 正向，false 负向")]
        public bool IsHomeDirPositive { get; set; } = true;

        [ResCategory("回原点方向")]
        [ResDisplayName("原点捕捉方向")]
        [ResDescription("捕捉原点时，轴的运动方向：true 正向，false 负向")]
        public bool IsCaptureDirPositive { get; set; } = true;

        /// <summary>
        /// Seconds, whereas MovingOption.MovingTimeout is in milliseconds.
        /// </summary>
        [ResCategory("回原点超时")]
        [ResDisplayName("回原点超时")]
        [ResDescription("回原点超时，单位秒")]
        public int GoHomeTimeOut { get; set; } = 60;

        /// <summary>
        /// 原点捕获模式，true：使用捕获模式，false 使用原点IO信号进行确认
        /// </summary>
        [ResCategory("原点捕获模式")]
        [ResDescription("原点捕获模式，true：使用捕获模式，false：使用原点IO信号")]
        [ResDisplayName("原点捕获模式")]
        public bool IsCaptureMode { get; set; } = true;

        /// <summary>
        /// 前置极限信号，true：原点确认前必须先确认极限信号，false：不需要确认极限信号
        /// </summary>
        [ResCategory("原点捕获模式")]
        [ResDescription("true：原点确认前必须先确认极限信号，false：不需要确认极限信号")]
        [ResDisplayName("前置极限信号")]
        public bool IsPreLimitNecessary { get; set; } = true;
    }
}
