/*
 * Run control for a PLC device. It reads or writes one item built from the register code, address
 * and length boxes, and lists the monitored values. A read fills the values box, joined by commas;
 * a write parses that box, split on commas or spaces, into integers. Both run through
 * RunCtrlHelper.Operate, which shows the returned success text or error in the label. The 100 ms
 * refresh redraws the monitor list only when the values differ from those last shown.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;

namespace Calnoren.UI.Device.Winform
{
    /// <summary>
    /// PLC运行控件：按寄存器代码、地址、长度读写一个PLC项（数值以逗号分隔），并显示监听地址段的当前值
    /// </summary>
    public class CtrlPLCRunBase : DeviceRunFrmBase
    {
        /// <summary>
        /// 控件关联的PLC
        /// </summary>
        protected PLCBase PLC => Device as PLCBase;

        /// <summary>
        /// 当前显示的监听值
        /// </summary>
        private List<int> shownValues = new List<int>();

        public CtrlPLCRunBase(IDevice device) : base(device)
        {
            InitializeComponent();
            // Prefilled from the PLC config; the user may change it for each operation.
            txtRegisterCode.Text = PLC.PLCIConfig.RegisterCode;
        }

        /// <summary>
        /// 由界面输入组成PLC项（不含数值），输入不是整数时抛出格式异常
        /// </summary>
        private PLCItem GetInputItem()
        {
            return new PLCItem
            {
                RegisterCode = txtRegisterCode.Text.Trim(),
                Address = int.Parse(txtAddress.Text),
                ItemLength = int.Parse(txtLength.Text),
            };
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            RunCtrlHelper.Operate(lblMessage, () =>
            {
                PLCItem item = GetInputItem();
                if (!PLC.ReadItem(item, out string error))
                    return error;
                txtValues.Text = string.Join(",", item.ItemValues);
                return "读取成功：" + item.GetDisplayText();
            });
        }

        private void btnWrite_Click(object sender, EventArgs e)
        {
            RunCtrlHelper.Operate(lblMessage, () =>
            {
                PLCItem item = GetInputItem();
                // For example, "1, 2 3" gives [1, 2, 3]; any non-integer token throws before
                // anything is written.
                item.ItemValues = txtValues.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                return PLC.WriteItem(item, out string error) ? "写入成功：" + item.GetDisplayText() : error;
            });
        }

        /// <summary>
        /// 监听值有变化时重新列出，每行为 寄存器代码+地址：值
        /// </summary>
        public override void RefreshUIIn100()
        {
            List<int> values = PLC.MonitorValues;
            if (values.SequenceEqual(shownValues))
                return;
            // Keeps this list so the next tick compares against it.
            shownValues = values;
            lstMonitorValues.BeginUpdate();
            lstMonitorValues.Items.Clear();
            for (int i = 0; i < values.Count; i++)
            {
                // The address is EventStartAddress plus the index, padded to four digits; for
                // example, code D, start 100 and index 2 give "D0102：value".
                lstMonitorValues.Items.Add($"{PLC.PLCIConfig.RegisterCode}{(PLC.PLCIConfig.EventStartAddress + i).ToString().PadLeft(4, '0')}：{values[i]}");
            }
            lstMonitorValues.EndUpdate();
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            flpItem = new FlowLayoutPanel();
            txtRegisterCode = new TextBox();
            txtAddress = new TextBox();
            txtLength = new TextBox();
            txtValues = new TextBox();
            btnRead = new Button();
            btnWrite = new Button();
            lblMessage = new Label();
            gbMonitor = new GroupBox();
            lstMonitorValues = new ListBox();
            SuspendLayout();
            // 
            // flpItem
            // 
            flpItem.AutoSize = true;
            flpItem.Dock = DockStyle.Top;
            flpItem.Controls.AddRange(new Control[]
            {
                new Label { Text = "寄存器代码", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, txtRegisterCode,
                new Label { Text = "地址", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, txtAddress,
                new Label { Text = "长度", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, txtLength,
                new Label { Text = "数值", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, txtValues,
                btnRead, btnWrite,
            });
            txtRegisterCode.Width = 40;
            txtAddress.Text = "0";
            txtAddress.Width = 60;
            txtLength.Text = "1";
            txtLength.Width = 40;
            txtValues.Width = 200;
            btnRead.Text = "读取";
            btnRead.Click += btnRead_Click;
            btnWrite.Text = "写入";
            btnWrite.Click += btnWrite_Click;
            // 
            // lblMessage
            // 
            lblMessage.Dock = DockStyle.Top;
            lblMessage.Height = 24;
            // 
            // gbMonitor
            // 
            gbMonitor.Text = "监听值";
            gbMonitor.Dock = DockStyle.Fill;
            gbMonitor.Controls.Add(lstMonitorValues);
            lstMonitorValues.Dock = DockStyle.Fill;
            lstMonitorValues.MultiColumn = true;
            lstMonitorValues.ColumnWidth = 120;
            // 
            // CtrlPLCRunBase
            // 
            Controls.Add(gbMonitor);
            Controls.Add(lblMessage);
            Controls.Add(flpItem);
            Name = "CtrlPLCRunBase";
            Size = new Size(640, 400);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private FlowLayoutPanel flpItem;
        private TextBox txtRegisterCode;
        private TextBox txtAddress;
        private TextBox txtLength;
        private TextBox txtValues;
        private Button btnRead;
        private Button btnWrite;
        private Label lblMessage;
        private GroupBox gbMonitor;
        private ListBox lstMonitorValues;
    }
}
