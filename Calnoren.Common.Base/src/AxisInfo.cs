/*
 * Pairs an axis name with its position and displays them as "name:position"; for example, axis X
 * at 12.5 shows as "X:12.5".
 */
using Calnoren.Common.Helper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 定位相机对外提供的轴位置信息
    /// </summary>
    public class AxisInfo : IComplexDisplay
    {
        public string AxisName { get; set; }

        public double AxisLocation { get; set; }

        public string GetDisplayText()
        {
            return $"{AxisName}:{AxisLocation}";
        }
    }
    
}
