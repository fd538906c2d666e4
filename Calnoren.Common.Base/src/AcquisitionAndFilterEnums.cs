/*
 * Lists the image-acquisition modes and the defect properties a filter can test. Each member
 * carries a ResDescription resource text for display. Both enums start at 1, so a
 * default-initialized variable of either enum holds 0 and matches no named member.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 取像模式
    /// </summary>
    public enum AcquisitionMode : int
    {
        [ResDescription("主动取像模式")]
        ActiveMode = 1,
        [ResDescription("被动取像模式")]
        PassiveMode = 2,
    }

    /// <summary>
    /// 缺陷过滤属性
    /// </summary>
    public enum DefectFilterProperty : int
    {
        [ResDescription("宽度")]
        Width = 1,
        [ResDescription("高度")]
        Height = 2,
        [ResDescription("面积")]
        Area = 3,
        [ResDescription("可能性")]
        Probability = 4,
        [ResDescription("不确定性")]
        Uncertainty = 5,
        [ResDescription("中心X")]
        CenterX = 6,
        [ResDescription("中心Y")]
        CenterY = 7,
        [ResDescription("实际面积")]
        AreaInActual = 8,
        [ResDescription("实际长度")]
        WidthInActual = 9,
        [ResDescription("实际高度")]
        HeightInActual = 10,
    }
}
