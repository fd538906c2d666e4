/*
 * Builds a dialog that picks the device to execute an operation and edits that operation's
 * configuration in a property grid. The candidate devices come from the container list that
 * StationProcess registers, filtered by a type code taken from the DeviceAttribute of the device
 * class or its base classes. When no configuration exists, or a device of another configuration
 * type is chosen, a new configuration is created from the device's type codes. OK copies the
 * chosen device Id and the configuration into Bind. It does nothing while no configuration exists.
 */
using Autofac;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System.Reflection;

namespace Calnoren.Common.Model.Forms
{
    /// <summary>
    /// 选择执行设备并编辑其操作配置
    /// </summary>
    public class FrmDeviceOpConfigEditor : Form
    {
        /// <summary>
        /// 设备与操作配置（确定后写回）
        /// </summary>
        public DeviceOpBind Bind { get; set; }

        private readonly ComboBox cboDevice = new() { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private readonly PropertyGrid propertyGrid = new() { Dock = DockStyle.Fill, ToolbarVisible = false };
        private IOperationConfig opConfig;

        public FrmDeviceOpConfigEditor(DeviceOpBind bind, string deviceType)
        {
            // A null bind is replaced, so the caller should read the result from Bind after OK.
            Bind = bind ?? new DeviceOpBind();
            opConfig = Bind.OpConfig;
            Text = "操作配置";
            Size = new Size(450, 550);

            var btnOK = new Button { Text = "确定", Dock = DockStyle.Right };
            var btnCancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            panel.Controls.Add(btnOK);
            panel.Controls.Add(btnCancel);
            btnOK.Click += (s, e) =>
            {
                // Without a configuration the OK click is ignored and the dialog stays open.
                if (opConfig == null)
                    return;
                // With no selected device, the previous device Id in Bind is kept.
                Bind.Device = (cboDevice.SelectedItem as IDevice)?.Id ?? Bind.Device;
                Bind.OpConfig = opConfig;
                DialogResult = DialogResult.OK;
            };
            CancelButton = btnCancel;

            // Controls dock in reverse order of adding: the button panel at the bottom, the label
            // at the top, the combo box below the label, and the grid filling the rest.
            Controls.Add(propertyGrid);
            Controls.Add(cboDevice);
            Controls.Add(new Label { Text = "执行设备：", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(panel);

            List<IDevice> devices;
            using (ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope())
            {
                // ResolveOptional gives null when no device list is registered, and that becomes
                // an empty list.
                devices = scope.ResolveOptional<List<IDevice>>() ?? new List<IDevice>();
            }
            // A blank deviceType shows every device. Otherwise the device needs a matching code
            // anywhere in its type hierarchy.
            foreach (var d in devices.Where(d => string.IsNullOrWhiteSpace(deviceType) || GetTypeCodes(d).Contains(deviceType)))
            {
                cboDevice.Items.Add(d);
            }
            // No match for Bind.Device leaves the combo box with no selection.
            cboDevice.SelectedItem = cboDevice.Items.Cast<IDevice>().FirstOrDefault(d => d.Id == Bind.Device);
            if (opConfig == null && cboDevice.SelectedItem is IDevice current)
            {
                opConfig = CreateOpConfig(current);
            }
            propertyGrid.SelectedObject = opConfig;
            // The handler is attached after the initial selection, so setting SelectedItem above
            // does not replace the configuration.
            cboDevice.SelectedIndexChanged += (s, e) => DeviceChanged();
        }

        /// <summary>
        /// 设备类型代码（含基类的DeviceAttribute）
        /// </summary>
        private static List<string> GetTypeCodes(IDevice device)
        {
            // Codes are collected from the runtime type first, then from each base type in turn.
            List<string> codes = new List<string>();
            for (Type t = device.GetType(); t != null; t = t.BaseType)
            {
                // inherit is false, so each class contributes only its own attribute and no code
                // is counted twice through inheritance.
                var attr = t.GetCustomAttribute<DeviceAttribute>(false);
                if (attr != null && !string.IsNullOrWhiteSpace(attr.TypeCode))
                {
                    // Entries are not trimmed. For example, the TypeCode "PLC, TCP" yields "PLC"
                    // and " TCP".
                    codes.AddRange(attr.TypeCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            return codes;
        }

        /// <summary>
        /// 按设备类型代码（优先有操作配置类型的代码）创建操作配置
        /// </summary>
        private static IOperationConfig CreateOpConfig(IDevice device)
        {
            var codes = GetTypeCodes(device);
            // The first code that has an operation configuration type registered wins. Otherwise
            // the first code is used, and a device with no codes uses the empty string.
            string code = codes.FirstOrDefault(c => FactoryHelper.GetTypeByAtrributeTypeName(c, EnumHelper.DeviceAttributeType.OperationConfig) != null)
                ?? codes.FirstOrDefault() ?? "";
            return ConfigFactory.GetOperationConfig(code);
        }

        /// <summary>
        /// 更换设备时按设备类型新建操作配置（类型相同时保留当前配置）
        /// </summary>
        private void DeviceChanged()
        {
            if (cboDevice.SelectedItem is not IDevice device)
                return;
            var newConfig = CreateOpConfig(device);
            // A configuration of the same type is kept so the edits survive. A null new
            // configuration clears the current one, and OK then does nothing.
            if (opConfig == null || newConfig == null || opConfig.GetType() != newConfig.GetType())
            {
                opConfig = newConfig;
            }
            propertyGrid.SelectedObject = opConfig;
        }
    }
}
