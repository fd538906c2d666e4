/*
 * Runs one detection item on one image through up to four stages in a fixed order. First comes an
 * optional Halcon preprocessing script that gates the image, measures specs, may replace the image
 * and may report defects; then the configured networks run in parallel; then an optional Halcon
 * post-processing script can re-grade defects; last comes an optional second-level detection on
 * another device. Each stage runs only after the previous one set its done flag, and a timeout
 * between stages returns without recording anything. Finished results go into the caller's list
 * and to SaveCropImageAndRecordAsync, and exceptions are only logged.
 */
using Autofac;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Helper;
using Calnoren.Common.Helper;
using HalconDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Drawing;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        /// <summary>
        /// Resets the tool registered under toolName with the None entrance; an unknown name is
        /// ignored, so callers need not check that the tool exists.
        /// </summary>
        public void ResetHalconTool(string toolName)
        {
            if (HalconToolCollection.ContainsKey(toolName))
            {
                HalconToolCollection[toolName].Reset(ResetHalconToolentrance.None);
            }
        }

        /// <summary>
        /// 循环执行版本，检测图像
        /// </summary>
        public abstract void CheckImage();

        /// <summary>
        /// 循环执行版本，检测图像,带超时控制
        /// </summary>
        public abstract void CheckImageWithTimeout();



        /// <summary>
        /// 切图检测
        /// </summary>
        public virtual void DetectWithImageSet(IImageSet imageSet, MLImageSet cropImageSet, CropMatrix cropMatrix, NetExecuteSetting set, string detectName, List<DetectResult> detectResults, AutoWaitConfirm timeoutConfirm, string extraFolder, List<string> imagepath)
        {
            // pid starts as the crop's Id and is used only as a log label; it is declared outside
            // the try so the catch block can still name the image.
            string pid = cropImageSet.Id;
            try
            {
                // An empty or whitespace detectName falls back to the setting's own name, which is
                // then used for the result, the UID key and the log lines.
                if (string.IsNullOrWhiteSpace(detectName))
                {
                    detectName = set.Name;
                }

                // exceptionMessage keeps only the first failure reason: later stages fill it only
                // while it is still blank, and it is finally passed to
                // SaveCropImageAndRecordAsync.
                string exceptionMessage = "";
                // Set here so the time is defined even when preprocessing is skipped; a successful
                // script run overwrites it.
                cropImageSet.PreTreatedTime = DateTime.Now;

                ///切图检测
                //完整图：设备不做切图处理，直接进行预处理切图
                var detectResult = new DetectResult()
                {
                    DetectionName = detectName,
                    PID = cropImageSet.PID,
                    ImageIndex = cropImageSet.ImageIndex,
                    Id = UIDGenerator.Instance.GetUIDWithKey(KEY_DETECTION, detectName, true),
                };
                detectResult.InitialOperationFlag(false);
                // Collects indicator shapes from preprocessing and only reaches
                // SaveCropImageAndRecordAsync; it stays empty if preprocessing is skipped or
                // fails.
                var specResultList = new List<IShapeElement>();
                var sw = new Stopwatch();

                // total sums the stopwatch time of each stage; time between a Stop and the next
                // Restart, such as the logging and timeout checks, is not counted.
                var total = 0;
                // When the image's PID differs from its Id, both are shown: Id "A" with PID "B"
                // gives "A_B", and the detection Id and image prefix are then wrapped around it.
                if (cropImageSet.PID != cropImageSet.Id)
                {
                    pid = $"{pid}_{cropImageSet.PID}";
                }

                pid = $"{detectResult.Id}检测{pid}_图片{cropImageSet.Prefix}";

                //切图检测任务： 
                if (timeoutConfirm?.IsTimeout ?? false)
                {
                    // A null timeoutConfirm counts as not timed out; on timeout nothing is added
                    // to detectResults and nothing is saved.
                    return;
                }

                sw.Start();

                #region 预处理
                // Without a preprocessing script the image passes straight through, so network
                // detection is not gated by any spec or flag.
                if (string.IsNullOrWhiteSpace(set.HalconAlgorithemPath_Pre))
                {
                    cropImageSet.PreTreatedFlag = true;
                }
                else
                {
                    LogAsync(DateTime.Now, LogLevel.Information, $"{pid}预处理开始");

                    // Spec definitions are loaded before the script runs so that FillSpecResults
                    // can later pair them with the script's OUTPUT_Results values.
                    FillSpecs(detectResult.Specs, set.OutputSpec_Pre);

                    var preTool = HalconToolCollection[set.HalconAlgorithemPath_Pre].GetCurrentTool(set.HalconAlgorithemPath_Pre);
                    // The tuple holds the success flag, control outputs by name, iconic outputs by
                    // name, an error text and an int; only the first four items are read here.
                    Tuple<bool, Dictionary<string, HTuple>, Dictionary<string, HObject>, string, int> tool = null;
                    // TransmitOption decides whether this script also consumes or produces the
                    // shared numbers kept in slot TransmitOptionNum of TransmitDatas.
                    if (set.TransmitOption == TransmitOption.NoneInherite)
                    {
                        tool = preTool.RunProcedure(null, new Dictionary<string, HObject>() { { "INPUT_Image", cropImageSet.HImage } }, new List<string>() { "OUTPUT_Flag", "OUTPUT_Indicators", "OUTPUT_Results", "OUTPUT_Defect_Names", "OUTPUT_Defect_Points" }, new List<string>() { "OUTPUT_Image" });
                    }
                    else if (set.TransmitOption == TransmitOption.InPut)
                    {
                        // An input step waits up to 3000 ms for an output step on the same slot to
                        // publish; if the wait runs out, the script gets whatever the list holds
                        // then, possibly an empty tuple.
                        if (TransmitDatas[set.TransmitOptionNum].Count == 0)
                        {
                            _TransmitHandle[set.TransmitOptionNum].Reset();
                            _TransmitHandle[set.TransmitOptionNum].WaitOne(3000);
                        }
                        tool = preTool.RunProcedure(new Dictionary<string, HTuple>() { { "INPUT_TransmitData", new HTuple(TransmitDatas[set.TransmitOptionNum].ToArray()) } }, new Dictionary<string, HObject>() { { "INPUT_Image", cropImageSet.HImage } }, new List<string>() { "OUTPUT_Flag", "OUTPUT_Indicators", "OUTPUT_Results", "OUTPUT_Defect_Names", "OUTPUT_Defect_Points" }, new List<string>() { "OUTPUT_Image" });
                        // Clearing the slot after use makes the next image wait for fresh data
                        // instead of reusing these values.
                        if (set.ClearTransmit)
                        {
                            TransmitDatas[set.TransmitOptionNum].Clear();
                        }
                    }
                    else if (set.TransmitOption == TransmitOption.output)
                    {
                        tool = preTool.RunProcedure(null, new Dictionary<string, HObject>() { { "INPUT_Image", cropImageSet.HImage } }, new List<string>() { "OUTPUT_Flag", "OUTPUT_Indicators", "OUTPUT_Results", "OUTPUT_Defect_Names", "OUTPUT_Defect_Points", "OUTPUT_TransmitData" }, new List<string>() { "OUTPUT_Image" });
                        // The output step replaces the slot's list first and only then signals the
                        // handle, so a woken input step sees the new values.
                        TransmitDatas[set.TransmitOptionNum] = HalconHelper.HTupleToDouble(tool.Item2["OUTPUT_TransmitData"]);
                        LogAsync(DateTime.Now, LogLevel.Detail, $"获取算法输入数据  {string.Join(",", TransmitDatas[set.TransmitOptionNum])}");
                        _TransmitHandle[set.TransmitOptionNum].Set();
                    }

                    // A failed script run marks preprocessing as failed and stores the script's
                    // error text as the first exception message.
                    if (!tool.Item1)
                    {
                        cropImageSet.PreTreatedFlag = false;
                        exceptionMessage = $"预处理异常：{tool.Item4}";
                        LogAsync(DateTime.Now, LogLevel.Error, $"{cropImageSet.Id}_{cropImageSet.ImageIndex} {detectName}预处理异常：{tool.Item4}");
                    }
                    else
                    {
                        //赋值预处理标志
                        cropImageSet.PreTreatedFlag = tool.Item2["OUTPUT_Flag"].I == 1;
                        // The time is taken after the script returns, so it marks the end of
                        // preprocessing rather than its start.
                        cropImageSet.PreTreatedTime = DateTime.Now;

                        try
                        {

                            // When the script returns an image, the old HImage is disposed and
                            // replaced by the converted output, so the networks, post-processing,
                            // second level and saving all work on the preprocessed image.
                            if (tool.Item3["OUTPUT_Image"] != null)
                            {
                                cropImageSet.HImage?.Dispose();
                                cropImageSet.HImage = null;
                                var tmpImage = tool.Item3["OUTPUT_Image"];
                                cropImageSet.HImage = HalconHelper.ConvertHObjectToHImage(tmpImage);
                                tmpImage.Dispose();
                            }
                            else
                            {
                                //预处理失败
                                cropImageSet.PreTreatedFlag = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors during conversion are caught here so they only fail
                            // preprocessing instead of aborting the whole detection.
                            LogAsync(DateTime.Now, LogLevel.Exception, $"{pid}预处理异常,{ExceptionHelper.GetExceptionMessage(ex)}");
                            cropImageSet.PreTreatedFlag = false;
                        }

                        // Specs are evaluated only when the script's own flag passed.
                        if (cropImageSet.PreTreatedFlag)
                        {
                            //当预处理通过时再做指标处理和规格判定
                            GetIndicators(specResultList, tool.Item2["OUTPUT_Indicators"]);
                            FillSpecResults(detectResult.Specs, HalconHelper.HTupleToDouble(tool.Item2["OUTPUT_Results"]));
                            // The flag is narrowed to require every enabled spec to pass, so one
                            // failing spec blocks network detection; with no enabled specs, All
                            // returns true and the flag stays set.
                            cropImageSet.PreTreatedFlag = detectResult.Specs.Where(p => p.IsEnabled).All(p => p.MeasureResult == true);
                        }
                        // Defects are read only when preprocessing still passes and both defect
                        // tuples are non-empty.
                        if (cropImageSet.PreTreatedFlag && tool.Item2["OUTPUT_Defect_Names"].Length > 0 && tool.Item2["OUTPUT_Defect_Points"].Length > 0)
                        {
                            //缺陷图片点
                            List<double> points = HalconHelper.HTupleToDouble(tool.Item2["OUTPUT_Defect_Points"]);
                            var tmpNames = tool.Item2["OUTPUT_Defect_Names"].SArr.ToList();

                            // OUTPUT_Defect_Points is one flat list in which -999 ends each
                            // defect's coordinates; it is split into one list per defect, e.g.
                            // [10,20,30,40,-999,50,60,-999] gives [[10,20,30,40],[50,60]].
                            List<List<double>> pointsList = new List<List<double>>();
                            List<double> tmpPoints = new List<double>();
                            int k = 0;
                            // k is declared outside both loops, so the first pass of the outer
                            // loop consumes every point and later passes find k already at the
                            // end; the grouping depends only on the -999 markers.
                            for (int i = 0; i < tmpNames.Count; i++)
                            {
                                for (; k < points.Count; k++)
                                {
                                    if (points[k] == -999)
                                    {
                                        //在结束点添加空点
                                        pointsList.Add(new List<double>(tmpPoints));
                                        tmpPoints = new List<double>();
                                    }
                                    else
                                    {
                                        tmpPoints.Add(points[k]);
                                    }
                                }
                            }
                            // Points after the last -999 still form a final group, e.g.
                            // [1,2,-999,3,4] gives [[1,2],[3,4]].
                            if (tmpPoints.Count > 0)
                            {
                                pointsList.Add(new List<double>(tmpPoints));
                            }

                            // All preprocessing defects go into one NetResult named after the
                            // script file without its extension, e.g. a path ending "pre.hdev"
                            // gives "pre"; the filters below match against that name.
                            var net = new NetResult();
                            net.Id = UIDGenerator.Instance.GetUIDWithKey(KEY_NET, "", false);
                            net.ParentId = detectResult.Id;
                            net.NetName = Path.GetFileNameWithoutExtension(set.HalconAlgorithemPath_Pre);

                            for (int i = 0; i < tmpNames.Count; i++)
                            {
                                // Names and point groups are paired by index, so names without a
                                // group are dropped and extra groups are ignored.
                                if (i >= pointsList.Count)
                                {
                                    break;
                                }
                                var d = new DefectDetail();
                                d.Id = UIDGenerator.Instance.GetUIDWithKey(KEY_DEFECT, "", false);
                                d.ParentIds.Add(net.Id);
                                d.ClassName = tmpNames[i];

                                var defectStatus = IConfig.DefectSwitchCollection
                                    .FirstOrDefault(p => p.DefectName == d.ClassName);

                                // A defect switched off in DefectSwitchCollection is dropped; a
                                // name with no switch entry is kept.
                                if (defectStatus != null && !defectStatus.IsEnable)
                                {
                                    continue;
                                }
                                // ClassNo comes from the first defect with a matching ShowName
                                // across all configured nets, or is 0 when none matches.
                                d.ClassNo = IConfig.NetCollections.SelectMany(x => x.DefectList)
                                    .FirstOrDefault(p => p.ShowName == d.ClassName)?.ClassNo ?? 0;

                                d.Points = new List<PointF>();
                                var pList = pointsList[i];
                                // Coordinates are read as x,y pairs, and j < Count-1 ignores a
                                // trailing odd value, e.g. [1,2,3] yields the single point (1,2).
                                for (int j = 0; j < pList.Count - 1; j += 2)
                                {
                                    d.Points.Add(new PointF((float)pList[j], (float)pList[j + 1]));
                                }

                                // A class name containing "ok" in any letter case is graded OK and
                                // every other name NG; the filters below may then change
                                // FinalResult only.
                                if (d.ClassName.ToLower().Contains("ok"))
                                {
                                    d.DetectResult = d.FinalResult = ResultState.OK;
                                }
                                else
                                {
                                    d.DetectResult = d.FinalResult = ResultState.NG;
                                }
                                //缺陷过滤器(面积等指标过滤)
                                var filterGroups = IConfig.DefectFilterCollection
                                .Where(p => p.DefectName == d.ClassName && p.IsModifyFinalResult &&
                                (string.IsNullOrWhiteSpace(p.NetName) || p.NetName == net.NetName) &&
                                (string.IsNullOrWhiteSpace(p.ScriptName) || p.ScriptName == set.HalconAlgorithemPath_Pre))
                                .GroupBy(p => p.ResultState)
                                .OrderBy(p => p.Key).ToList();
                                // Only filters for this class name apply, and a blank NetName or
                                // ScriptName acts as a wildcard. Groups are tried in ascending
                                // ResultState order, and the first group in which any filter
                                // matches sets FinalResult, while DetectResult keeps the grade set
                                // above.
                                if (filterGroups.Count > 0)
                                {
                                    foreach (var item in filterGroups)
                                    {
                                        if (item.ToList().Any(p => FilterConditionsHelper.FilterOperation(p.FilterConditionsCollection, d)))
                                        {
                                            d.FinalResult = item.Key;
                                            break;
                                        }
                                    }
                                }
                                //DefectFilter比较特殊，虽然也是过滤器，但有新结果生成，需要单独处理
                                var dfilter = IConfig.DefectFilterCollection.FirstOrDefault(p => p.DefectName == d.ClassName && p.IsModifyClassName && (string.IsNullOrWhiteSpace(p.NetName) || p.NetName == net.NetName) && (string.IsNullOrWhiteSpace(p.ScriptName) || p.ScriptName == set.HalconAlgorithemPath_Pre));
                                // The rename filter runs after the result filters, so those
                                // matched the original class name. Only the first matching rename
                                // filter is considered, and when its conditions hold, name and
                                // ClassNo are replaced together.
                                if (dfilter != null)
                                {
                                    if (FilterConditionsHelper.FilterOperation(dfilter.FilterConditionsCollection, d))
                                    {
                                        d.ClassName = dfilter.NewClassName;
                                        d.ClassNo = dfilter.NewClassId;
                                    }
                                }

                                net.DetectDetails.Add(d);
                            }
                            // SetResult grades the net from its collected details before it is
                            // attached; a net whose defects were all switched off is still
                            // attached.
                            net.SetResult();
                            net.DetectTime = DateTime.Now;
                            detectResult.AddNetResult(net);
                        }
                    }

                }
                #endregion
                sw.Stop();
                var ms = (int)sw.ElapsedMilliseconds;
                total += ms;
                LogAsync(DateTime.Now, LogLevel.Assist, $"{pid}预处理 {(cropImageSet.PreTreatedFlag ? "通过" : "失败")}，耗时：{ms}ms。SpecsResults：{string.Join("；", detectResult.Specs.Select(p => p.ToString()))}");

                #region 网络检测
                // Copies the final preprocessing flag, including the spec check; this flag gates
                // every later stage.
                detectResult.IsPreTreatDone = cropImageSet.PreTreatedFlag;
                if (!detectResult.IsPreTreatDone)
                {
                    // A failed preprocessing that left no earlier message gets a generic reason.
                    if (string.IsNullOrWhiteSpace(exceptionMessage))
                    {
                        exceptionMessage = $"预处理失败";
                    }
                }
                // Returning here drops the partial result, including any defects found by
                // preprocessing.
                if (timeoutConfirm?.IsTimeout ?? false) return;

                sw.Restart();
                if (detectResult.IsPreTreatDone)
                {
                    // IsNetCheckDone is set before the networks run, so once preprocessing passes,
                    // post-processing follows even when there are no NetDefinitions.
                    detectResult.IsNetCheckDone = true;
                    LogAsync(DateTime.Now, LogLevel.Information, $"{pid}网络检测开始");
                    if (set.NetDefinitions.Count > 0)
                    {
                        // Each net definition runs on its own thread-pool task against the same
                        // detectResult and cropImageSet, and the method blocks until all finish;
                        // an exception in any task makes Task.WaitAll throw, which reaches the
                        // outer catch and drops this result.
                        Task.WaitAll(set.NetDefinitions.Select(netDefinition => Task.Run(() =>
                        {
                            RunSingleNetEvaluate(set, detectResult, netDefinition, cropImageSet, detectName).Wait();
                        })).ToArray());
                    }
                }
                sw.Stop();
                total += (int)sw.ElapsedMilliseconds;
                // Stage times of 10 ms or less are not logged but still count towards total.
                if (sw.ElapsedMilliseconds > 10)
                {
                    LogAsync(DateTime.Now, LogLevel.Assist, $"{pid}网络检测，耗时：{sw.ElapsedMilliseconds}ms");
                }
                #endregion

                if (timeoutConfirm?.IsTimeout ?? false) return;

                #region 后处理
                sw.Restart();
                if (detectResult.IsNetCheckDone)
                {
                    detectResult.IsAfterTreatDone = true;
                    // Post-processing runs only with a script configured and at least one net
                    // result not abandoned; with no net results at all, All returns true and the
                    // script is skipped.
                    if (!string.IsNullOrWhiteSpace(set.HalconAlgorithemPath_After) && !detectResult.NetResults.All(p => p.IsAbandoned))
                    {
                        LogAsync(DateTime.Now, LogLevel.Information, $"{pid}后处理脚本执行开始");
                        var defectNames = new List<string>();
                        var defectPoints = new List<double>();

                        // Only non-abandoned details are sent, and currentDetails keeps their
                        // order so the script's results can be matched back by position.
                        var currentDetails = detectResult.NetResults.SelectMany(p => p.DetectDetails)
                            .Where(p => !p.IsAbandoned).ToList();
                        currentDetails.ForEach(d =>
                        {
                            defectNames.Add(d.ClassName);
                            // Each defect becomes its x,y pairs followed by one -999, the same
                            // layout preprocessing returns, e.g. points (1,2),(3,4) give
                            // 1,2,3,4,-999.
                            var pList = d.Points.SelectMany(p => new List<double>() { p.X, p.Y }).ToList();
                            pList.Add(-999);
                            defectPoints.AddRange(pList);
                        });

                        var tool = HalconToolCollection[set.HalconAlgorithemPath_After].GetCurrentTool();
                        var inputParams = new Dictionary<string, HTuple>()
                        {
                            { "INPUT_Defect_Names", new HTuple(defectNames.ToArray()) },
                            { "INPUT_Defect_Points", new HTuple(defectPoints.ToArray()) },
                        };
                        // The script receives the current, possibly preprocessed, image; no iconic
                        // outputs are requested.
                        var ret = tool.RunProcedure(inputParams, new Dictionary<string, HObject>() { { "INPUT_Image", cropImageSet.HImage } }, new List<string>() { "OUTPUT_Flag", "OUTPUT_Results" }, null);
                        if (!ret.Item1)
                        {
                            detectResult.IsAfterTreatDone = false;
                            LogAsync(DateTime.Now, LogLevel.Error, $"{pid}后处理异常：{ret.Item4}");
                        }
                        else
                        {
                            //OUTPUT_Flag为1表示后处理通过
                            var flagT = ret.Item2["OUTPUT_Flag"].I;
                            // Only a flag of exactly 1 counts as success; any other value fails
                            // post-processing and so blocks the second-level stage.
                            if (flagT == 1)
                            {
                                // Results are cast to ResultState and applied in defect order.
                                // Results beyond the defect count are ignored, and defects beyond
                                // the result count keep their grades, e.g. two results for three
                                // defects re-grade only the first two.
                                var defectResults = HalconHelper.HTupleToDouble(ret.Item2["OUTPUT_Results"]);
                                int defectIndex = 0;
                                currentDetails.ForEach(d =>
                                {
                                    if (defectIndex < defectResults.Count)
                                    {
                                        d.DetectResult = d.FinalResult = (EnumHelper.ResultState)defectResults[defectIndex];
                                        ++defectIndex;
                                    }
                                });
                            }
                            else
                            {
                                detectResult.IsAfterTreatDone = false;
                                LogAsync(DateTime.Now, LogLevel.Error, $"{pid}后处理失败");
                            }
                        }
                    }

                }
                else
                {
                    if (string.IsNullOrWhiteSpace(exceptionMessage))
                    {
                        exceptionMessage = $"网络检测失败";
                    }
                }
                sw.Stop();
                total += (int)sw.ElapsedMilliseconds;

                if (sw.ElapsedMilliseconds > 10)
                {
                    LogAsync(DateTime.Now, LogLevel.Assist, $"{pid}后处理脚本执行耗时：{sw.ElapsedMilliseconds}ms");
                }
                #endregion
                if (timeoutConfirm?.IsTimeout ?? false) return;
                // The stopwatch restarts here, so the second-level timing includes the device
                // lookup below.
                sw.Restart();

                #region 插入二级检测
                if (detectResult.IsAfterTreatDone)
                {
                    if (!string.IsNullOrWhiteSpace(set.DetectionSelection_After))
                    {
                        var defects = detectResult.NetResults.SelectMany(p => p.DetectDetails).Where(p => !p.IsAbandoned).ToList();
                        // Second-level detection needs at least one live defect and, when
                        // ParentDefectsNumThreshold is above zero, no more defects than that; e.g.
                        // threshold 5 with 6 defects skips the stage while it still counts as
                        // done.
                        if (defects.Count > 0 && (set.ParentDefectsNumThreshold <= 0 || !(defects.Count > set.ParentDefectsNumThreshold)))
                        {
                            MachineLearningBase device2 = null;
                            // The device is found among all registered IDevice instances by
                            // MLSelection_After and must derive from MachineLearningBase; the
                            // lifetime scope is disposed right after resolving.
                            using (var scope = GlobalVar.Container.BeginLifetimeScope())
                            {
                                device2 = scope.Resolve<List<IDevice>>().FirstOrDefault(p => p.Id == set.MLSelection_After) as MachineLearningBase;
                            }
                            // A missing device or detection item clears IsAfterTreatDone and logs
                            // an error; no exception message is recorded, because that branch was
                            // already decided above.
                            if (device2 == null)
                            {
                                detectResult.IsAfterTreatDone = false;
                                LogAsync(DateTime.Now, LogLevel.Error, $"{set.Name}检测未设置二级检测设备");
                            }
                            else
                            {
                                var checkItem2 = device2.IConfig.DetectionConfigs.FirstOrDefault(p => p.Id == set.DetectionSelection_After);
                                if (checkItem2 == null)
                                {
                                    detectResult.IsAfterTreatDone = false;
                                    LogAsync(DateTime.Now, LogLevel.Error, $"{set.Name}检测未能获取二级检测检测项");
                                }
                                else
                                {
                                    LogAsync(DateTime.Now, LogLevel.Information, $"{pid}二级网络执行检测开始");
                                    var defectNames = new List<string>();
                                    var defectPoints = new List<double>();
                                    var curCropMatrix = new CropMatrix();
                                    if (set.ImageSourceLevel == ImageSourceLevel.TopLevelImage)
                                    {
                                        curCropMatrix = cropMatrix;
                                    }
                                    defects.ForEach(d =>
                                    {
                                        defectNames.Add(d.ClassName);
                                        // Here each defect ends with a -999,-999 pair rather than
                                        // the single -999 used for post-processing, e.g. point
                                        // (1,2) gives 1,2,-999,-999.
                                        var localPoints = d.Points.Select(p => new List<double>() { p.X, p.Y }).ToList();
                                        localPoints.Add(new List<double>() { -999, -999 });
                                        defectPoints.AddRange(localPoints.SelectMany(p => p).ToList());
                                    });
                                    // CurrentImage sends this crop and any other ImageSourceLevel
                                    // sends the parent imageSet; the defects travel as a
                                    // names/points tuple, and the same timeout object applies.
                                    var newResults = device2.RunMLDetectionSync(set.ImageSourceLevel ==  ImageSourceLevel.CurrentImage ? cropImageSet : imageSet,null,set.DetectionSelection_After, false,new Tuple<List<string>, List<double>>(defectNames, defectPoints), timeoutConfirm);
                                    // Results are merged only if every returned result passed all
                                    // three stages; an empty result list also satisfies All.
                                    if (newResults.All(p => p.IsPreTreatDone && p.IsNetCheckDone && p.IsAfterTreatDone))
                                    {
                                        var newDetails = newResults.SelectMany(p => p.NetResults).SelectMany(p => p.DetectDetails).ToList();
                                        // Every new detail gets the Ids of all first-level defects
                                        // as parents, not only the defect it came from.
                                        newDetails.ForEach(d => d.ParentIds = defects.Where(p => !p.IsAbandoned).Select(p => p.Id).ToList());

                                        // Level1 keeps the first-level nets active and adds the
                                        // second-level details as an abandoned net. Otherwise the
                                        // first-level nets are abandoned, and the second-level
                                        // net, graded by SetResult, replaces them.
                                        if (set.InheritBase == InheritBaseOption.Level1)
                                        {
                                            InheritCheckKeepOriginDefect(newDetails, defects, set.InheriteOption);
                                            var newNetResult = new NetResult
                                            {
                                                NetName = checkItem2.Name,
                                                DetectDetails = newDetails,
                                                IsAbandoned = true,
                                            };
                                            detectResult.AddNetResult(newNetResult);
                                        }
                                        else
                                        {
                                            InheritDefectNameFrom1stNetResult(newDetails, defects, set.InheriteOption);
                                            detectResult.ActionForAllNetResults(p => p.IsAbandoned = true);
                                            var newNetResult = new NetResult
                                            {
                                                NetName = checkItem2.Name,
                                                DetectDetails = newDetails,
                                            };
                                            newNetResult.SetResult();
                                            detectResult.AddNetResult(newNetResult);
                                        }
                                    }
                                    else
                                    {
                                        detectResult.IsAfterTreatDone = false;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A failed post-processing that left no earlier message gets a generic reason.
                    if (string.IsNullOrWhiteSpace(exceptionMessage))
                    {
                        exceptionMessage = $"后处理失败";
                    }
                }
                #endregion


                sw.Stop();
                total += (int)sw.ElapsedMilliseconds;
                if (sw.ElapsedMilliseconds > 10)
                {
                    LogAsync(DateTime.Now, LogLevel.Assist, $"{pid}二级网络执行耗时：{sw.ElapsedMilliseconds}ms");
                }

                sw.Restart();
                detectResult.EndTime = DateTime.Now;
                // SetResult grades the whole detection from the net results as they stand after
                // all stages, including abandon flags set by second-level detection.
                detectResult.SetResult();

                #region 设备图片保存以及首图逻辑
                // The image-free clone is taken before the net results are saved and is the copy
                // that gets recorded; the full detectResult goes into the caller's list.
                var resultWithoutImage = detectResult.CloneWithoutImage();
                //每次检测到图片首先保存到底层集合中

                detectResult.ActionForAllNetResults(p => p.Save());
                detectResults.Add(detectResult);

                // Receives the first failure reason, the indicator shapes and the extra folder and
                // image paths along with the possibly preprocessed crop.
                SaveCropImageAndRecordAsync(set, resultWithoutImage, cropImageSet, specResultList, exceptionMessage, extraFolder, imagepath);
                sw.Stop();
                total += (int)sw.ElapsedMilliseconds;
                LogAsync(DateTime.Now, LogLevel.Assist, $"{pid}完整检测耗时：{total}ms");
                #endregion

            }
            catch (Exception ex)
            {
                // An exception in any stage lands here and is only logged with pid; detectResults
                // gets no entry for this image.
                LogAsync(DateTime.Now, LogLevel.Exception, $"{pid}切图检测异常，{ExceptionHelper.GetExceptionMessage(ex)}");
            }

        }
    }
}
