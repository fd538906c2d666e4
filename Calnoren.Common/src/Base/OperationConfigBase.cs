/*
 * Base settings for one process operation: trigger value, parameters and text, an exception value
 * with a retry count, delays before and after, and runtime links such as the monitor set,
 * executing device, output data, trigger source and PIDs. Newtonsoft.Json skips members marked
 * JsonIgnore. Only ExceptionValue, ReTryTimes, DelayBefore, DelayAfter and MonitorSetId are
 * written to or read from JSON. Browsable(false) hides the runtime links from the property grid.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Most members are virtual so a derived configuration can override them; DelayBefore,
    /// DelayAfter and MonitorSetId are not. Defaults are zero, empty strings or empty lists, so an
    /// unset configuration has no trigger parameters, no retries and no delays.
    /// </summary>
    public class OperationConfigBase : IOperationConfig
    {
        /// <summary>
        /// 触发值
        /// </summary>
        [JsonIgnore]
        [ResCategory("TriggerData")]
        [ResDescription("TriggerValueDesc")]
        [ResDisplayName("TriggerValue")]
        public virtual int TriggerValue { get; set; } = 0;
        /// <summary>
        /// 触发参数
        /// </summary>
        [JsonIgnore]
        [ResCategory("TriggerData")]
        [ResDescription("InputParasDesc")]
        [ResDisplayName("InputParas")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual List<int> InputPara { get; set; } = new List<int>();
        /// <summary>
        /// 异常信号值
        /// </summary>
        [ResCategory("ExceptionSetting")]
        [ResDescription("ExceptionValueDesc")]
        [ResDisplayName("ExceptionValue")]
        public virtual int ExceptionValue { get; set; } = 0;
        /// <summary>
        /// 异常时重试次数
        /// </summary>
        [ResCategory("ExceptionSetting")]
        [ResDescription("RetryTimesDesc")]
        [ResDisplayName("RetryTimes")]
        public virtual int ReTryTimes { get; set; } = 0;
        /// <summary>
        /// 监听工艺触发前的延时
        /// </summary>
        [ResCategory("DelaySetting")]
        [ResDescription("DelayBeforeDesc")]
        [ResDisplayName("DelayBefore")]
        public int DelayBefore { get; set; } = 0;
        /// <summary>
        /// 监听工艺反馈后的延时
        /// </summary>
        [ResCategory("DelaySetting")]
        [ResDescription("DelayAfterDesc")]
        [ResDisplayName("DelayAfter")]
        public int DelayAfter { get; set; } = 0;
        /// <summary>
        /// 该配置配置的监听流程Id
        /// </summary>
        [Browsable(false)]
        public string MonitorSetId { get; set; } = "";
        /// <summary>
        /// 该配置配置的执行设备
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public virtual string ExecuteDeviceId { get; set; } = "";
        /// <summary>
        /// 保存结果，在流程执行过程中传递此参数
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public virtual string OutputData { get; set; } = "";
        /// <summary>
        /// 触发值
        /// </summary>
        [JsonIgnore]
        [ResCategory("TriggerData")]
        [ResDescription("TriggerTextDesc")]
        [ResDisplayName("TriggerText")]
        public virtual string TriggerStr { get; set; } = "";
        /// <summary>
        /// 触发源
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public virtual string TriggerSource { get; set; } = "";       
        /// <summary>
        /// PIDs
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public virtual List<string> PIDs { get; set; } = new List<string>();
    }
}
