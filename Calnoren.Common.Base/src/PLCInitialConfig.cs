/*
 * Property-grid support for PLC settings, made of three parts. A modal editor swaps a PLC initial
 * config for the driver-specific config object before editing. Two drop-down converters list the
 * PLCs from the process configuration. Plain definitions map axes to PLC registers. The editor
 * hosts a PropertyGrid in its own dialog and returns whatever object the grid holds after the
 * dialog closes. Both converters resolve IProcessConfig from GlobalVar.Container inside a short
 * lifetime scope on every call.
 */
using Autofac;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// PLC初始化配置编辑器
    /// </summary>
    public class PLCInitialConfigEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService svc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (svc != null)
            {
                PropertyGrid editor = new PropertyGrid() { Dock = DockStyle.Fill, ToolbarVisible = false };
                Form fm = new Form() { FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen };
                fm.Text = context.PropertyDescriptor.DisplayName + "--" + context.PropertyDescriptor.Description;
                // The value must be a PLCInitialConfigBase here, because DriverType is read
                // straight from the cast result on the next line.
                var tmpconfig = value as PLCInitialConfigBase;
                string driverType = tmpconfig.DriverType;
                if (!string.IsNullOrWhiteSpace(driverType))
                {
                    // When a driver type is set, the object from ConfigFactory is filled through
                    // StaticHelper.DataFrom and then replaces value, so the grid shows that
                    // object. A blank DriverType leaves the original object in the grid.
                    var iconfig = ConfigFactory.GetInitialConfig(driverType);
                    //将用户配置从原有模板拷贝过来
                    StaticHelper.DataFrom(iconfig, value);
                    value = iconfig;
                }
                editor.SelectedObject = value;
                fm.Controls.Add(editor);
                fm.ShowDialog();
                // The dialog result is not checked, so the grid's object is returned whether the
                // dialog was confirmed or just closed. PropertyGrid applies edits directly to the
                // object, so those edits stay either way.
                return editor.SelectedObject;
            }
            // If the host supplies no IWindowsFormsEditorService, the value goes to the base
            // UITypeEditor unchanged.
            return base.EditValue(context, provider, value);
        }
    }

    /// <summary>
    ///输出设备ID下拉列表控件
    /// </summary>
    public class PLCDeviceIdConverter : ComboBoxItemTypeConvert
    {
        /// <summary>
        /// 下拉列表内容信息
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> GetConvertDict(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Maps each PLC Id to its Name for the drop-down. If two PLCs share an Id, the indexer
            // overwrites the entry and the last PLC's name wins.
            Dictionary<string, string> table = new Dictionary<string, string>();
            //表示如果是引用类型，那么释放的时候会清除掉实例化的对象，这不会影响到后续的程序
            using (var objs = GlobalVar.Container.BeginLifetimeScope())
            {
                var processConfig = objs.Resolve<IProcessConfig>();
                processConfig.PLCConfigCollection.ForEach(plc => table[plc.Id] = plc.Name);
            }
            return table;
        }
    }

    /// <summary>
    ///输出设备名称下拉列表控件
    /// </summary>
    public class PLCDeviceNameConverter : ComboBoxItemTypeConvert
    {
        /// <summary>
        /// 下拉列表内容信息
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> GetConvertDict(System.ComponentModel.ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            //表示如果是引用类型，那么释放的时候会清除掉实例化的对象，这不会影响到后续的程序
            using (var objs = GlobalVar.Container.BeginLifetimeScope())
            {
                var processConfig = objs.Resolve<IProcessConfig>();
                // Key and value are both the name, so PLCs that share a name collapse into one
                // entry.
                processConfig.PLCConfigCollection.ForEach(plc => table[plc.Name] = plc.Name);
            }
            return table;
        }
    }

    /// <summary>
    /// PLC通信运动定义类
    /// </summary>
    public class PLCMotionDefinition_State : IComplexDisplay
    {
        [ResCategory("运动轴信息配置"), ResDescription("运动轴名称")]
        public string AxisName { get; set; }

        [ResCategory("运动轴信息配置"), ResDescription("运动轴位置信息索引，和PLC监听地址配合使用，从0开始，长度默认为2")]
        public int RegisterIndex { get; set; }

        public string GetDisplayText()
        {
            // Shows the name and index separated by a space; for example, axis X at index 0 shows
            // as "X 0".
            return $"{AxisName} {RegisterIndex}";
        }
    }

    /// <summary>
    /// PLC通信运动定义类
    /// </summary>
    public class PLCMotionDefinition_P2P
    {
       
        /// <summary>
        /// Holds only strings: the axis name and the PLC registers for speed, target and trigger in
        /// a point-to-point move.
        /// </summary>
        public string AxisName { get; set; }

        public string VelocityRegister { get; set; }

        public string DestinationRegister { get; set; }

        public string TriggerRegister  { get; set; }
    }

    /// <summary>
    /// PLC通信运动定义类
    /// </summary>
    public class PLCMotionDefinition_Jog
    {
       
        public string AxisName { get; set; }

        public string VelocityRegister { get; set; }

        public string TriggerRegister { get; set; }
    }
}
