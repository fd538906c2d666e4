/*
 * A modal property-grid editor: it opens an FrmObjectEditorWithAuthority dialog on the property's
 * current value, titled with the property's name. It returns the dialog's InputObj only when the
 * dialog closes with OK.
 */
using Calnoren.Common.Model;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 用于编辑无复杂属性的对象，权限需验证
    /// </summary>
    public class AuthorityEditorForPrimaryObject : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (svc != null)
            {
                // Falls back to the property's code name when the display name is blank, so the
                // dialog still gets a title.
                string name = context.PropertyDescriptor.DisplayName;
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = context.PropertyDescriptor.Name;
                }
                var form = new FrmObjectEditorWithAuthority(name, value, "OpPwd");
                if (form.ShowDialog().Equals(DialogResult.OK))
                {
                    return form.InputObj;
                }
            }
            // Reached when no editor service is available or the dialog is not closed with OK;
            // returning the incoming value leaves the property unchanged.
            return value;
        }
    }
}
