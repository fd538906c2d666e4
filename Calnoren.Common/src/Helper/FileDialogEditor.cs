/*
 * Gives a grid property a button that opens an open-file dialog and stores the chosen path as the
 * new value. If the grid's editor service is absent or the user cancels, the old value comes back
 * unchanged.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     自定义属性编辑器
/// </summary>
public class FileDialogEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        // The service is only checked for presence; the dialog is shown directly rather than
        // through it.
        var editorService =
            (IWindowsFormsEditorService)provider.GetService(
                typeof(IWindowsFormsEditorService));

        if (editorService != null)
        {
            OpenFileDialog openFileDialog = new()
            {
                AddExtension = false
            };
            if (openFileDialog.ShowDialog().Equals(DialogResult.OK))
            {
                return openFileDialog.FileName;
            }
        }

        return value;
    }
}
