using System.Xml.Serialization;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 使用运动机构
    /// </summary>
    public interface IAxisSetting
    {
        /// <summary>
        /// 运动机构编号
        /// </summary>
        int AxisIndex
        {
            // A plain get/set pair, so any range check on the axis index falls to implementers.
            get;
            set;
        }
        /// <summary>
        /// 运动机构名称
        /// </summary>
        string AxisName
        {
            get;
            set;
        }
        /// <summary>
        /// 是否开启运动机构
        /// </summary>
        bool IsAxisEnabled
        {
            get;
            set;
        }
    }
}
