using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Specs are added and removed through AddSpec and RemoveSpec. GetSpecList returns them all,
    /// while SpecDisplaySettings holds display options separately.
    /// </summary>
    public interface ISpecCollector
    {
       

        /// <summary>
        /// 统一规格显示设置的容器
        /// </summary>
        List<SpecDisplaySetting> SpecDisplaySettings { get; set; }
        /// <summary>
        /// 获取全部的规格参数
        /// </summary>
        /// <returns></returns>
        List<ISpec> GetSpecList();
        /// <summary>
        /// 统一添加规格的参数
        /// </summary>
        /// <param name="spec"></param>
        void AddSpec(ISpec spec);

        /// <summary>
        /// 统一删除规格的参数
        /// </summary>
        /// <param name="spec"></param>
        void RemoveSpec(ISpec spec);
    }
}
