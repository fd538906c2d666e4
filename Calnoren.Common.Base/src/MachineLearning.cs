/*
 * Defines the machine-learning operation config and the property-grid converters and editor that
 * fill its dropdowns and dialogs. Each converter opens a lifetime scope on the global container,
 * resolves the process config and walks its device configs. From every ML initial config it builds
 * ids, labels or defect names. The snap editor wraps the selected camera and the current operation
 * config in a bind and edits them in a modal form.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 操作配置基类
    /// </summary>
    public class MLOperationConfigBase : OperationConfigBase
    {
        /// <summary>
        /// Edited through MLSnapOpConfigEditor, which reads CameraId, so the camera should be
        /// chosen first.
        /// </summary>
        [ResCategory("采图操作"),
            ResDescription("采图使用操作配置"),
            ResDisplayName("取像配置"),
            TypeConverter(typeof(ComplexObjectConvert)),
            Editor(typeof(MLSnapOpConfigEditor), typeof(UITypeEditor))]
        public IOperationConfig CameraOpConfig { get; set; }
        /// <summary>
        /// Chosen through DetectionConverter, so it may hold either a detection config id or a
        /// named net execute setting id.
        /// </summary>
        [ResCategory("检测配置"),
            ResDescription("指定使用的检测配置"),
            ResDisplayName("指定检测项"),
            TypeConverter(typeof(DetectionConverter))]
        public string DetectionId { get; set; }
        [ResCategory("图像来源"),
            ResDescription("true：离线图片 false：在线采图"),
            ResDisplayName("离线图片")]
        public bool IsImageOffline { get; set; } = false;
        [ResCategory("采图操作"),
            ResDescription("采图使用相机"),
            ResDisplayName("取像相机"),
            TypeConverter(typeof(DeviceIdSelectorConverter<CameraBase>))]
        public string CameraId { get; set; } = "";
    }

    public class DetectionConverter : Common.Helper.ComboBoxItemTypeConvert
    {
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return base.IsValid(context, value);
        }

        /// <summary>
        /// Maps stored id to shown label, starting with an empty id for unspecified. Dictionary.Add
        /// throws on a repeated key, so detection and net setting ids must be unique across all ML
        /// devices and non-empty.
        /// </summary>
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            table.Add("", "未指定");
            using (ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope())
            {
                var config = scope.Resolve<IProcessConfig>();
                config.DeviceConfigs.ForEach(u =>
                {
                    if (u is MLInitialConfigBase ml)
                    {
                        ml.DetectionConfigs.ForEach(d =>
                        {
                            // Net settings follow their detection, indented with a tab and a
                            // branch marker, so the dropdown reads as a tree.
                            table.Add(d.Id, ml.Name + "-" + d.Name);
                            d.NetExecuteSettingCollection.ForEach(n =>
                            {
                                // Only the Name is checked for blank; the Id is added as is.
                                if (!string.IsNullOrWhiteSpace(n.Name))
                                {
                                    table.Add(n.Id, $@"{"\t"}|----{n.Name}");
                                }
                            });
                        });
                    }
                });
            }
            return table;
        }
    }

    public class Detection2Converter : Common.Helper.ComboBoxItemTypeConvert
    {
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return base.IsValid(context, value);
        }

        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            table.Add("", "未指定");
            using (ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope())
            {
                var config = scope.Resolve<IProcessConfig>();
                config.DeviceConfigs.ForEach(u =>
                {
                    // Requires the edited object to be a NetExecuteSetting. It lists detections
                    // only from the device whose Id equals MLSelection_After.
                    if (u is MLInitialConfigBase ml && u.Id == (context.Instance as NetExecuteSetting).MLSelection_After)
                    {
                        ml.DetectionConfigs.ForEach(d =>
                        {
                            // Only detection configs with Level above 1 are offered.
                            if (d.Level > 1)
                                table.Add(d.Id, ml.Name + "-" + d.Name);
                        });
                    }
                });
            }
            return table;
        }
    }

    public class DefectSelectorConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Offers every distinct defect ShowName across all nets of all ML devices. Because
        /// exclusivity is not overridden, typed values outside this list are still accepted.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            using (ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope())
            {
                var config = scope.Resolve<IProcessConfig>();
                var items = config.DeviceConfigs.SelectMany(u =>
                {
                    if (u is MLInitialConfigBase ml)
                    {
                        return ml.NetCollections.SelectMany(c => c.DefectList);
                    }
                    else
                    {
                        return new List<DefectDefinition>();
                    }
                }).Select(u => u.ShowName).Distinct().ToList();
                // OK and TBD are inserted after Distinct, so a defect whose ShowName is also OK or
                // TBD appears twice.
                items.Insert(0, "OK");
                items.Insert(1, "TBD");
                return new StandardValuesCollection(items);
            }
        }
    }
    /// <summary>
    /// 采图操作编辑窗口
    /// </summary>
    public class MLSnapOpConfigEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        /// <summary>
        /// Requires the grid's instance to be an MLOperationConfigBase. Without the editor service
        /// it falls back to the base behaviour.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            if (editorService != null)
            {
                var mlconfig = context.Instance as MLOperationConfigBase;
                // Pairs the configured camera with the current operation config so the form edits
                // them together.
                DeviceOpBind bind = new DeviceOpBind()
                {
                    Device = mlconfig.CameraId,
                    OpConfig = value as IOperationConfig
                };
                FrmDeviceOpConfigEditor frmEditor = new FrmDeviceOpConfigEditor(bind, "")
                {
                    StartPosition = FormStartPosition.CenterScreen
                };
                frmEditor.ShowDialog();
                // The dialog result is not checked; whatever operation config the form's bind
                // holds on close is stored back.
                return frmEditor.Bind.OpConfig;
            }
            else return base.EditValue(context, provider, value);
        }
    }
}
