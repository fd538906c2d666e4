/*
 * Modal property-grid editor for the display settings of detection items. It builds grid cells
 * from the level-1 detection configs of the edited ML configuration, each followed by its named
 * net execute settings. Existing DetectionDisplaySetting entries are reused by Id, so earlier
 * choices carry over. It then shows FrmGridCellEditor and returns only the cells that hold at
 * least one entry.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// A grid cell identified by the Id of a detection config or a net execute setting, labelled
    /// with its name.
    /// </summary>
    public class DetectionDisplaySetting : GridCellBase
    {
        public DetectionDisplaySetting(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
    }
    class DetectionGridCellDisplayEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid show a button that calls EditValue to open a dialog.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without the Windows Forms editor service, the base EditValue is used, which returns
            // the value unchanged.
            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            if (editorService != null)
            {
                List<DetectionDisplaySetting> list;
                // Any other value, including null, starts from an empty list, so no earlier
                // settings are reused.
                if (value is List<DetectionDisplaySetting> v)
                {
                    list = v;
                }
                else
                {
                    list = new List<DetectionDisplaySetting>();
                }
                // The object being edited is expected to be an MLInitialConfigBase, and its
                // DetectionConfigs supply the rows.
                MLInitialConfigBase mLInitialConfig = context.Instance as MLInitialConfigBase;
                List<IGridCell> cells = new List<IGridCell>();

                mLInitialConfig.DetectionConfigs.ForEach(d =>
                {
                    // 只解析一级检测
                    if (d.Level == 1)
                    {
                        IGridCell cellParent = null;
                        // Reusing the stored object keeps its existing Cells selections.
                        DetectionDisplaySetting cellParentDS = list.FirstOrDefault(u => u.Id == d.Id);
                        if (cellParentDS != null)
                        {
                            cellParent = cellParentDS;
                            cellParent.Name = d.Name; // 每次更新配置都覆写名称，防止配置名更换了但配置信息没变化，导致json保存下来的还是原配置名
                        }
                        else
                        {
                            cellParent = new DetectionDisplaySetting(d.Id, d.Name);
                        }
                        cells.Add(cellParent);
                        d.NetExecuteSettingCollection.ForEach(n =>
                        {
                            // Net execute settings with a blank name get no row at all.
                            if (string.IsNullOrWhiteSpace(n.Name)) return;

                            IGridCell cell = null;
                            DetectionDisplaySetting cellDS = list.FirstOrDefault(u => u.Id == n.Id);
                            if (cellDS != null)
                            {
                                cell = cellDS;
                            }
                            else
                            {
                                cell = new DetectionDisplaySetting(n.Id, n.Name);
                            }
                            // Each parent is added before its children, so the grid lists each
                            // detection followed by its named settings.
                            cells.Add(cell);
                        });
                    }
                });

                FrmGridCellEditor frm = new FrmGridCellEditor(cells);
                frm.ShowDialog();
                // Items with an empty Cells collection are dropped, so an item with nothing chosen
                // is not stored.
                return frm.CellList.Where(u => u.Cells.Count > 0).Select(u => u as DetectionDisplaySetting).ToList();
            }
            return base.EditValue(context, provider, value);
        }
    }
}
