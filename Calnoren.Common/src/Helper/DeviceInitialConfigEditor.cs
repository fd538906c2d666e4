/*
 * A modal editor for device initial-configuration properties that shows the value in a
 * PropertyGrid inside a sizable tool window. Before showing it, the value's DriverType string goes
 * to ConfigFactory to get the concrete config for that driver. If one comes back, the current data
 * is copied into it and that object is edited instead, so the grid shows the driver-specific
 * properties. Whatever the grid holds when the window closes is returned.
 */
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper
{
    public class DeviceInitialConfigEditor<T> : UITypeEditor where T : class, IInitialConfig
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
                Form form = new Form()
                {
                    FormBorderStyle = FormBorderStyle.SizableToolWindow,
                    StartPosition = FormStartPosition.CenterParent
                };
                // The window title joins the property's display name and description with "--".
                form.Text = context.PropertyDescriptor.DisplayName + "--" + context.PropertyDescriptor.Description;
                var propertyGrid = new PropertyGrid()
                {
                    Dock = DockStyle.Fill,
                    ToolbarVisible = false
                };
                //检查Value的类型字符串
                var typeStr = (value as T)?.DriverType;
                // A null value, or one not of type T, gives a null type string and skips the swap,
                // so the value is edited as it is.
                if (!string.IsNullOrWhiteSpace(typeStr))
                {
                    var config = ConfigFactory.GetInitialConfig(typeStr);
                    // A null from the factory also keeps the original object in the grid.
                    if (config != null)
                    {
                        StaticHelper.DataFrom(config, value);
                        value = config;
                    }
                }

                propertyGrid.SelectedObject = value;
                form.Controls.Add(propertyGrid);
                form.ShowDialog();
                // The window has no OK or Cancel, and the grid edits the object directly, so
                // changes are kept however the window is closed.
                value = propertyGrid.SelectedObject;
                return value;
            }
            // Without an editor service the base editor decides, and no window is shown.
            return base.EditValue(context, provider, value);
        }
    }

}
