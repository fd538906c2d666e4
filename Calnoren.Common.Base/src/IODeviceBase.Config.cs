using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// IO设备类
    /// </summary>
    public abstract partial class IODeviceBase : DeviceBase, IMonitor
    {

        /// <summary>
        /// 获取IO设备初始化配置
        /// </summary>
        public virtual IOInitialConfigBase IConfig => InitialConfig as IOInitialConfigBase;
    }
}
