/*
 * Abstract robot device that takes its role in the monitor system from derived classes, which must
 * implement polling, alarm reset and the reply after a triggered call.
 */
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace Calnoren.Common.Base
{
    public abstract class RobotBase : DeviceBase, IMonitor
    {
        /// <summary>
        /// Null when InitialConfig is not a RobotInitialConfigBase.
        /// </summary>
        public virtual RobotInitialConfigBase IConfig { get { return InitialConfig as RobotInitialConfigBase; } }

        #region IMonitor
        /// <summary>
        /// 监听机器人状态
        /// </summary>
        public abstract void Monitor();

        /// <summary>
        /// 复位报警
        /// </summary>
        public abstract void ResetAlarm();

        /// <summary>
        /// 监听调用完成后的反馈
        /// </summary>
        public abstract void OnMethodInvoked(IMonitorSet monitorSet);
        #endregion
    }
}
