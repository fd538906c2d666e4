/*
 * Builds a small dialog in code that lists the defect switch entries with check boxes. On confirm,
 * the checked states are written into the same DefectSwitchStatus objects the caller passed in,
 * and that list is then handed to the switcher. Cancel closes the dialog and changes nothing.
 */
using Calnoren.Common.Interface;

namespace Calnoren.Common.Model.Forms
{
    /// <summary>
    /// 缺陷开关设置窗口：勾选启用的缺陷，确定后写回列表并推送给配置
    /// </summary>
    public class FrmDefectSwitchers : Form
    {
        private readonly IDefectSwitcher switcher;
        private readonly List<DefectSwitchStatus> statusList;
        /// <summary>
        /// Items display their DefectName. CheckOnClick toggles an item with a single click.
        /// </summary>
        private readonly CheckedListBox lstStatus = new() { Dock = DockStyle.Fill, CheckOnClick = true, DisplayMember = "DefectName" };

        public FrmDefectSwitchers(IDefectSwitcher switcher, List<DefectSwitchStatus> statusList)
        {
            this.switcher = switcher;
            this.statusList = statusList;
            Text = "缺陷开关";
            Size = new Size(350, 450);

            var btnOK = new Button { Text = "确定", Dock = DockStyle.Right };
            var btnCancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            panel.Controls.Add(btnOK);
            panel.Controls.Add(btnCancel);
            // The OK button has no DialogResult of its own, so the dialog closes only after
            // Confirm sets OK.
            btnOK.Click += (s, e) => Confirm();
            CancelButton = btnCancel;

            Controls.Add(lstStatus);
            // The bottom panel is added last, so it docks first and the list fills the remaining
            // space.
            Controls.Add(panel);

            foreach (var status in statusList)
            {
                // The initial check state comes from each entry's IsEnable.
                lstStatus.Items.Add(status, status.IsEnable);
            }
        }

        private void Confirm()
        {
            for (int i = 0; i < lstStatus.Items.Count; i++)
            {
                ((DefectSwitchStatus)lstStatus.Items[i]).IsEnable = lstStatus.GetItemChecked(i);
            }
            // With no switcher, only the caller's list objects are updated.
            switcher?.SetDefectSwitch(statusList);
            DialogResult = DialogResult.OK;
        }
    }
}
