/*
 * Runs a classification model through PaddleHelper.Cls_ModelPredict and turns its one prediction
 * into a NetResult holding a single DefectDetail that covers the whole image. The call fills a
 * score, a class number and a NUL-terminated name buffer; a configured ShowName for that class
 * number replaces the returned name. A failed call is logged and returns null, which
 * PaddleToolWrap passes back to its caller.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Calnoren.Device.Paddle
{
    public class PaddleTool_Classification : PaddleToolBase
    {
        public override NetResult Run(byte[] imgData, int width, int height, int channel)
        {
            NetResult result = new NetResult();
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // One-element arrays serve as ref targets; className is passed by its first element,
            // so the call gets the start of the 200-byte buffer.
            float[] score = new float[1];
            int[] c = new int[1];
            Byte[] className = new Byte[200];
            bool success = PaddleHelper.Cls_ModelPredict(modelHandle, imgData, width,
                height, channel, ref score[0], ref className[0], ref c[0]);
            if (!success)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{NetName} GPU:{GPUNum}执行Cls检测异常。");
                return null;
            }
            else
            {
                stopwatch.Stop();
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{NetName} GPU:{GPUNum}实际网络检测耗时{stopwatch.ElapsedMilliseconds}ms");
                stopwatch.Restart();
                DefectDetail detail = new DefectDetail();
                // Decoded with the system default code page and cut at the first NUL, so unused
                // buffer bytes are dropped.
                detail.ClassName = Encoding.Default.GetString(className, 0, className.Length).Split('\0')[0];
                detail.ClassNo = c[0];
                {
                    // A blank or missing ShowName keeps the name the model returned.
                    var name = defectList.FirstOrDefault(u => u.ClassNo == detail.ClassNo)?.ShowName;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        detail.ClassName = name;
                    }
                }
                detail.Probability = score[0];
                // The rectangle spans the full image from (0,0) to width and height, since
                // classification gives no location.
                detail.Rect = new PointRectangle(0, 0, width, height);
                detail.Points = new List<PointF>(detail.Rect.GetPoints());
                result.DetectDetails.Add(detail);
                stopwatch.Stop();
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{NetName} GPU:{GPUNum}实际网络检测后处理耗时{stopwatch.ElapsedMilliseconds}ms");
                return result;
            }

        }
    }
}
