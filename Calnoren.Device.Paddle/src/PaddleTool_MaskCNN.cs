using Calnoren.Common.Base;

using Calnoren.Common.Model;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Calnoren.Common.Helper;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// Instance-segmentation tool: one defect per box, its area counted from its own mask pixels.
    /// </summary>
    public class PaddleTool_MaskCNN : PaddleToolBase
    {
        public PaddleTool_MaskCNN()
        {
        }

        /// <summary>
        /// Boxes come as in detection (class, score, x, y, width, height); the mask is a label
        /// image in which the pixels of box i hold i + 1.
        /// </summary>
        public override NetResult Run(byte[] imgData, int width, int height, int channel)
        {
            float[] boxList = new float[20 * 30];
            GCHandle bHandle = GCHandle.Alloc(boxList, GCHandleType.Pinned);
            byte[] mask = new byte[width * height];
            int[] num = new int[1];
            Byte[] classList = new Byte[1000];
            bool success = PaddleHelper.Mask_ModelPredict(modelHandle, imgData, width, height, channel,
                bHandle.AddrOfPinnedObject(), ref mask[0], num, ref classList[0]);
            bHandle.Free();
            if (!success)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{NetName} GPU:{GPUNum}执行Mask检测异常。");
                return null;
            }
            NetResult result = new NetResult();
            for (int i = 0; i < num[0]; i++)
            {
                var b = boxList.Skip(i * 6).Take(6).ToArray();
                result.DetectDetails.Add(NewDetail((int)b[0], new PointRectangle(b[2], b[3], b[4], b[5]), b[1], mask.Count(m => m == i + 1)));
            }
            return result;
        }
    }
}
