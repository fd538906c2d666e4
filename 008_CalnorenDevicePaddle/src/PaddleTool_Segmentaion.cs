using Calnoren.Common.Base;
using Calnoren.Common.Enum;

using Calnoren.Common.Device;
using Calnoren.UI.Device.Winform;
using Calnoren.Common.Model;
using Calnoren.Common.Log;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;



namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// Semantic-segmentation tool; it adds nothing beyond PaddleToolBase, so behaviour changes
    /// belong there.
    /// </summary>
    public class PaddleTool_Segmentaion : PaddleToolBase
    {
        public PaddleTool_Segmentaion()
        {
        }
    }
}
