/*
 * Lets a grid property pick a folder through a modal folder browser; the selected path replaces
 * the value on OK. Cancelling, or a missing editor service, keeps the old value.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     文件夹选择的属性编辑器
/// </summary>
public class FoldDialogEditor : UITypeEditor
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

        // Only the service's presence is checked; the dialog is shown directly rather than through
        // it.
        if (editorService != null)
        {
            FolderBrowserDialog folderBrowserDialog = new();
            if (folderBrowserDialog.ShowDialog().Equals(DialogResult.OK))
            {
                return folderBrowserDialog.SelectedPath;
            }
        }

        return value;
    }
}
