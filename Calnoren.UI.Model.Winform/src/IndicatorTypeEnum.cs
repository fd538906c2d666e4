/*
 * Values are set explicitly, so reordering the members keeps each number.
 */
namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 指示器类型，数值即指示元组的第一个值
    /// </summary>
    public enum IndicatorTypeEnum
    {
        Point = 0,
        Line = 1,
        Polygon = 2,
    }
}
