/*
 * Defines the configuration objects edited in a property grid: monitor triggers, reply signals,
 * axes, ranges and speeds. It also defines the modal editor for a monitor's operation config. The
 * monitor classes share MonitorSetBase. Its display text looks up method descriptions and device
 * names through the global Autofac container on every call, and each subclass appends its own
 * trigger details. IOperationConfigEditor reads MethodCode and ExecuteDevice from the monitor
 * being edited, so these should be chosen before the operation config is edited; otherwise the
 * device type it works with can be empty.
 */
using Autofac;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 监听设置
    /// </summary>
    public class MonitorSetBase : IMonitorSet, ISourceDevice, IComplexDisplay
    {
        /// <summary>
        ///  调用方法代码
        /// </summary>
        [ResCategory("调用配置")]
        [ResDescription("调用方法")]
        [ResDisplayName("调用方法")]
        [TypeConverter(typeof(ProcessMethodSelectorConverter))]
        public string MethodCode { get; set; }

        /// <summary>
        /// 调用方法描述
        /// </summary>
        [ResCategory("调用配置")]
        [ResDescription("调用方法描述")]
        [ResDisplayName("调用方法描述")]
        [ReadOnly(true)]
        public string MethodDesc
        {
            // Each read opens a new lifetime scope and resolves the registered method list, so the
            // description follows MethodCode without being stored.
            get
            {
                using ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope();
                List<ProcessMethodAttribute> attributes = scope.Resolve<List<ProcessMethodAttribute>>();
                // The result is null when no registered method has this MethodCode.
                return attributes.FirstOrDefault(u => u.MethodCode == MethodCode)?.MethodDesc;
            }
        }

        /// <summary>
        /// 调用操作配置
        /// </summary>
        [ResCategory("调用配置")]
        [ResDescription("调用操作配置")]
        [ResDisplayName("调用操作配置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(IOperationConfigEditor), typeof(UITypeEditor))]
        public IOperationConfig OpConfig { get; set; }

        /// <summary>
        /// Computed on every read from GetDisplayText, so it reflects the devices and methods
        /// currently registered in the container.
        /// </summary>
        [Browsable(false)]
        public string DisplayText { get { return GetDisplayText(); }  }

        /// <summary>
        /// Each new instance gets a fresh GUID string. IOperationConfigEditor copies it into the
        /// config's MonitorSetId to link the config back to this monitor.
        /// </summary>
        [Browsable(false)]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 调用设备Id
        /// </summary>
        [ResCategory("调用配置")]
        [ResDescription("调用设备")]
        [ResDisplayName("调用设备")]
        [TypeConverter(typeof(DeviceIdSelectorConverter<IDevice>))]
        public string ExecuteDevice { get; set; } = "";

        /// <summary>
        /// 监听设备ID
        /// </summary>
        [Browsable(false)]
        public string SourceDeviceId { get; set; } = "";


        /// <summary>
        /// 监听描述
        /// </summary>
        [ResCategory("通用设置")]
        [ResDescription("监听调用描述")]
        [ResDisplayName("监听名称")]
        public string Name { get; set; } = "";

        /// <summary>
        /// 启用开关
        /// </summary>
        [ResCategory("通用设置")]
        [ResDescription("启用开关 true 启用 false 禁用")]
        [ResDisplayName("启用开关")]
        public bool IsEnable { get; set; } = true;

        /// <summary>
        /// 本次响应的的数值，若是整数就直接赋值，若是结构体就放List第一个 方便后面调用
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ResponseMessage Response { get; set; } = new ResponseMessage();

        /// <summary>
        /// 默认false不是初始值， true，初始值第一次会输出
        /// </summary>
        [ResCategory("触发设置")]
        [ResDescription("true：输出初始值  false：不输出初始值")]
        [ResDisplayName("初始值输出")]
        public virtual bool IsOriginOutput { get; set; } = false;

        public MonitorSetBase()
        {

        }

        /// <summary>
        /// Defers to the virtual GetDisplayText, so anything that shows the object through ToString
        /// gets the subclass text.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }

        /// <summary>
        /// Builds five tab-separated fields. The first is empty when enabled and 禁用 when disabled.
        /// Then come the source device name or 流程默认, Name, the execute device name or 未指定, and the
        /// method description or 无调用. An enabled monitor with no source device therefore starts
        /// with a tab, e.g. \t流程默认\tA\t未指定\t无调用.
        /// </summary>
        public virtual string GetDisplayText()
        {
            using ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope();
            // The scope opened above is disposed when the method returns, and both lists are
            // resolved from it on every call.
            List<ProcessMethodAttribute> attributes = scope.Resolve<List<ProcessMethodAttribute>>();
            List<IDevice> deviceList = scope.Resolve<List<IDevice>>();
            List<string> outList = new List<string>() { IsEnable ?"":"禁用" };
            // Devices are matched by Id. An Id with no matching device falls back to the
            // placeholder text instead of failing.
            IDevice sourceDevice = deviceList.FirstOrDefault(u => u.Id == SourceDeviceId);
            outList.Add(sourceDevice?.Name ?? "流程默认");
            outList.Add(Name);
            IDevice executeDevice = deviceList.FirstOrDefault(u => u.Id == ExecuteDevice);
            outList.Add(executeDevice?.Name ?? "未指定");
            // The method is matched by MethodCode in the same way as in MethodDesc.
            var attribute = attributes.FirstOrDefault(u => u.MethodCode == MethodCode);
            outList.Add(attribute?.MethodDesc??"无调用");
            return string.Join("\t",outList);
        }
    }

    /// <summary>
    /// PLC监听设置
    /// </summary>
    public class PLCMonitorSet : MonitorSetBase
    {
        /// <summary>
        /// 触发地址索引
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("监听地址索引 按照监听地址从0开始的索引")]
        [ResDisplayName("触发索引")]
        public int TriggerIndex { get; set; } = -1;


        /// <summary>
        /// 触发值
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("触发值，设置为-999时变化即触发")]
        [ResDisplayName("触发值")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> TriggerValues { get; set; } = new List<int>();

        /// <summary>
        /// 输入数据的索引值
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("传入数据地址的索引 按照监听地址从0开始的索引")]
        [ResDisplayName("传入数据索引")]
        [TypeConverter(typeof(SimpleCollectionConvert<int>))]
        [Editor(typeof(SimpleCollectionEditor<int>), typeof(UITypeEditor))]
        public List<int> InputDataIndex { get; set; } = new List<int>();

        /// <summary>
        /// 回传数据地址
        /// </summary>
        [ResCategory("回传设置")]
        [ResDescription("回传数据地址 实际PLC寄存器的地址,10进制，不包含寄存器代码。例如 0012")]
        [ResDisplayName("回传数据地址")]
        public int ReplyDataAddress { get; set; } = -1;


        /// <summary>
        /// 通知地址
        /// </summary>
        [ResCategory("回传设置")]
        [ResDescription("通知地址 实际寄存器的地址,10进制，不包含寄存器代码。例如 0012")]
        [ResDisplayName("通知地址")]
        public int NoticeAddress { get; set; } = -1;

        public PLCMonitorSet()
        {

        }

        /// <summary>
        /// Appends the trigger index and the trigger values joined by commas. Index 2 with values 1
        /// and 0 adds \t监听地址2\t触发值：1,0. An empty TriggerValues list leaves nothing after 触发值：.
        /// </summary>
        public override string GetDisplayText()
        {
            string outStr = base.GetDisplayText();
            string triggerStr = $"监听地址{TriggerIndex}\t触发值：{String.Join(",", TriggerValues)}";
            outStr += $"\t{triggerStr}";
            return outStr;
        }

        /// <summary>
        /// The virtual call reaches this class's GetDisplayText, so the text includes the trigger
        /// part.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }
    }

    /// <summary>
    /// IO监听设置
    /// </summary>
    public class IOMonitorSet : MonitorSetBase
    {
        /// <summary>
        /// 触发地址索引
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("监听地址索引")]
        [ResDisplayName("触发索引")]
        public int TriggerIndex { get; set; } = -1;

        /// <summary>
        /// IO类型
        /// </summary>
        [ResCategory("监听设置")]
        [ResDisplayName("监听IO类型")]
        [ResDescription("监听IO类型（IN OUT）")]
        public EnumHelper.IOType IOType { get; set; }

        /// <summary>
        /// 触发值
        /// </summary>
        [ResCategory("监听设置")]
        [ResDescription("触发值，设置为-999时变化即触发")]
        [ResDisplayName("触发值")]
        [TypeConverter(typeof(EnumDescriptionConverter<EnumHelper.IOValue>))]
        public EnumHelper.IOValue TriggerValue { get; set; } = EnumHelper.IOValue.TRUE;

        /// <summary>
        /// IO反馈操作列表
        /// </summary>
        [ResCategory("反馈设置")]
        [ResDescription("监听反馈操作")]
        [ResDisplayName("监听反馈操作")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<ReplyModelSet>), typeof(UITypeEditor))]
        public List<ReplyModelSet> ReplyModelSetList { get; set; } = new List<ReplyModelSet>();

        public IOMonitorSet()
        {

        }

        /// <summary>
        /// Appends the watched side and index plus the description of TriggerValue. For example, an
        /// input at index 3 adds \t监听输入 3\t触发值： followed by that description.
        /// </summary>
        public override string GetDisplayText()
        {
            string outStr = base.GetDisplayText();
            // INPUT is shown as input. Every other value is shown as output.
            string triggerStr = $"监听{(IOType == EnumHelper.IOType.INPUT?"输入":"输出")} {TriggerIndex}\t触发值：{TriggerValue.GetEnumDescription()}";
            outStr += $"\t{triggerStr}";
            return outStr;
        }

        /// <summary>
        /// Returns the same text as GetDisplayText, trigger part included.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }
    }

    /// <summary>
    /// TCP监听设置
    /// </summary>
    public class TcpMonitorSet : MonitorSetBase
    {
        /// <summary>
        /// Overrides the base property to hide it from the grid. The override has its own backing
        /// value, so it reads false unless set, whatever the base initializer assigned.
        /// </summary>
        [Browsable(false)]
        public override bool IsOriginOutput { get; set; }

        /// <summary>
        /// 触发文本
        /// </summary>
        [ResCategory("触发设置")]
        [ResDescription("触发文本，设置为空时有输入即触发")]
        [ResDisplayName("触发文本")]
        public string TriggerStr { get; set; } = "";

        /// <summary>
        /// 触发方式
        /// </summary>
        [ResCategory("触发设置")]
        [ResDescription("true：触发文本判断采用正则表达式 false：触发文本判断采用简单比较方式")]
        [ResDisplayName("正则判断")]
        public bool IsRegularMode { get; set; } = false;

        public TcpMonitorSet()
        {

        }
    }
    /// <summary>
    /// 反馈模型
    /// </summary>
    public class ReplyModelSet:IComplexDisplay
    {
        /// <summary>
        /// 返回值
        /// </summary>
        [ResCategory("返回值设置")]
        [ResDescription("返回值选择，按照返回值匹配获取反馈模型")]
        [ResDisplayName("返回值")]
        public int ReturnValue { get; set; }

        /// <summary>
        /// Joins the text of each detail with two spaces after the return value. A set with return
        /// value 1 and no details shows 返回1， with nothing after it.
        /// </summary>
        public string GetDisplayText()
        {
            return  $"返回{ReturnValue}，{string.Join("  ",Details.Select(u=>u.GetDisplayText()))}";
        }

        /// <summary>
        /// 反馈地址
        /// </summary>
        [ResCategory("反馈模型设置")]
        [ResDescription("反馈模型设置，设置该返回值对应的反馈模型")]
        [ResDisplayName("反馈模型")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(ComplexCollectionEditor<ReplyModelDetail>), typeof(UITypeEditor))]
        public List<ReplyModelDetail> Details { get; set; } = new List<ReplyModelDetail>();


    }
    
    /// <summary>
    /// 单个反馈模型
    /// </summary>
    public class ReplyModelDetail:IComplexDisplay
    {
        /// <summary>
        /// 反馈地址
        /// </summary>
        [ResCategory("反馈设置")]
        [ResDescription("反馈地址")]
        [ResDisplayName("反馈地址")]
        public int ReplyAddress { get; set; }

        /// <summary>
        /// 反馈数值
        /// </summary>
        [ResCategory("反馈设置")]
        [ResDescription("反馈数值")]
        [ResDisplayName("反馈数值")]
        public EnumHelper.IOValue ReplyValue { get; set; }=EnumHelper.IOValue.TRUE;

        /// <summary>
        /// 反馈时长
        /// </summary>
        [ResCategory("反馈设置")]
        [ResDescription("反馈时长 -1表示长信号 0 表示默认信号长度 其他为设置信号长度 单位ms")]
        [ResDisplayName("反馈时长")]
        public int ElapsedTime { get; set; } = 0;

        /// <summary>
        /// Chooses the duration text by range. Any value of -1 or below is a long signal, exactly 0
        /// is the default length, and any positive value is shown in milliseconds, e.g. 200 gives
        /// 持续:200ms.
        /// </summary>
        public string GetDisplayText()
        {
            string timeInfo = "";
            if (ElapsedTime <= -1)
            {
                timeInfo = "长信号";
            }
            else
            {
                if (ElapsedTime==0)
                {
                    timeInfo = "默认信号长度";
                }
                else
                {
                    timeInfo = $"持续:{ElapsedTime}ms";
                }
            }
            // The result reads as 地址, the address, 写入, the value's description, then the duration
            // text, e.g. 地址5写入…，持续:200ms.
            return $"地址{ReplyAddress}写入{ReplyValue.GetEnumDescription()}，{timeInfo}";
        }
    }

    /// <summary>
    /// 设备操作配置编辑器
    /// </summary>
    public class IOperationConfigEditor : UITypeEditor
    {

        /// <summary>
        /// Modal style makes the grid offer a button that opens the dialog shown in EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// 编辑器窗口
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a Windows Forms editor service, no dialog opens and the value is returned
            // unchanged.
            var editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService != null)
            {
                // The owner of the edited property is read as IMonitorSet. It supplies MethodCode,
                // ExecuteDevice and Id.
                IMonitorSet ms = context.Instance as IMonitorSet;
                string deviceType = "";
                {   //获取设备类型创建操作配置
                    string methodCode = ms.MethodCode;
                    using ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope();
                    List<ProcessMethodAttribute> attributes = scope.Resolve<List<ProcessMethodAttribute>>();
                    var curAttr = attributes.FirstOrDefault(u => u.MethodCode == methodCode);
                    // If no registered method matches, deviceType stays empty and the incoming
                    // value is kept unchanged.
                    if (curAttr != null)
                    {
                        deviceType = curAttr.DeviceType;
                        List<IDevice> deviceList = scope.Resolve<List<IDevice>>();
                        // The method's own DeviceType takes precedence. Only when it is blank does
                        // the type come from the DeviceAttribute TypeCode on the class of the
                        // selected execute device.
                        if (string.IsNullOrWhiteSpace(deviceType))
                        {
                            var device = deviceList.FirstOrDefault(u => u.Id == ms.ExecuteDevice);
                            if (device != null)
                            {
                                deviceType = device.GetType().GetCustomAttribute<DeviceAttribute>()?.TypeCode;
                            }
                        }
                        // A missing config, or one whose class DeviceAttribute TypeCode differs
                        // from the resolved device type, is replaced by a new config from
                        // ConfigFactory. Switching method or device therefore discards settings
                        // made for the old type.
                        if (value == null || (value as IOperationConfig).GetType().GetCustomAttribute<DeviceAttribute>()?.TypeCode != deviceType)
                        {
                            value = ConfigFactory.GetOperationConfig(deviceType);
                        }
                    }
                }
                // The dialog edits a binding of the execute device Id and the config, and receives
                // the device type to offer.
                DeviceOpBind bind = new DeviceOpBind();
                bind.Device = ms.ExecuteDevice;
                bind.OpConfig = value as IOperationConfig;
                Forms.FrmDeviceOpConfigEditor winForm = new Forms.FrmDeviceOpConfigEditor(bind, deviceType);
                winForm.StartPosition = FormStartPosition.CenterScreen;
                // Only on OK are the monitor Id and execute device Id stamped into the config, and
                // the form's config returned. On any other result the method returns the value it
                // holds, which can be the config just created above rather than the one passed in.
                if (winForm.ShowDialog() == DialogResult.OK)
                {
                    winForm.Bind.OpConfig.MonitorSetId = ms.Id;
                    winForm.Bind.OpConfig.ExecuteDeviceId = ms.ExecuteDevice;
                    value = winForm.Bind.OpConfig;
                }
            }
            return value;
        }
    }
    /// <summary>
    /// 简单轴信息
    /// </summary>
    public class SimpleAxisInfo : IAxisSetting, IComplexDisplay
    {
        /// <summary>
        /// 轴号索引
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("轴号索引")]
        [ResDescription("AxisIndex：轴号索引")]
        public int AxisIndex { get; set; }
        /// <summary>
        /// 轴名称
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("轴名称")]
        [ResDescription("AxisName：轴名称")]
        public string AxisName { get; set; }
        /// <summary>
        /// 是否启用轴
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("轴是否启用")]
        [ResDescription("IsAxisEnabled：轴是否启用")]
        public bool IsAxisEnabled { get; set; } = false;

        /// <summary>
        /// ToString calls the non-virtual GetDisplayText of this class, so it always shows
        /// index-name with a trailing space, e.g. 0-X, even for an AxisSetting.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }

        public string GetDisplayText()
        {
            // Index and name are joined by a hyphen. A null AxisName leaves the part after the
            // hyphen empty.
            return $"{AxisIndex}-{AxisName} ";
        }
    }
    /// <summary>
    /// Extends the basic axis fields with pulse conversion, encoder ratio, homing and pause
    /// settings. Defaults are ratio 1, encoder ratio 1, a new GoHomePara and no immediate pause.
    /// </summary>
    public class AxisSetting : SimpleAxisInfo
    {
        /// <summary>
        /// 脉冲数与其他计量单位换算比例
        /// </summary>
        [ResCategory("换算配置")]
        [ResDisplayName("脉冲数换算比例")]
        [ResDescription("脉冲数和其他计量单位的换算比例，例如设置为1000，表示1000个脉冲等于1uint")]
        public int AxisRatio { get; set; } = 1;

        /// <summary>
        /// 编码器当量
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("编码器当量")]
        [ResDescription("编码器当量")]
        public double AxisEncRatio { get; set; } = 1;
        /// <summary>
        /// 四点回原点参数
        /// </summary>
        [ResCategory("原点配置")]
        [ResDisplayName("回原点参数")]
        [ResDescription("回原点参数")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public virtual IGoHomePara GoHomePara { get; set; } = new GoHomePara();

        /// <summary>
        /// 是否启用立即暂停
        /// </summary>
        [ResCategory("暂停配置")]
        [ResDisplayName("是否启用立即暂停")]
        [ResDescription("IsImmediatePause：是否启用立即暂停")]
        public bool IsImmediatePause { get; set; } = false;

        /// <summary>
        /// Joins index, name and 启用 or 禁用 with hyphens, e.g. 2-Z-启用. This method hides the base
        /// method instead of overriding it. It applies only where the object is typed as
        /// AxisSetting; calls through SimpleAxisInfo or IComplexDisplay get the base text.
        /// </summary>
        public string GetDisplayText()
        {
            return AxisIndex.ToString() + "-" + AxisName + "-" + (IsAxisEnabled ? "启用" : "禁用");
        }
    }

    /// <summary>
    /// 区间
    /// </summary>
    public class Section : IComplexDisplay
    {
        /// <summary>
        /// 起始位置
        /// </summary>
        [ResCategory("暂停区间")]
        [ResDisplayName("起始位置")]
        [ResDescription("StartPosition：起始位置")]
        public int StartPosition { get; set; }
        /// <summary>
        /// 结束位置
        /// </summary>
        [ResCategory("暂停区间")]
        [ResDisplayName("结束位置")]
        [ResDescription("EndPosition：结束位置")]
        public int EndPosition { get; set; }

        /// <summary>
        /// Shows the range as start--end, e.g. 100--250.
        /// </summary>
        public string GetDisplayText()
        {
            return $"{StartPosition}--{EndPosition}";
        }
    }

    /// <summary>
    /// 速度参数
    /// </summary>
    public class VelocityPara : IComplexDisplay
    {
        /// <summary>
        /// ToString reuses the display text, so a collapsed grid entry shows all three values.
        /// </summary>
        public override string ToString()
        {
            return GetDisplayText();
        }

        /// <summary>
        /// Every field is printed even when 0, e.g. Vel:10, Acc:0, Dec:0.
        /// </summary>
        public string GetDisplayText()
        {
            // The leading tabs in the display names below order them under name sorting. "\t\t速度"
            // sorts before "\t加速度", which sorts before "减速度", so speed, acceleration and
            // deceleration appear in that order.
            return $"Vel:{Velocity}, Acc:{Acc}, Dec:{Dec}";
        }

        /// <summary>
        /// 速度
        /// </summary>
        [ResCategory("速度配置")]
        [ResDisplayName("\t\t速度")]
        [ResDescription("Velocity：速度,为0时表示不修改当前设置")]
        public double Velocity { get; set; } = 0d;
        /// <summary>
        /// 加速度
        /// </summary>
        [ResCategory("速度配置")]
        [ResDisplayName("\t加速度")]
        [ResDescription("Acc：加速度,为0时表示不修改当前设置")]
        public double Acc { get; set; } = 0d;
        /// <summary>
        /// 减速度
        /// </summary>
        [ResCategory("速度配置")]
        [ResDisplayName("减速度")]
        [ResDescription("减速度,为0时表示不修改当前设置")]
        public double Dec { get; set; } = 0d;
    }
}
