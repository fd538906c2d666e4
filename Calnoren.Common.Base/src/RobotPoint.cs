using Calnoren.Common.Model;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 机器人运动点位（X、Y及R轴角度）
    /// </summary>
    public class RobotPoint : CustomizedPointWithAngle
    {
    }
}
