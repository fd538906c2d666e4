using System.Drawing;
using System.Collections.Generic;
using Calnoren.Common.Helper;
using Newtonsoft.Json;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 脚本修改结果
    /// </summary>
    public class ScriptResult:IComplexDisplay
    {
        /// <summary>
        /// 需修改的结果的序号
        /// 从1开始
        /// </summary>
        public int DefectIndex { get; set; }

        /// <summary>
        /// 修改后的结果状态
        /// OK:0
        /// NG:1
        /// </summary>
        public int ResultStatus { get; set; } = 0;

        /// <summary>
        /// 修改后的结果名称
        /// </summary>
        public string ResultName { get; set; }

        /// <summary>
        /// 实际尺寸下的面积
        /// </summary>
        public double AreaInActual { get; set; } = 0;

        /// <summary>
        /// The index is 1-based and the status prints as its raw number. Index 2 changed to NG
        /// therefore reads "序号2 修改为1-" followed by the name.
        /// </summary>
        public string GetDisplayText() => $"序号{DefectIndex} 修改为{ResultStatus}-{ResultName}";
    }

    /// <summary>
    /// 脚本新增点集
    /// </summary>
    public class ScriptPointsResult
    {
        /// <summary>
        /// 点集对应的缺陷的序号
        /// 从1开始
        /// </summary>
        public int DefectIndex { get; set; }

        /// <summary>
        /// 修改后的点集
        /// </summary>
        public List<PointF> Points { get; set; } = new List<PointF>();
    }
}
