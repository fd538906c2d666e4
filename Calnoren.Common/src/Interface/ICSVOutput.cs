namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Head and data come from separate calls, so their field order must match.
    /// </summary>
    public interface ICSVOutput
    {
        /// <summary>
        /// 获取CSV头
        /// </summary>
        /// <returns></returns>
        string GetCSVHead();
        /// <summary>
        /// 获取已经格式化的CSV输出字符串
        /// </summary>
        string GetCSVData();
    }
}
