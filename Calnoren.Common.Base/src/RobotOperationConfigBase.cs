/*
 * Describes one robot operation for the property grid: the action to send, two integer parameters,
 * a target point, and whether to wait for the completion signal. With the defaults, a new
 * operation is a Move with zero parameters, an empty RobotPoint, and waiting switched on.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.ComponentModel;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 机械手操作配置
    /// </summary>
    public class RobotOperationConfigBase : OperationConfigBase
    {
        [ResCategory("动作指令")]
        [ResDescription("动作指令")]
        public RobotMsgAction Action { get; set; } = RobotMsgAction.Move;


        [ResCategory("参数")]
        [ResDescription("参数1")]
        public int Para1 { get; set; } = 0;

        [ResCategory("参数")]
        [ResDescription("参数2")]
        public int Para2 { get; set; } = 0;

        /// <summary>
        /// 具体的值以机械手参数为准，这里只是进行中转
        /// </summary>
        [ResCategory("运动配置")]
        [ResDescription("机器人运动点位")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public RobotPoint Point { get; set; } = new RobotPoint();

        [ResCategory("操作配置")]
        [ResDescription("是否等待完成信号")]
        public bool IsWaitFinished { get; set; } = true;
    }
}
