/*
 * Password-gated editor dialog. The form first asks for a password; CheckPassword encrypts it with
 * AuthorityHelper.EncryptData and looks for a matching authority set, and only on success does
 * ShowEditor swap the controls for an editor. A simple value gets a text box whose text is
 * converted back to the original type on OK, while any other object is edited in place in a
 * PropertyGrid. InputObj holds the result once DialogResult is OK.
 */
using System.ComponentModel;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 需验证密码的对象编辑窗口：先输入密码，通过后才能编辑
    /// </summary>
    public class FrmObjectEditorWithAuthority : Form
    {
        /// <summary>
        /// 编辑后的值（确定后有效）
        /// </summary>
        public object InputObj { get; private set; }

        private readonly string pwdKey;
        private readonly TextBox txtPwd = new() { Dock = DockStyle.Top, UseSystemPasswordChar = true };
        private readonly Label lblMsg = new() { Dock = DockStyle.Fill, ForeColor = Color.Red };
        /// <summary>
        /// Set only for simple values; Confirm takes null here to mean the PropertyGrid path, where
        /// InputObj was changed in place and needs no conversion.
        /// </summary>
        private TextBox txtValue;

        public FrmObjectEditorWithAuthority(string title, object value, string pwdKey)
        {
            this.pwdKey = pwdKey;
            InputObj = value;
            Text = title;
            Size = new Size(400, 160);
            StartPosition = FormStartPosition.CenterParent;

            var btnCheck = new Button { Text = "确认", Dock = DockStyle.Bottom };
            btnCheck.Click += (s, e) => CheckPassword();
            Controls.Add(lblMsg);
            Controls.Add(txtPwd);
            // Both this label and txtPwd dock to the top; docking runs from the last added control
            // back, so the label sits above the text box.
            Controls.Add(new Label { Text = "请输入密码：", Dock = DockStyle.Top });
            Controls.Add(btnCheck);
            AcceptButton = btnCheck;
        }

        /// <summary>
        /// 密码通过条件：某个权限设置的密码（MD5）与输入一致，且该设置授权了pwdKey或是默认管理员
        /// </summary>
        private void CheckPassword()
        {
            string encrypted = AuthorityHelper.EncryptData(txtPwd.Text ?? "");
            // The null-conditional makes the result a bool?, so missing authority info compares
            // unequal to true and the check fails.
            bool ok = AuthorityHelper.AuthorityInfo?.AuthoritySets.Any(u =>
                u.Password == encrypted && (u.IsDefaultAdmin || u.AuthorizedItems.Contains(pwdKey))) == true;
            if (!ok)
            {
                lblMsg.Text = "密码错误";
                // Selecting the wrong entry lets the user type straight over it.
                txtPwd.SelectAll();
                return;
            }
            ShowEditor();
        }

        private static bool IsPrimitive(object value)
        {
            // Null counts as simple, so a null value gets a text box and Confirm then stores the
            // typed string.
            return value == null || value is string || value is decimal || value is DateTime || value.GetType().IsPrimitive || value.GetType().IsEnum;
        }

        private void ShowEditor()
        {
            // Every password control is removed; lblMsg is added back in the simple case so
            // conversion errors can show in it.
            Controls.Clear();
            // OK has no DialogResult of its own, so the form only closes when Confirm succeeds.
            var btnOK = new Button { Text = "确定", Dock = DockStyle.Right };
            var btnCancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            panel.Controls.Add(btnOK);
            panel.Controls.Add(btnCancel);
            btnOK.Click += (s, e) => Confirm();
            CancelButton = btnCancel;

            if (IsPrimitive(InputObj))
            {
                txtValue = new TextBox { Dock = DockStyle.Top, Text = InputObj?.ToString() ?? "" };
                Controls.Add(lblMsg);
                Controls.Add(txtValue);
                AcceptButton = btnOK;
            }
            else
            {
                Size = new Size(400, 400);
                Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, SelectedObject = InputObj });
                // No accept button, so pressing Enter while editing in the grid does not close the
                // form.
                AcceptButton = null;
            }
            Controls.Add(panel);
        }

        private void Confirm()
        {
            if (txtValue != null && InputObj != null)
            {
                try
                {
                    // Example: an int value 5 with the text "12" becomes the boxed int 12; a text
                    // the converter rejects throws, the message is shown, and the dialog stays
                    // open.
                    InputObj = TypeDescriptor.GetConverter(InputObj.GetType()).ConvertFromString(txtValue.Text);
                }
                catch (Exception ex)
                {
                    lblMsg.Text = "输入值无效：" + ex.Message;
                    return;
                }
            }
            else if (txtValue != null)
            {
                InputObj = txtValue.Text;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
