/*
 * Offers a drop-down up/down picker showing hours and minutes for a time property. One picker is
 * created per editor instance and reused across edits. EditValue loads the current value, shows
 * the picker, then reads the result back from the picker's text. Dispose releases the picker.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     时间编辑器
/// </summary>
public class TimePickerEditor : UITypeEditor, IDisposable
{
    public TimePickerEditor()
    {
        // A custom "HH:mm" format with up/down arrows turns the picker into a time-only spinner.
        picker.Format = DateTimePickerFormat.Custom;
        picker.CustomFormat = "HH:mm";
        picker.ShowUpDown = true;
    }

    /// <summary>
    ///     图形服务
    /// </summary>
    private IWindowsFormsEditorService editorService;

    private DateTimePicker picker = new();

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    /// <summary>
    ///     属性编辑
    /// </summary>
    /// <param name="context"></param>
    /// <param name="provider"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        if (provider != null)
        {
            // The service is kept in a field, so a later call with a null provider reuses the
            // service from the previous edit.
            editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
        }

        if (editorService != null)
        {
            try
            {
                // If loading the value or reading the text back throws, the catch sets the picker
                // to the current time.
                picker.Value = System.Convert.ToDateTime(value);
                editorService.DropDownControl(picker);
                picker.Value = System.Convert.ToDateTime(picker.Text);
            }
            catch (Exception)
            {
                picker.Value = DateTime.Now;
            }
        }
        // Without an editor service, this returns the picker's last value rather than the incoming
        // value.
        return picker.Value;
    }

    public void Dispose()
    {
        picker.Dispose();
    }
}
