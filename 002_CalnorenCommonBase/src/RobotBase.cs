using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using TaskStatus = Calnoren.Common.Model.TaskStatus;

namespace Calnoren.Common.Base
{
    public abstract class RobotBase : DeviceBase, IMonitor
    {
        /// <summary>
        /// This is null when InitialConfig is not a RobotInitialConfigBase.
        /// </summary>
        public virtual RobotInitialConfigBase IConfig { get { return InitialConfig as RobotInitialConfigBase; } }
    }
}
