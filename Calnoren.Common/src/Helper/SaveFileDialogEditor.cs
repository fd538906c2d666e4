/*
 * Shows a save-file dialog from a grid property's button and returns the chosen file name on OK.
 * Cancelling, or running without the grid's editor service, keeps the previous value. The chosen
 * file is neither created nor opened here.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     文件保存选择的属性编辑器
/// </summary>
public class SaveFileDialogEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        var editorService =
            (IWindowsFormsEditorService)provider.GetService(
                typeof(IWindowsFormsEditorService));

        if (editorService != null)
        {
            SaveFileDialog saveFileDialog = new();
            if (saveFileDialog.ShowDialog().Equals(DialogResult.OK))
            {
                return saveFileDialog.FileName;
            }
        }

        return value;
    }
}
