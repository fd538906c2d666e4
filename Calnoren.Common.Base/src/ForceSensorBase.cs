using Calnoren.Common.Model;
using System.Collections.Concurrent;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 力传感器动态链接库标准接口
    /// </summary>
    public abstract class ForceSensorBase : DeviceBase
    {
        /// <summary>
        /// 读取一次当前力传感器的数值
        /// </summary>
        /// <returns></returns>
        public abstract ResponseMessage ReadOnce();

        /// <summary>
        /// 开始/暂停数据获取
        /// </summary>
        /// <param name="isStart"></param>
        /// <returns></returns>
        public abstract ResponseMessage StartReading(bool isStart);

        /// <summary>
        /// 归零
        /// </summary>
        public abstract ResponseMessage ZeroSet();
    }
}
