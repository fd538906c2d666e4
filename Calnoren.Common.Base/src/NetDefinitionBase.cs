/*
 * Base for network definitions: a name, an enable flag, its defect definitions and an abstract
 * configuration folder. MLInitialConfigBase reads DefectList through INetDefinition to build and
 * apply defect switches.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 网络的通用基类。所有基于机器学习的网络基类都需继承该类
    /// </summary>
    public abstract class NetDefinitionBase : INetDefinition, IComplexDisplay
    {
        /// <summary>
        /// 网络名称
        /// </summary>
        [ResCategory("\t\t\t网络名称")]
        [ResDescription("网络名称")]
        [ResDisplayName("网络名称")]
        public string Name { get; set; }
        /// <summary>
        /// 是否启用该网络
        /// </summary>
        [ResCategory("\t\t启用配置")]
        [ResDescription("启用配置")]
        [ResDisplayName("启用配置")]
        public bool IsEnabled { get; set; }
        /// <summary>
        /// 缺陷定义集合
        /// </summary>
        [ResCategory("缺陷配置")]
        [ResDescription("缺陷定义集合")]
        [ResDisplayName("缺陷定义")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<DefectDefinition>), typeof(UITypeEditor))]
        public List<DefectDefinition> DefectList { get; set; } = new List<DefectDefinition>();

        /// <summary>
        /// 文件夹路径
        /// </summary>
        public abstract string ConfigFolder { get; set; }

        /// <summary>
        /// 获取显示文本
        /// </summary>
        /// <returns></returns>
        public string GetDisplayText()
        {
            // A disabled network gets the prefix "禁用 " before its name, and an enabled one shows
            // the bare Name. A null Name yields an empty string, or just the prefix when disabled.
            return (IsEnabled ? "" : "禁用 ") + Name;
        }
    }
}
