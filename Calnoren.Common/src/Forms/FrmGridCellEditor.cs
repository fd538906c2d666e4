/*
 * Edits a list of IGridCell objects in place: the list box holds the same objects as CellList, and
 * selecting one shows it in the property grid for editing. When the form closes, whether by OK or
 * otherwise, each cell recomputes its rectangle from its grid through SetRectangeByCells.
 */
using Calnoren.Common.Interface;

namespace Calnoren.Common.Model.Forms
{
    /// <summary>
    /// 网格区域编辑窗口：左侧区域列表，右侧编辑所选区域
    /// </summary>
    public class FrmGridCellEditor : Form
    {
        /// <summary>
        /// 编辑的区域列表（原地修改）
        /// </summary>
        public List<IGridCell> CellList { get; set; }

        private readonly ListBox lstCells = new() { Dock = DockStyle.Left, Width = 180, DisplayMember = "Name" };
        private readonly PropertyGrid propertyGrid = new() { Dock = DockStyle.Fill, ToolbarVisible = false };

        public FrmGridCellEditor(List<IGridCell> cells)
        {
            // A null list becomes an empty one, so the ForEach calls below and in the closing
            // handler never meet null.
            CellList = cells ?? new List<IGridCell>();
            Text = "网格区域";
            Size = new Size(600, 450);

            var btnOK = new Button { Text = "确定", Dock = DockStyle.Right, DialogResult = DialogResult.OK };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            panel.Controls.Add(btnOK);
            AcceptButton = btnOK;

            // The fill control goes in first; WinForms docks from the last added control back, so
            // the bottom panel and left list box take their edges before the property grid fills
            // what is left.
            Controls.Add(propertyGrid);
            Controls.Add(lstCells);
            Controls.Add(panel);

            // Subscribed before the items are added, so setting SelectedIndex to 0 below fires it
            // and the first cell is already shown.
            lstCells.SelectedIndexChanged += (s, e) => propertyGrid.SelectedObject = lstCells.SelectedItem;
            CellList.ForEach(c => lstCells.Items.Add(c));
            if (lstCells.Items.Count > 0)
                lstCells.SelectedIndex = 0;

            // 关闭时按网格重新计算区域矩形
            FormClosed += (s, e) => CellList.ForEach(c => c.SetRectangeByCells());
        }
    }
}
