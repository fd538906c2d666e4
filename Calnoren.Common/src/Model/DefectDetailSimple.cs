using System.Collections.Generic;
using Newtonsoft.Json;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// One defect from a detection network, without its outline points. FinalResult is the value
    /// image verdicts are built from, and defects with IsAbandoned set are left out of those
    /// verdicts.
    /// </summary>
    public class DefectDetailSimple
    {
        /// <summary>
        /// 当前缺失的唯一ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 父节点ID集合
        /// 集合中ID的顺序表示从顶部节点到直接父节点的路径
        /// 视为本次结果缺失的来源集合
        /// </summary>
        public List<string> ParentIds { get; set; } = new List<string>();
        /// <summary>
        /// 当前缺失所属网络名称
        /// </summary>
        public string NetName { get; set; }
        /// <summary>
        /// 是否已被放弃
        /// </summary>
        public bool IsAbandoned { get; set; } = false;

        /// <summary>
        /// 当前缺失类型ID
        /// 为阿拉伯数字，1，2，3，4.....
        /// </summary>
        public int ClassNo { get; set; }

        /// <summary>
        /// 当前缺失类型名称
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// 可能性
        /// </summary>
        public double Probability { get; set; }
        /// <summary>
        /// 不确定性
        /// </summary>
        public double Uncertainty { get; set; }
        /// <summary>
        /// 面积 单位 像素
        /// </summary>
        public double Area { get; set; }
        /// <summary>
        /// 每个像素点的大小，用于指导实际尺寸测算
        /// </summary>
        public double PixelSize { get; set; }

        /// <summary>
        /// 实际尺寸面积 单位 微米
        /// </summary>
        public double AreaInActual { get; set; }
        /// <summary>
        /// 在裁图上的面积
        /// 单位 微米
        /// </summary>
        public double AreaInCrop { get; set; }
        /// <summary>
        /// 附加信息
        /// 存储可使用Json转换的字符串
        /// </summary>
        public string AttachInfo { get; set; } = "";
        /// <summary>
        /// 所属框架
        /// </summary>
        public PointRectangle Rect { get; set; } = new PointRectangle();

        /// <summary>
        /// 存储任意类型的对象
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// 当前缺失的备注信息
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 当前缺失的最终结果
        /// </summary>
        public EnumHelper.ResultState FinalResult { get; set; }

        /// <summary>
        /// Only the fields set below are copied. Id, ParentIds, NetName, IsAbandoned, AreaInCrop,
        /// Tag and Remark keep their defaults in the copy. Rect gets its own clone.
        /// </summary>
        public DefectDetailSimple Clone()
        {
            DefectDetailSimple simple = new DefectDetailSimple();
            simple.ClassNo = ClassNo;
            simple.ClassName = ClassName;
            simple.Probability = Probability;
            simple.Uncertainty = Uncertainty;
            simple.Area = Area;
            simple.AreaInActual = AreaInActual;
            simple.Rect = Rect.Clone();
            simple.PixelSize = PixelSize;
            simple.FinalResult = FinalResult;
            simple.AttachInfo = AttachInfo;
            return simple;
        }
        /// <summary>
        /// 获取描述字符串
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            // Width and height print with two decimals, so 12.5 by 3 reads "12.50:3.00". Abandoned
            // defects get a leading marker, and FinalResult prints as its enum member name.
            return $"{(IsAbandoned ? "已放弃 " : "")}{this.ClassName} {this.Rect.Width.ToString("f2")}:{this.Rect.Height.ToString("f2")} 判定{FinalResult.ToString()}";
        }
    }
}
