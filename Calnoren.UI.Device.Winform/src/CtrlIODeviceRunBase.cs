/*
 * Run control for an IO device that builds its indicator lamps lazily. Each 100 ms refresh walks
 * CurrentIOs, creates a lamp the first time an IO type and index pair appears, and sets each lamp
 * from its value. Input lamps go to the left panel and output lamps to the right. Double-clicking
 * an output lamp writes the inverted value through WriteOutput and reports the result in the
 * message label.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;

namespace Calnoren.UI.Device.Winform
{
    /// <summary>
    /// IO运行控件：设备当前IO（CurrentIOs）每个输入、输出一个指示灯，双击输出灯切换该输出
    /// </summary>
    public class CtrlIODeviceRunBase : DeviceRunFrmBase
    {
        /// <summary>
        /// 控件关联的IO设备
        /// </summary>
        protected IODeviceBase IODevice => Device as IODeviceBase;

        /// <summary>
        /// 按IO类型和索引找指示灯
        /// </summary>
        private readonly Dictionary<(EnumHelper.IOType, int), IOIndicatorCtrl> lamps = new Dictionary<(EnumHelper.IOType, int), IOIndicatorCtrl>();

        public CtrlIODeviceRunBase(IDevice device) : base(device)
        {
            InitializeComponent();
        }

        /// <summary>
        /// 指示灯跟随 CurrentIOs，新出现的IO添加指示灯
        /// </summary>
        public override void RefreshUIIn100()
        {
            foreach (IOItem io in IODevice.CurrentIOs)
            {
                // One lamp per type and index pair; a pair that later drops out of CurrentIOs
                // keeps its lamp at the last state shown.
                if (!lamps.TryGetValue((io.IOType, io.IOIndex), out IOIndicatorCtrl lamp))
                {
                    lamp = NewLamp(io);
                }
                // Any value other than TRUE shows the lamp as off.
                lamp.IsOn = io.IOValue == EnumHelper.IOValue.TRUE;
            }
        }

        /// <summary>
        /// 指示灯文字取初始配置中的IO定义（含IO说明），没有定义时为IO类型和索引
        /// </summary>
        private IOIndicatorCtrl NewLamp(IOItem io)
        {
            // Falls back to the live item when no configured definition has the same type and
            // index.
            IOItem definition = IODevice.IConfig.IODefinitionCollection.FirstOrDefault(d => d.IOType == io.IOType && d.IOIndex == io.IOIndex) ?? io;
            var lamp = new IOIndicatorCtrl(false, definition.GetDisplayText(), io.IOIndex, io.IOType);
            if (io.IOType == EnumHelper.IOType.OUTPUT)
            {
                lamp.OnIODoubleClick += Output_DoubleClick;
                flpOutputs.Controls.Add(lamp);
            }
            else
            {
                flpInputs.Controls.Add(lamp);
            }
            lamps[(io.IOType, io.IOIndex)] = lamp;
            return lamp;
        }

        /// <summary>
        /// 输出取反（电平输出）
        /// </summary>
        private void Output_DoubleClick(string name, bool isOn, int index)
        {
            RunCtrlHelper.Operate(lblMessage, () =>
            {
                ResponseMessage res = IODevice.WriteOutput(index, !isOn);
                // A result above zero counts as success; for example, double-clicking lit output 3
                // writes false and reports "OUTPUT 3 -> FALSE：OK".
                return $"OUTPUT {index} -> {(!isOn ? EnumHelper.IOValue.TRUE : EnumHelper.IOValue.FALSE)}：{(res.Result > 0 ? "OK" : res.Message)}";
            });
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            tlpIO = new TableLayoutPanel();
            gbInputs = new GroupBox();
            gbOutputs = new GroupBox();
            flpInputs = new FlowLayoutPanel();
            flpOutputs = new FlowLayoutPanel();
            lblMessage = new Label();
            SuspendLayout();
            // 
            // tlpIO
            // 
            tlpIO.Dock = DockStyle.Fill;
            tlpIO.ColumnCount = 2;
            tlpIO.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlpIO.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlpIO.Controls.Add(gbInputs, 0, 0);
            tlpIO.Controls.Add(gbOutputs, 1, 0);
            gbInputs.Text = "输入";
            gbInputs.Dock = DockStyle.Fill;
            gbInputs.Controls.Add(flpInputs);
            gbOutputs.Text = "输出（双击切换）";
            gbOutputs.Dock = DockStyle.Fill;
            gbOutputs.Controls.Add(flpOutputs);
            flpInputs.Dock = DockStyle.Fill;
            flpInputs.AutoScroll = true;
            flpOutputs.Dock = DockStyle.Fill;
            flpOutputs.AutoScroll = true;
            // 
            // lblMessage
            // 
            lblMessage.Dock = DockStyle.Bottom;
            lblMessage.Height = 24;
            // 
            // CtrlIODeviceRunBase
            // 
            Controls.Add(tlpIO);
            Controls.Add(lblMessage);
            Name = "CtrlIODeviceRunBase";
            Size = new Size(640, 400);
            ResumeLayout(false);
        }

        #endregion

        private TableLayoutPanel tlpIO;
        private GroupBox gbInputs;
        private GroupBox gbOutputs;
        private FlowLayoutPanel flpInputs;
        private FlowLayoutPanel flpOutputs;
        private Label lblMessage;
    }
}
