using Calnoren.Common.Helper;

using System.Collections.Generic;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 网络定义接口
    /// </summary>
    public interface INetDefinition : IComplexDisplay
    {
        /// <summary>
        /// 获取或设置名称
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 获取或设置是否启用
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// 获取或设置配置文件保存位置
        /// </summary>
        string ConfigFolder { get; set; }

        /// <summary>
        /// 获取或设置缺陷列表
        /// </summary>
        List<DefectDefinition> DefectList { get; set; }
    }
}
