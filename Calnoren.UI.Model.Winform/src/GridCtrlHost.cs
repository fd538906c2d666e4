/*
 * Wraps a GridCtrl so it can be placed in a ToolStrip.
 */
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public class GridCtrlHost : ToolStripControlHost
    {
        public GridCtrlHost(GridCtrl grid) : base(grid)
        {

        }
    }
}
