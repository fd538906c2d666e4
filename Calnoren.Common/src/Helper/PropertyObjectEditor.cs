/*
 * Two editors that let a grid property's object be edited in a nested property grid, one in a
 * modal window and one in a drop-down. Both title the host with the property's display name and
 * description, bind a new grid to the current value, and return the grid's SelectedObject once the
 * host closes. The nested grid edits that object in place, so changes land on the same instance.
 * Without the grid editor service, both defer to the base editor.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     属性窗体的属性编辑器
/// </summary>
public class PropertyObjectEditor : UITypeEditor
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
            Form form = new();
            // A resizable tool window centred on its parent gives room for objects with many
            // properties.
            form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            form.StartPosition = FormStartPosition.CenterParent;

            // context and its PropertyDescriptor are used without a check, so this must be called
            // from a grid that supplies both.
            var name = context.PropertyDescriptor.DisplayName;
            var description = context.PropertyDescriptor.Description;
            form.Text = $"{name}--{description}";

            PropertyGrid property = new()
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                SelectedObject = value
            };

            form.Controls.Add(property);

            // Blocks until the window closes; since there are no OK or Cancel buttons, closing it
            // in any way keeps the edits made.
            form.ShowDialog();

            //更换对象
            value = property.SelectedObject;
            return value;
        }

        return base.EditValue(context, provider, value);
    }
}

/// <summary>
///     下拉列表模式的属性编辑器
/// </summary>
public class PropertyObjectDropDownEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        var editorService =
            (IWindowsFormsEditorService)provider.GetService(
                typeof(IWindowsFormsEditorService));

        if (editorService != null)
        {
            UserControl form = new();

            var name = context.PropertyDescriptor.DisplayName;
            var description = context.PropertyDescriptor.Description;
            form.Text = $"{name}--{description}";

            PropertyGrid property = new()
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                SelectedObject = value
            };

            form.Controls.Add(property);

            // DropDownControl blocks until the drop-down closes, after which the edited object is
            // read back from the grid.
            editorService.DropDownControl(form);

            //更换对象
            value = property.SelectedObject;
            return value;
        }

        return base.EditValue(context, provider, value);
    }
}
