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
    /// Instance-segmentation tool; all loading, prediction and release behaviour comes from
    /// PaddleToolBase.
    /// </summary>
    public class PaddleTool_MaskCNN : PaddleToolBase
    {
        public PaddleTool_MaskCNN()
        {
        }
    }
}
