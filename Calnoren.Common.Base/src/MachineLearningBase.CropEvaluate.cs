/*
 * Two detection helpers for cropped images. RunCropImageEvaluate runs DetectWithImageSet on a
 * Factory task and times it. When the confirm setting allows, it sleeps for a randomized extra
 * wait, then adds the results to a ConcurrentBag that the caller shares.
 * SaveCropImageAndRecordAsync builds a text overlay and defect shapes for one result, then
 * displays and saves the image under one name. It also appends one CSV row per net result, or one
 * per detail, to a daily file.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;
using HalconDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Base;

public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
{
    private async Task RunCropImageEvaluate(ConcurrentBag<DetectResult> detectResults, IImageSet originImageSet, MLImageSet cropImageSet, CropMatrix cropMatrix, NetExecuteSetting set, AutoWaitConfirm timeoutConfirm, string detectName = "", string extraFolder = "", List<string> imagepath = null)
    {
        await Factory.StartNew(() =>
        {
            //设置停留时间
            set.WaitTime = timeoutConfirm;

            //获取执行深度学习识别的结果
            var arranged = new List<DetectResult>();
            var sw = Stopwatch.StartNew();
            DetectWithImageSet(originImageSet, cropImageSet, cropMatrix, set, detectName, arranged, timeoutConfirm, extraFolder, imagepath);
            var dur = (int)sw.ElapsedMilliseconds;

            // Pads only when the feature is enabled and execution took longer than DefectTime; in
            // every other case (also without a timeoutConfirm, as from Run) the wait is zero.
            if (timeoutConfirm?.IsEnabled == true && dur > timeoutConfirm.DefectTime)
            {
                // Example: the run took 120 ms and the random value between DefectTimeMin and
                // DefectTimeMax is 250, so dur becomes 130 and that much is slept. A random value
                // below the run time gives a negative dur, so nothing is slept.
                dur = RandomHelper.GetRandomInt(timeoutConfirm.DefectTimeMin, timeoutConfirm.DefectTimeMax) - dur;
            }
            else
            {
                dur = 0;
            }

            //检测算法执行是否已超过最小规定的时间，如果不足则等待
            if (set.WaitTime?.IsEnabled == true)
            {
                if (dur > 0)
                {
                    Thread.Sleep(dur);
                }

                // By this point dur holds the computed wait, not the measured run time.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name} {detectName} 执行耗时: {dur}ms");
                if (dur > set.WaitTime.TimeoutWaring)
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name} {detectName} 执行是否超时: {dur > set.WaitTime.TimeoutWaring}");
                }
            }

            //整理并保存结果

            arranged.ForEach(detectResults.Add);
        });
    }

    private async Task SaveCropImageAndRecordAsync(NetExecuteSetting set, DetectResult detectResult, IImageSet imageSet, List<IShapeElement> eleList, string errorMsg, string extraFolder = "", List<string> imagepath = null!)
    {
        await Task.Run(() =>
        {
            var sw = new Stopwatch();
            sw.Start();
            var pid = imageSet.PID;
            var displayImage = imageSet.GetDisplayImage();

            //文本元素
            var fontSize = (int)(displayImage.Width * _fontSizeRatio);
            // The font has a floor of 15. For example, if the width times the ratio gives 10, 15
            // is used instead.
            if (fontSize <= 15)
            {
                fontSize = 15;
            }

            // The margin is 3% of the image width, so a 2000 px wide image gives 60.
            var margin = (int)(displayImage.Width * 0.03);
            var selectedFontColor = EnumHelper.GetEnumSelectedFontColor(detectResult.ResultState);
            var txt = new TextDisplay($"{pid} {detectResult.ResultState}", margin, margin, fontSize, selectedFontColor[0], selectedFontColor[1]);
            if (!string.IsNullOrWhiteSpace(detectResult.Barcode))
            {
                txt.AddText(detectResult.Barcode, selectedFontColor[0], selectedFontColor[1]);
            }

            var isMessageEmpty = true;
            detectResult.Specs.ForEach(s =>
            {
                if (!s.IsEnabled)
                {
                    return;
                }

                // Any enabled spec clears the flag, even one whose display setting hides it. So
                // errorMsg is shown only when no spec is enabled.
                isMessageEmpty = false;

                var ssd = IConfig.SpecDisplaySettings.FirstOrDefault(u => u.SpecCode == s.Code);
                if (ssd != null)
                {
                    var content = $"\t{s.Code} {s.GetMeasureValueStr(4)} {s.GetMeasureResultStr()}";
                    // Any result that is not exactly true, including null if the type allows it,
                    // takes the NG branch.
                    if (s.MeasureResult == true)
                    {
                        if (ssd.IsShowWhenOK)
                        {
                            txt.AddText(content, Color.Lime, Color.Transparent);
                        }
                    }
                    else
                    {
                        if (ssd.IsShowWhenNG)
                        {
                            txt.AddText(content, Color.White, Color.Red);
                        }
                    }
                }
            });

            if (isMessageEmpty && !string.IsNullOrWhiteSpace(errorMsg))
            {
                //图片加入执行结果
                txt.AddText(errorMsg, Color.White, Color.Red);
            }

            eleList.Add(txt);

            //生成缺陷元素
            var option = IConfig.DefectDisplayOptionCollection.FirstOrDefault(u => u.DetectionId == set.Id);
            // With no option configured for this detection, the default options are used.
            if (option == null)
            {
                option = new DefectDisplayOptionWithDetection();
            }
            // A font size of zero or less in the option falls back to the size computed for the
            // text overlay.
            if (option.FontSize <= 0)
            {
                option.FontSize = fontSize;
            }
            // Abandoned details are left out of the display. The CSV below still writes them with
            // their IsAbandoned flag.
            var dfs = detectResult.NetResults.SelectMany(u => u.DetectDetails.Where(a => a.IsAbandoned == false)).ToList();
            var fs = GenerateDefectsDisplay(dfs, fontSize, option);
            eleList.AddRange(fs);

            //保存图片和缺陷记录
            var rs = detectResult.ResultState.ToString();
            // Example: PID "P1", detection "Top", image Id 3, prefix "A" and state OK give
            // "P1_Top_3_A_OK". An empty PID drops the leading "P1_". This line needs imageSet to
            // be an MLImageSet.
            var saveName = $"{(string.IsNullOrWhiteSpace(pid) ? "" : pid + "_")}{detectResult.DetectionName}_{imageSet.Id}" +
                    $"_{(imageSet as MLImageSet).Prefix}_{rs}";

            // The display and the saved file use the same saveName, so each shown image matches
            // its file on disk.
            DetectionDisplay(set.Id, new List<DetectResult> { detectResult }, imageSet.Id, displayImage, new List<string> { imageSet.PID }, eleList, saveName);
            SaveDetectImage(imageSet, new List<DetectResult> { detectResult }, fs, saveName, true, null, extraFolder, false, imagepath);

            //保存表格

            const string Single_Row_Content = "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},"
                      + "{11},{12},{13},{14},{15},{16},{17},{18},{19},{20}";
            // The date in the name starts a new CSV file each day.
            var csvpartfilename = Name + "_DetectionRecord_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
            detectResult.ActionForAllNetResults(n =>
            {
                if (n.DetectDetails.Count == 0)
                {
                    // A net with no details still writes one row, with empty defect fields and OK
                    // in both result columns. Every row fills all 21 placeholders.
                    var defectInfo = string.Format(Single_Row_Content, n.DetectTime.ToString("HH:mm:ss.fff"),
                         pid, "", "", "", detectResult.DetectionName, n.IsAbandoned, n.NetName, set.ImageIndex,
                         "OK", "OK", "", "", "", "", "", "", "", "", "", "");
                    CSVHelper.CSVOutputAsync(csvpartfilename, defectInfo, Part_CSV_Head);
                }
                else
                {
                    n.DetectDetails.ForEach(d =>
                    {
                        // Width and height are converted from the rectangle's size through
                        // PixelSize and written with four decimals.
                        var defectInfo = string.Format(Single_Row_Content, n.DetectTime.ToString("HH:mm:ss.fff"),
                        pid, d.Id, string.Join("|", d.ParentIds), d.Remark, detectResult.DetectionName,
                        d.IsAbandoned, n.NetName, set.ImageIndex, d.FinalResult, d.DetectResult, d.ClassName,
                        (d.Rect.Width * d.PixelSize).ToString("f4"),
                        (d.Rect.Height * d.PixelSize).ToString("f4"),
                        d.Probability, d.Uncertainty, d.Area, d.AreaInCrop, d.AreaInActual.ToString("f4"), d.Rect.X.ToString("f4"), d.Rect.Y.ToString("f4"));
                        CSVHelper.CSVOutputAsync(csvpartfilename, defectInfo, Part_CSV_Head);
                    });
                }
            });

            sw.Stop();
            // The elapsed time covers the overlay, display, image save and the queuing of the CSV
            // writes.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"显示输出/图片保存/CSV保存，耗时：{sw.ElapsedMilliseconds}ms");
        });
    }
}
