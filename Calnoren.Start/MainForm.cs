using Calnoren.Common;
using Calnoren.Common.Interface;
using Calnoren.UI.Model.Winform;

namespace Calnoren.Start
{
    /// <summary>
    /// 主界面：每个设备一页运行界面，另有一页流程配置
    /// </summary>
    public class MainForm : Form
    {
        private readonly IProcess _process;
        private readonly System.Windows.Forms.Timer _refreshTimer = new System.Windows.Forms.Timer { Interval = 100 };

        public MainForm(IProcess process)
        {
            _process = process;
            Text = $"Calnoren - {process.ProductionCode}";
            Size = new Size(1200, 800);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var device in process.DeviceCollection)
            {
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
            var saveButton = new Button { Text = "保存配置", Dock = DockStyle.Bottom, Height = 32 };
            saveButton.Click += (s, e) => _process.SaveProcessConfig(_process.IConfig);
            configPage.Controls.Add(grid);
            configPage.Controls.Add(saveButton);
            tabs.TabPages.Add(configPage);
            Controls.Add(tabs);

            _refreshTimer.Tick += (s, e) => RefreshControls(tabs);
            _refreshTimer.Start();
        }

        private static void RefreshControls(Control parent)
        {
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
            _refreshTimer.Stop();
            _process.Close();
            base.OnFormClosed(e);
        }
    }
}
