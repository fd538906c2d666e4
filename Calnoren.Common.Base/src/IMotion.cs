using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 运动接口
    /// </summary>
    public interface IMotion
    {
        /// <summary>
        /// 移动点位
        /// </summary>
        /// <param name="opConfig"></param>
        /// <returns></returns>
        ResponseMessage MoveToPoint(IOperationConfig opConfig);

        /// <summary>
        /// 获取当前轴卡下所有轴的位置信息
        /// 用于监听使用
        /// </summary>
        /// <param name="axisName"></param>
        /// <returns></returns>
        List<AxisInfo> GetCurrentAxisInfo(params string[] axisName);
    }

    /// <summary>
    /// Motion cards add a general Run entry next to the point moves and axis queries from IMotion.
    /// </summary>
    public interface IMotionCard : IMotion
    {
        ResponseMessage Run(IOperationConfig config);
    }
}
