namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Halcon工具复位
    /// </summary>
    public interface IHalconToolResetter
    {
        /// <summary>
        /// 复位视觉工具,返回复位成功与否
        /// </summary>
        /// <param name="message">复位失败的消息</param>
        /// <returns></returns>
        bool ResetHalconTool(out string message);
    }
}
