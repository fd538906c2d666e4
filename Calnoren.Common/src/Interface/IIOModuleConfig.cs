using Calnoren.Common.Model;
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// IO模块配置
    /// </summary>
    public interface IIOModuleConfig
    {
        /// <summary>
        /// IO定义集合
        /// </summary>
        List<IODefinition> IODefinitionCollection { get; set; }
    }
}
