using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 警告设置集合的容器
    /// </summary>
    public interface IWarningSetCollection
    {
        /// <summary>
        /// 警告设置集合
        /// </summary>
        List<IWarningSet> WarningSetCollection { get; set; }
    }
}
