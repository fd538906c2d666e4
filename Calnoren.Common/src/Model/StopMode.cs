namespace Calnoren.Common.Model
{
    /// <summary>
    /// 停止模式
    /// </summary>
    public enum StopMode
    {
        /// <summary>
        /// 立即停止
        /// </summary>
        [ResDescription("立即停止")]
        ImmediatelyStop = 1,
        /// <summary>
        /// 减速停止
        /// </summary>
        [ResDescription("平滑停止")]
        SmoothlyStop = 0,
    }
}
