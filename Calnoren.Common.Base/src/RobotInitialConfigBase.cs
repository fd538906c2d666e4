using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 机器人初始化配置
    /// 与机器人通信方式有很多种，通常Tcp/IP
    /// </summary>
    public class RobotInitialConfigBase : InitialConfigBase
    {
        [ResCategory("机器人设置")]
        [ResDescription("机器人通信端口")]
        public int RobotPort { get; set; }

        [ResCategory("机器人设置")]
        [ResDescription("机器人通信IP")]
        public string RobotIP { get; set; } = "0.0.0.0";

        [ResCategory("通信设置")]
        [ResDescription("反馈超时设置，单位ms")]
        public int ReplyTimeout { get; set; } = 1000;


        [ResCategory("通信设置")]
        [ResDescription("反馈超时重试次数")]
        public int TimeoutRetryTimes { get; set; } = 5;

        [ResCategory("通信设置")]
        [ResDescription("协议文本结束字符")]
        public string EndChar { get; set; } = "#";

        /// <summary>
        /// 参数分割符，一般情况为英文逗号，
        /// </summary>
        [ResCategory("通信设置")]
        [ResDescription("协议内容分隔字符")]
        public string Seperator { get; set; } = ",";

        /// <summary>
        /// The unit is minutes and the type is float, so a value of 0.5 means thirty seconds.
        /// </summary>
        [ResCategory("动作设置")]
        [ResDescription("动作超时设置，单位min")]
        public float OperationTimeout { get; set; } = 1;

        [TypeConverter(typeof(CollectionCountConvert))]
        [ResCategory("IO监听设置")]
        [ResDescription("IO监听操作配置集合"), Editor(typeof(ComplexCollectionEditor<IOMonitorSet>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<IMonitorSet> MonitorSetCollection { get; set; } = new List<IMonitorSet>();

        [ResCategory("IO监听设置")]
        [ResDescription("IO监听间隔，以ms为单位")]
        public int ScanInterval { get; set; } = 9999;

        [ResCategory("IO监听设置")]
        [ResDescription("是否启用IO监听,true：监听 false：不监听")]
        public bool IsEnableMonitor { get; set; } = false;

        [ResCategory("报警配置")]
        [ResDescription("报警代码配置"), TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(WarningSetsEditor<IOWarningSet>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<IWarningSet> WarningSetCollection { get; set; } = new List<IWarningSet>();
    }
}
