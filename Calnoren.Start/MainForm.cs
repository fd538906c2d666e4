/*
 * Builds the main window from a process. It has one tab per device that has a run control, plus a
 * config tab. That tab holds a property grid over the process config and buttons to save it or
 * copy it under a new production code. Alarm and exception events only store formatted text. A 100
 * ms UI timer walks the control tree, refreshes every IRefreshUIByTimer control and copies the
 * stored texts into the status bar. Closing the form stops the timer before closing the process.
 */
using Calnoren.Common;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;

namespace Calnoren.Start
{
    /// <summary>
    /// 主界面：每个设备一页运行界面，另有一页流程配置，状态栏显示最近的报警和异常
    /// </summary>
    public class MainForm : Form
    {
        private readonly IProcess _process;
        private readonly System.Windows.Forms.Timer _refreshTimer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly ToolStripStatusLabel _alarmLabel = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel _exceptionLabel = new ToolStripStatusLabel();
        // 报警和异常来自设备线程，只记下文本，由界面线程的刷新定时器显示
        private volatile string _alarmText = "", _exceptionText = "";

        public MainForm(IProcess process)
        {
            _process = process;
            Text = $"Calnoren - {process.ProductionCode}";
            Size = new Size(1200, 800);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var device in process.DeviceCollection)
            {
                // A device for which the factory returns no control gets no tab.
                if (UIFactory.GetRunCtrl(device) is Control runCtrl)
                {
                    runCtrl.Dock = DockStyle.Fill;
                    var page = new TabPage(device.Name);
                    page.Controls.Add(runCtrl);
                    tabs.TabPages.Add(page);
                }
            }

            var configPage = new TabPage("流程配置");
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = process.IConfig };
            var saveButton = new Button { Text = "保存配置", AutoSize = true };
            // Saves the config object as read from the process when the button is clicked.
            saveButton.Click += (s, e) => _process.SaveProcessConfig(_process.IConfig);
            var txtNewCode = new TextBox { Width = 160 };
            var createButton = new Button { Text = ResText.Get(ResourceMapper.FrmConfig_CreateNewConfig), AutoSize = true };
            createButton.Click += (s, e) => CreateNewConfig(txtNewCode.Text.Trim());
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { saveButton, txtNewCode, createButton });
            configPage.Controls.Add(grid);
            // The Fill grid is added before the bottom panel, so the panel docks first and the
            // grid takes only the space left over.
            configPage.Controls.Add(buttons);
            tabs.TabPages.Add(configPage);
            Controls.Add(tabs);
            var status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { _alarmLabel, _exceptionLabel });
            // The tabs, docked Fill, were added before the status strip, so the strip claims its
            // edge first.
            Controls.Add(status);

            // Runs on the raising thread; the volatile field hands the latest text to the timer,
            // and a newer event overwrites one not yet shown.
            process.OnAlarmRaised += ws => _alarmText = $"{DateTime.Now:HH:mm:ss} 报警 {ws.WarningCode} {ws.WarningDescription} {(ws.CurrentStatus ? "报警" : "停止")}";
            process.OnExceptionOccured += (dt, ex) => _exceptionText = $"{dt:HH:mm:ss} 异常 {ex.GetExceptionMessage()}";
            _refreshTimer.Tick += (s, e) =>
            {
                RefreshControls(tabs);
                _alarmLabel.Text = _alarmText;
                _exceptionLabel.Text = _exceptionText;
            };
            _refreshTimer.Start();
        }

        /// <summary>
        /// 以新的生产编码另存当前配置，编码不能为空
        /// </summary>
        private void CreateNewConfig(string newProductionCode)
        {
            if (string.IsNullOrEmpty(newProductionCode))
            {
                MessageBox.Show(this, "请输入新的生产编码", Text);
                return;
            }
            _process.CreateNewConfig(_process.IConfig, newProductionCode);
            MessageBox.Show(this, $"配置{newProductionCode}已创建", Text);
        }

        private static void RefreshControls(Control parent)
        {
            // Recurses into every child, so run controls nested in tab pages are reached,
            // including those on tabs not currently selected.
            foreach (Control control in parent.Controls)
            {
                if (control is IRefreshUIByTimer refresh)
                {
                    refresh.RefreshUIIn100();
                }
                RefreshControls(control);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops the timer first, so no tick refreshes controls while the process is closing.
            _refreshTimer.Stop();
            _process.Close();
            base.OnFormClosed(e);
        }
    }
}
