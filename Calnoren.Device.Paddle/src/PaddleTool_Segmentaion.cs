using Calnoren.Common.Base;

using Calnoren.Common.Model;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Calnoren.Common.Helper;
using System;
using System.Linq;



namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// Semantic-segmentation tool: one defect per class found in the label map.
    /// </summary>
    public class PaddleTool_Segmentaion : PaddleToolBase
    {
        public PaddleTool_Segmentaion()
        {
        }

        /// <summary>
        /// The library gives one class value per pixel (0 = background). Each class present
        /// becomes one defect: the bounding rectangle of its pixels, with the pixel count as area.
        /// </summary>
        public override NetResult Run(byte[] imgData, int width, int height, int channel)
        {
            byte[] labelMap = new byte[width * height];
            if (!PaddleHelper.Seg_ModelPredict(modelHandle, imgData, width, height, channel, ref labelMap[0]))
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{NetName} GPU:{GPUNum}执行Seg检测异常。");
                return null;
            }
            NetResult result = new NetResult();
            foreach (var cls in Enumerable.Range(0, labelMap.Length).Where(i => labelMap[i] > 0).GroupBy(i => labelMap[i]))
            {
                int x0 = cls.Min(i => i % width), y0 = cls.Min(i => i / width);
                var rect = new PointRectangle(x0, y0, cls.Max(i => i % width) - x0 + 1, cls.Max(i => i / width) - y0 + 1);
                result.DetectDetails.Add(NewDetail(cls.Key, rect, 1, cls.Count()));
            }
            return result;
        }
    }
}
