/*
 * Edits a defect switch list from a property grid through a modal dialog, but only when an editor
 * service exists, the value is such a list, and the object being edited implements
 * IDefectSwitcher. The dialog is given the same list instance that is returned afterwards, so it
 * works directly on that list; in any other case the base editor's result is returned.
 */
using Calnoren.Common.Interface;
using Calnoren.Common.Model.Forms;
using System;
using System.Collections.Generic;
using System.Drawing.Design;

namespace Calnoren.Common.Model
{
    public class DefectSwitchesEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
            if (service != null)
            {
                if (value is List<DefectSwitchStatus> switchers && context.Instance is IDefectSwitcher objectInDesign)
                {
                    FrmDefectSwitchers frmSwitcher = new FrmDefectSwitchers(objectInDesign, switchers);
                    frmSwitcher.ShowDialog();
                    return switchers;
                }
            }
            return base.EditValue(context, provider, value);
        }
    }
}
