/*
 * Runs one object-detection inference through the native Det_ModelPredict call and turns the flat
 * float array it fills into DefectDetail entries. The model handle, GPU number, network name and
 * defect list come from PaddleToolBase, and PaddleToolWrap's worker thread calls Run, where a null
 * return marks a failed native call. Inference time and post-processing time are logged
 * separately.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Calnoren.Device.Paddle
{
    public class PaddleTool_Detection : PaddleToolBase
    {
        public override NetResult Run(byte[] imgData, int width, int height, int channel)
        {
            NetResult result = new NetResult();
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Room for 100 boxes of 6 floats each. The buffer is pinned only for the native call
            // and freed right after it.
            float[] boxList = new float[20 * 30];
            GCHandle bHandle = GCHandle.Alloc(boxList, GCHandleType.Pinned);
            IntPtr lpBoxList = bHandle.AddrOfPinnedObject();
            // num[0] receives the number of boxes written and sets the loop count below; zero
            // yields an empty but non-null result.
            int[] num = new int[1];
            Byte[] classList = new Byte[1000];
            bool success = PaddleHelper.Det_ModelPredict(modelHandle, imgData, width,
                height, channel, lpBoxList, num, ref classList[0]);
            // The handle is freed before the success check, so it is released on both the failure
            // and the success path.
            bHandle.Free();
            if (!success)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{NetName} GPU:{GPUNum}执行Det检测异常。");
                return null;
            }
            else
            {
                // Stopping here makes the first log cover only the native call; the restart then
                // times the conversion loop alone.
                stopwatch.Stop();
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{NetName} GPU:{GPUNum}实际网络检测耗时{stopwatch.ElapsedMilliseconds}ms");
                stopwatch.Restart();
                List<int> list = new List<int>();
                for (int i = 0; i < num[0]; i++)
                {
                    DefectDetail detail = new DefectDetail();
                    // Each box is laid out as class, score, then the four numbers given to
                    // PointRectangle. Example: box 2 starts at index 12.
                    detail.ClassNo = (int)boxList[i * 6];
                    list.Add(detail.ClassNo);
                    // A class with no entry in defectList is reported as "NG".
                    detail.ClassName = defectList.FirstOrDefault(u => u.ClassNo == detail.ClassNo)?.ShowName ?? "NG";
                    detail.Rect = new PointRectangle(boxList[i * 6 + 2], boxList[i * 6 + 3], boxList[i * 6 + 4], boxList[i * 6 + 5]);
                    detail.Points = new List<PointF>(detail.Rect.GetPoints());
                    detail.Probability = boxList[i * 6 + 1];
                    detail.Uncertainty = 0;
                    // Area is the rectangle's width times height, for example a 40 by 25 box gives
                    // 1000.
                    detail.Area = detail.Rect.Width * detail.Rect.Height;
                    result.DetectDetails.Add(detail);
                }
                stopwatch.Stop();
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{NetName} GPU:{GPUNum}实际网络检测后处理耗时{stopwatch.ElapsedMilliseconds}ms");
                return result;

            }
        }

    }
}
