/*
 * Saves inspection images into folders chosen from the save options and the defects found, and
 * runs a post-processing step that can rewrite the defects before the result is final.
 * SaveDetectImage builds a date folder under the image folder and splits it into OK, NG,
 * defect-type and extra folders. In each folder it writes the original image, a grey mask of the
 * defects and an overlay image, then releases the Halcon images. RunOriginImageAfterHandle first
 * merges overlapping defects of the same class if asked. It then flattens the remaining non-OK
 * defects into name and point lists, optionally logs them to a daily CSV, and runs a Halcon
 * procedure on the original image. The procedure's flat output tuples refer to defects by their
 * position in that flattened list; they are decoded and applied, and each DetectResult then
 * recomputes its result.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;
using HalconDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        /// <summary>
        /// 保存检测结果图像。
        /// </summary>
        private void SaveDetectImage(IImageSet originImgSet, List<DetectResult> detectResults, List<IShapeElement> defectsDisplayList, string fileName, bool isDisposeImage = false, DefectImageSaveOption saveOption = null, string extraFolder = "", bool savestate2 = false, List<string> imagePath = null)
        {
            try
            {
                // With no image folder configured nothing is written, but the images are still
                // released after this block.
                if (!string.IsNullOrWhiteSpace(IConfig.ImageFolder))
                {
                    List<string> pathList = new List<string>();

                    // The base folder is named by today's date in yyyyMMdd form under ImageFolder,
                    // so each day's images share one folder.
                    string path = Path.Combine(IConfig.ImageFolder, DateTime.Now.ToString("yyyyMMdd"));

                    if (saveOption == null)
                    {
                        // The set's own ImageSaveOption is used only when the caller passes none;
                        // the `as` cast yields null if it is another option type.
                        saveOption = originImgSet.ImageSaveOption as DefectImageSaveOption;
                    }

                    if (!string.IsNullOrWhiteSpace(saveOption.ImageSaveSubDirectory))
                    {
                        path = Path.Combine(path, saveOption.ImageSaveSubDirectory);
                    }

                    // An empty description list is what the code treats as an OK image in every
                    // folder decision below.
                    List<string> DefectDescList = StaticHelper.GetDefectDescList(detectResults);

                    // Only defects that are neither abandoned nor OK go into this list, and it
                    // alone decides whether the mask and overlay images are drawn.
                    List<DefectDetail> defectsInImage = detectResults.SelectMany(u => u.NetResults.SelectMany(n => n.DetectDetails)).Where(m => !m.IsAbandoned && m.FinalResult != ResultState.OK).ToList();           
                    if (!string.IsNullOrWhiteSpace(saveOption.AddtionalSaveType))
                    {
                        // AddtionalSaveType is a comma-separated list. For example, "NG,X" on an
                        // image whose only description is "X" first turns path into ...\NG, then
                        // adds ...\NG\X, giving two target folders.
                        List<string> types = saveOption.AddtionalSaveType.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                        // OK and NG are matched ignoring case, but defect-type entries must match
                        // a description exactly through Contains.
                        if (types.Any(u => u.ToUpper() == "OK") && DefectDescList.Count == 0)
                        {
                            // Because path itself is reassigned here, any type folders and the
                            // later fallback nest under this OK or NG folder.
                            path = Path.Combine(path, "OK");
                            pathList.Add(path);
                        }
                        if (types.Any(u => u.ToUpper() == "NG") && DefectDescList.Count > 0)
                        {
                            path = Path.Combine(path, "NG");
                            pathList.Add(path);
                        }

                        foreach (var item in types)
                        {
                            // Entries other than OK and NG are only used when the image actually
                            // contains that defect description.
                            if (item.ToUpper() != "OK" && item.ToUpper() != "NG" && DefectDescList.Contains(item))
                            {
                                var path3 = Path.Combine(path, item);
                                pathList.Add(path3);
                            }
                        }

                        // With additional types configured and none matching this image, nothing
                        // is saved.
                        if (pathList.Count == 0)
                        {
                            ReleaseImages();
                            return;
                        }
                    }

                    // This discards any folders picked above but keeps path, which may already end
                    // in OK or NG. A defective image with descriptions A and B gets two folders,
                    // and a full copy of the images in each.
                    if (saveOption.IsCategoryByDefectType)
                    {
                        pathList.Clear();
                        if (DefectDescList.Count == 0)
                        {
                            path = Path.Combine(path, "OK");
                            pathList.Add(path);
                        }
                        else
                        {
                            DefectDescList.ForEach(d =>
                            {
                                string p = Path.Combine(path, d);
                                pathList.Add(p);
                            });
                        }
                    }

                    // Used when neither option picked a folder, so at least one target always
                    // exists at this point.
                    if (pathList.Count == 0)
                    {
                        pathList.Add(path);
                    }

                    if (!string.IsNullOrWhiteSpace(extraFolder))
                    {
                        // The extra folder becomes a leaf under every chosen folder, not a sibling
                        // of them.
                        pathList = pathList.Select(p => Path.Combine(p, extraFolder)).ToList();
                    }

                    // Every requested image is written once for each folder, so duplicates across
                    // folders are expected.
                    pathList.ForEach(p =>
                    {
                        if (!Directory.Exists(p))
                        {
                            Directory.CreateDirectory(p);
                        }

                        if (saveOption.IsSaveOriginImage)
                        {
                            // The path reported to the caller is rebuilt from the file name and
                            // the extension that ImageFormatPostDict maps for the chosen format.
                            originImgSet.SaveImage(p, null, fileName, saveOption.ImageFormat, false);
                            if (imagePath != null)
                            {
                                imagePath.Add(Path.Combine(p, fileName + "." + ImageSet.ImageFormatPostDict[saveOption.ImageFormat]));
                            }
                        }

                        Bitmap originBitmap = null;
                        // The display bitmap is fetched only when a derived image is wanted and at
                        // least one defect remains.
                        if ((saveOption.IsSaveDefectImage || saveOption.IsSaveImageWithDefects) && defectsInImage.Count > 0)
                        {
                            originBitmap = originImgSet.GetDisplayImage();
                            if (saveOption.IsSaveDefectImage && defectsInImage.Count > 0)
                            {
                                using Bitmap bitmap2 = new Bitmap(originBitmap.Width, originBitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                using (Graphics g = Graphics.FromImage(bitmap2))
                                {
                                    // The mask starts white and each defect is filled with grey
                                    // level ClassNo. ClassNo must lie in 0 to 255, or
                                    // Color.FromArgb throws and the catch below logs it.
                                    g.Clear(Color.White);
                                    defectsInImage.ForEach(d =>
                                    {
                                        PointF[] points = null;
                                        // The contour polygon is used when present; otherwise the
                                        // rectangle's corner points are filled.
                                        if (d.Points.Count > 0)
                                        {
                                            points = d.Points.ToArray();
                                        }
                                        else
                                        {
                                            points = d.Rect.GetPoints();
                                        }
                                        using Brush brush = new SolidBrush(Color.FromArgb(d.ClassNo, d.ClassNo, d.ClassNo));
                                        g.FillPolygon(brush, points);
                                    });
                                }

                                using HImage rgbImage = HalconHelper.ConvertRGBImageToHImage(bitmap2);
                                // Red, green and blue are equal, so one channel holds the whole
                                // mask and is written as a single-channel _Defects.jpg.
                                HImage h = rgbImage.AccessChannel(1);

                                h.WriteImage("jpeg", 0, Path.Combine(p, fileName + "_Defects.jpg"));
                                h.Dispose(); h = null;
                                if (imagePath != null)
                                {
                                    imagePath.Add(Path.Combine(p, fileName + "_Defects.jpg"));
                                }
                            }

                            if (saveOption.IsSaveImageWithDefects && defectsInImage.Count > 0)
                            {
                                // The overlay copies the display image and draws
                                // defectsDisplayList on it, although whether it is drawn at all
                                // depends on defectsInImage.
                                Bitmap bitmap3 = new Bitmap(originBitmap.Width, originBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                                using (Graphics g = Graphics.FromImage(bitmap3))
                                {
                                    g.DrawImage(originBitmap, new Point(0, 0));
                                    defectsDisplayList.ForEach(d =>
                                    {
                                        d.Draw(g);
                                    });
                                }
                                bitmap3.Save(Path.Combine(p, fileName + "_Fit.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);

                                bitmap3?.Dispose(); bitmap3 = null;
                                if (imagePath != null)
                                {
                                    imagePath.Add(Path.Combine(p, fileName + "_Fit.jpg"));
                                }
                            }
                        }
                    });
                }

                // This runs even when no image folder is configured.
                ReleaseImages();
            }
            catch (Exception ex)
            {
                // Errors from folder creation or image writing end the whole save; the file name
                // in the log identifies which image failed.
                LogAsync(DateTime.Now, LogLevel.Exception, fileName + "保存异常：" + ExceptionHelper.GetExceptionMessage(ex));

            }

            // The main image and the set itself are only disposed when the caller asks.
            void ReleaseImages()
            {
                // The secondary Halcon image is released on every path that reaches here; the rest
                // depends on isDisposeImage.
                originImgSet.DisposeHImage_2();
                if (isDisposeImage)
                {
                    originImgSet.HImage?.Dispose();
                    originImgSet.HImage = null;
                    ((IDisposable)originImgSet).Dispose();
                }
            }
        }

        /// <summary>
        /// 原图后处理。
        /// </summary>
        /// <param name="isOutputHandleParams">是否输出后处理参数到csv。</param>
        /// <param name="isOutputError">是否输出后处理脚本Error结果。</param>
        private async Task RunOriginImageAfterHandle(HImage originImage, string toolPath, List<DetectResult> detectResults, List<CropMatrix> cropParams, string prefix, string pid, string detectName, bool isOutputHandleParams, bool isOutputError, bool isOutputAttach, bool ISSfHandlestate)
        {
            // The work runs on the Factory scheduler, and awaiting it means the caller resumes
            // only after all defect updates are done.
            await Factory.StartNew(() =>
            {
                List<string> defectNames = new List<string>();
                List<double> defectPoints = new List<double>();
                // 记录后处理脚本的顺序
                List<DefectDetail> details = new List<DefectDetail>();
                // Within each class, every pair i < j is compared once, so four defects of one
                // class give six comparisons, which sum counts.
                if (ISSfHandlestate)
                {
                    // 记录比较过的缺陷组合数
                    int sum=0;
                    DateTime startTime = DateTime.Now;
                    // Only non-abandoned, non-OK defects take part in the merge.
                    List<DefectDetail> nonOkDetails = new List<DefectDetail>();
                    detectResults.ForEach(n =>
                    {
                        n.NetResults.SelectMany(u => u.DetectDetails.Where(a => !a.IsAbandoned)).ToList().ForEach(d => {
                            if (d.FinalResult == ResultState.OK)
                                return;
                            nonOkDetails.Add(d);
                        });
                    });
                    //按类型分组
                    Dictionary<string, List<DefectDetail>> dict = nonOkDetails.GroupBy(u=>u.ClassName).ToDictionary(u => u.Key, u => u.ToList());
                    foreach (KeyValuePair<string, List<DefectDetail>> keyValuePairs in dict)
                    {
                        List<DefectDetail> sameClassDetails = keyValuePairs.Value;
                        for (int i = 0; i < sameClassDetails.Count; i++)
                        {
                            for (int j = i + 1; j < sameClassDetails.Count; j++)
                            {
                                sum++;
                                try
                                {
                                    HObject ho_ContRight = null;
                                    HObject ho_ContLeft = null;
                                    HObject ho_Union = null;
                                    // Halcon takes rows then columns, so Y is passed as rows and X
                                    // as columns; each filled region is built from the closed
                                    // polygon.
                                    HOperatorSet.GenContourPolygonXld(out HObject ho_ContourPolygon, new HTuple(sameClassDetails[i].Points.Select(x => x.Y).ToArray()), new HTuple(sameClassDetails[i].Points.Select(x => x.X).ToArray()));
                                    HOperatorSet.CloseContoursXld(ho_ContourPolygon, out HObject ho_ContourPolygon1);
                                    HOperatorSet.GenRegionContourXld(ho_ContourPolygon1, out ho_ContRight, "filled");
                                    HOperatorSet.GenContourPolygonXld(out HObject ho_ContourPolygonLeft, new HTuple(sameClassDetails[j].Points.Select(x => x.Y).ToArray()), new HTuple(sameClassDetails[j].Points.Select(x => x.X).ToArray()));
                                    HOperatorSet.CloseContoursXld(ho_ContourPolygonLeft, out HObject ho_ContourPolygon2);
                                    HOperatorSet.GenRegionContourXld(ho_ContourPolygon2, out ho_ContLeft, "filled");
                                    HOperatorSet.Intersection(ho_ContRight, ho_ContLeft, out HObject ho_Intersection);
                                    HOperatorSet.AreaCenter(ho_Intersection, out HTuple hv_Area1, out _, out _);
                                    // If the two filled regions share a positive area, defect j
                                    // takes the border of their union and defect i is abandoned.
                                    // Because j keeps the merged shape, later pairs compare
                                    // against the grown region, and an abandoned i is still
                                    // compared with later defects.
                                    if (hv_Area1.TupleLength() > 0 && hv_Area1.D > 0)
                                    {
                                        HOperatorSet.Union2(ho_ContRight, ho_ContLeft, out ho_Union);
                                        HOperatorSet.GenContourRegionXld(ho_Union, out HObject ho_Contours, "border");
                                        HOperatorSet.GetContourXld(ho_Contours, out HTuple hv_Row, out HTuple hv_Column);
                                        sameClassDetails[j].Points.Clear();
                                        for (int k = 0; k < hv_Row.DArr.Length; k++)
                                        {
                                            // Columns and rows are turned back into X and Y so the
                                            // points match the rest of the model.
                                            sameClassDetails[j].Points.Add(new PointF((float)hv_Column.DArr[k], (float)hv_Row.DArr[k]));
                                        }
                                        sameClassDetails[i].IsAbandoned = true;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // A failed pair is logged with its counter, and the loop
                                    // continues with the next pair.
                                    LogAsync(DateTime.Now, LogLevel.Assist, sum.ToString()+ "   "+ex.ToString());
                                }
                            }
                        }
                    }
                    LogAsync(DateTime.Now, LogLevel.Information, $"{prefix}后处理软件过滤完成{sum},耗时{(DateTime.Now-startTime).TotalMilliseconds.ToString()}ms");
                }


                // This check comes after the merge, so merges stay applied even when the script is
                // skipped; SetResult is not called on this path.
                if (detectResults.All(u => u.ResultState == ResultState.OK))
                {
                    LogAsync(DateTime.Now, LogLevel.Detail, prefix + "检测结果OK，不需要执行原图后处理");
                    return;
                }

                // The order built here defines the indices the script uses: index k in its
                // results, points and attach outputs means details[k]. Names and points are added
                // in that same order.
                detectResults.ForEach(n =>
                {
                    n.NetResults.SelectMany(u => u.DetectDetails.Where(a => !a.IsAbandoned)).ToList().ForEach(d =>
                    {
                        if (d.FinalResult == ResultState.OK)
                            return;
                        details.Add(d);
                        defectNames.Add(d.ClassName);
                        defectPoints.AddRange(GetDefectPointsForHalconInput(d, null));
                    });
                });

                if (isOutputHandleParams)
                {
                    // One CSV row holds the time, pid and detect name, then all defect names, then
                    // all points to two decimals; a new file starts each day with the
                    // AfterHandle_Head header.
                    string s = $"{DateTime.Now.ToString("HH:mm:ss.fff")},{pid},{detectName},";
                    s += String.Join(",", defectNames) + ",";
                    s += String.Join(",", defectPoints.Select(u => u.ToString("f2")));

                    CSVHelper.CSVOutputAsync("原图后处理参数汇总_" + DateTime.Now.ToString("yyyyMMdd") + ".csv", s, AfterHandle_Head);
                }

                // Without a tool path only the CSV is written, and the defects keep their states.
                if (string.IsNullOrWhiteSpace(toolPath))
                    return;

                LogAsync(DateTime.Now, LogLevel.Information, prefix + "汇总后处理脚本执行开始");
                // The procedure gets the defect names, their points and the original image; the
                // error and attach outputs are requested only when enabled.
                var tool = HalconToolCollection[toolPath].GetCurrentTool(null);

                var inputParams = new Dictionary<string, HTuple>() { { "INPUT_Defect_Names", defectNames.ToArray() }, { "INPUT_Defect_Points", defectPoints.ToArray() } };
                var outputList = new List<string>() { "OUTPUT_Flag", "OUTPUT_Results", "OUTPUT_Points" };
                if (isOutputError)
                {
                    outputList.Add("OUTPUT_Error");
                }
                if (isOutputAttach)
                {
                    outputList.Add("OUTPUT_Attach");
                }

                var result = tool.RunProcedure(
                    inputParams,
                    new Dictionary<string, HObject>() { { "INPUT_Image", originImage } },
                    outputList,
                    null);

                // Item1 reports success, Item2 holds the named outputs and Item4 the message
                // logged on failure; no defect is changed on failure.
                if (!result.Item1)
                {
                    LogAsync(DateTime.Now, LogLevel.Exception, prefix + "汇总原图后处理异常：" + result.Item4);
                    return;
                }

                var flag = result.Item2["OUTPUT_Flag"].I;
                // Any flag other than 1 stops here, and the error text is appended only when
                // OUTPUT_Error was requested.
                if (flag != 1)
                {
                    LogAsync(DateTime.Now, LogLevel.Exception, $"{prefix}汇总原图后处理失败，反馈{flag}。{(isOutputError ? result.Item2["OUTPUT_Error"].S : "")}");
                    return;
                }
                List<ScriptResult> ScriptResults = new List<ScriptResult>();
                var results = result.Item2["OUTPUT_Results"];
                // OUTPUT_Results is a flat list of triples (defect index, status, name). Trailing
                // values that do not fill a triple are ignored: a length of 7 yields triples at 0
                // and 3.
                for (int i = 0; i < results.Length - 2; i += 3)
                {
                    var scriptResult = new ScriptResult();
                    scriptResult.DefectIndex = results[i].I;
                    scriptResult.ResultStatus = results[i + 1].I;
                    scriptResult.ResultName = results[i + 2].S;

                    // 根据缺陷名称返回值，是否存在下划线 '_' 判断是否为面积比例
                    if (results[i + 2].S.Contains('_'))
                    {
                        var nameTempArray = results[i + 2].S.Split('_');
                        scriptResult.ResultName = nameTempArray[0];
                        double area=0;
                        try
                        {
                            area= Convert.ToDouble(nameTempArray[1]);
                        }
                        catch (Exception e)
                        {
                            area = 0;
                        }
                        scriptResult.AreaInActual = area;
                    }

                    ScriptResults.Add(scriptResult);
                }

                Dictionary<int, string> AttachInfo = new Dictionary<int, string>();
                if (isOutputAttach)
                {
                    var attachInfo = result.Item2["OUTPUT_Attach"];
                    // OUTPUT_Attach holds pairs of (defect index, text); a later pair for the same
                    // index overwrites the earlier one.
                    for (int i = 0; i < attachInfo.Length - 1; i += 2)
                    {
                        AttachInfo[attachInfo[i].I] = attachInfo[i + 1].S;
                    }
                }

                var pointsResult = HalconHelper.HTupleToDouble(result.Item2["OUTPUT_Points"]);
                LogAsync(DateTime.Now, LogLevel.Detail, $"{prefix}后处理输出：Results：{string.Join(",", ScriptResults.Select(u => u.GetDisplayText()))}" +
                    $"；点位信息：{string.Join(",", pointsResult.Select(u => u.ToString("f2")))}" +
                    $"；附加信息：{string.Join(",", AttachInfo.Select(u => $"{u.Key}:{u.Value}"))}");

                int defectIndexTemp = -1;
                List<double> pointsTempList = new List<double>();
                List<ScriptPointsResult> pointResults = new List<ScriptPointsResult>();
                // OUTPUT_Points is a stream of groups, each a defect index followed by x, y values
                // and ended by -999. For example, 2, 10, 20, 30, 40, -999 gives defect 2 the
                // points (10,20) and (30,40); an odd trailing value is dropped.
                for (int i = 0; i < pointsResult.Count; i++)
                {
                    if (pointsResult[i] == -999)
                    {
                        ScriptPointsResult scriptPointsResult = new ScriptPointsResult();
                        scriptPointsResult.DefectIndex = defectIndexTemp;
                        scriptPointsResult.Points = new List<PointF>();
                        for (int j = 0; j < pointsTempList.Count - 1; j += 2)
                        {
                            scriptPointsResult.Points.Add(new PointF((float)pointsTempList[j], (float)pointsTempList[j + 1]));
                        }

                        pointResults.Add(scriptPointsResult);

                        defectIndexTemp = -1;
                        pointsTempList.Clear();
                    }
                    else
                    {
                        if (defectIndexTemp == -1)
                        {
                            defectIndexTemp = (int)pointsResult[i];
                        }
                        else
                        {
                            pointsTempList.Add(pointsResult[i]);
                        }
                    }
                }

                // A last group without a closing -999 is still kept when it has an index and at
                // least one coordinate pair.
                if (defectIndexTemp > -1 && pointsTempList.Count > 1)
                {
                    ScriptPointsResult pr = new ScriptPointsResult();
                    pr.DefectIndex = defectIndexTemp;
                    pr.Points = new List<PointF>();
                    for (int j = 0; j < pointsTempList.Count - 1; j += 2)
                    {
                        pr.Points.Add(new PointF((float)pointsTempList[j], (float)pointsTempList[j + 1]));
                    }

                    pointResults.Add(pr);
                }

                ScriptResults.ForEach(s =>
                {
                    // Only the upper bound is checked; an index past the list is logged and
                    // skipped.
                    if (details.Count > s.DefectIndex)
                    {
                        var defectDetail = details[s.DefectIndex];

                        var log = defectDetail.GetDescription();
                        // Status 1 makes the defect OK, -1 makes it NA and -2 abandons it. Any
                        // other status leaves the state alone, but the name and area below are
                        // still applied.
                        switch (s.ResultStatus)
                        {
                            case 1:
                                defectDetail.FinalResult = ResultState.OK;
                                break;
                            case -1:
                                defectDetail.FinalResult = ResultState.NA;
                                break;
                            case -2:
                                defectDetail.IsAbandoned = true;
                                break;
                        }

                        if (!string.IsNullOrWhiteSpace(s.ResultName))
                        {
                            defectDetail.ClassName = s.ResultName;
                        }

                        // 后处理脚本计算的实际面积 
                        if (s.AreaInActual!=0)
                        {
                            defectDetail.AreaInActual = s.AreaInActual;
                        }

                        LogAsync(DateTime.Now, LogLevel.Detail, $"缺陷{defectDetail.Id} {log} 更新为{defectDetail.GetDescription()}");
                    }
                    else
                    {
                        LogAsync(DateTime.Now, LogLevel.Exception, $"后处理脚本结果变更输出缺陷索引{s.DefectIndex}超出缺陷队列长度");
                    }
                });

                pointResults.ForEach(s =>
                {
                    if (details.Count > s.DefectIndex)
                    {
                        var defectDetail = details[s.DefectIndex];

                        var log = defectDetail.Rect.GetDisplayText();
                        // The script's points are copied into a new list, and the rectangle is
                        // recomputed from them so the two stay consistent.
                        defectDetail.Points = new List<PointF>(s.Points);
                        defectDetail.RefreshRectByPoints();

                        LogAsync(DateTime.Now, LogLevel.Detail, $"缺陷{defectDetail.Id} {defectDetail.ClassName}{log} 更新为{defectDetail.Rect.GetDisplayText()}");
                    }
                    else
                    {
                        LogAsync(DateTime.Now, LogLevel.Exception, $"后处理脚本点位变更输出缺陷索引{s.DefectIndex}超出缺陷队列长度");
                    }
                });

                // The attach text replaces whatever the defect held, for each index in range.
                AttachInfo.ToList().ForEach(s =>
                {
                    if (details.Count > s.Key)
                    {
                        var defectDetail = details[s.Key];
                        defectDetail.AttachInfo = s.Value;

                        LogAsync(DateTime.Now, LogLevel.Detail, $"缺陷{defectDetail.Id} {defectDetail.ClassName}附加信息{defectDetail.AttachInfo}");
                    }
                    else
                    {
                        LogAsync(DateTime.Now, LogLevel.Exception, $"后处理脚本附加信息输出缺陷索引{s.Key}超出缺陷队列长度");
                    }
                });

                // Each DetectResult recomputes its overall state from the updated defects. This is
                // reached only when the script ran and returned flag 1.
                detectResults.ForEach(d => d.SetResult());
            });
        }
    }
}
