/*
 * Matches defects from a second detection pass to those of a first pass by polygon overlap, and
 * copies the second pass's verdict onto the matched first-pass defects. It also runs one
 * configured network on an image set, filters the returned defects against the configured
 * definitions, switches and filters, gives each an OK/NG verdict, and adds the net result to its
 * parent DetectResult. RunNetEvaluate runs a network directly without that post-processing.
 * RunMLDetectionAsync runs the synchronous detection on its own highest-priority thread and waits
 * on a handle, giving up after IConfig.DetectionTimeout.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Helper;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Base
{
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        /// <summary>
        /// Scores every pair of a first-pass defect and a second-pass defect, then greedily accepts
        /// pairs from the highest score down. Each defect is used in at most one accepted pair. For
        /// each accepted pair, the second-pass data is written into the first-pass defect, except
        /// for the parts that inheriteOption asks to keep. Unmatched defects on both sides get a
        /// failure remark.
        /// </summary>
        private void InheritCheckKeepOriginDefect(List<DefectDetail> defects2nd, List<DefectDetail> defects1st, InheriteOption inheriteOption)
        {
            var matchedIds_1stList = new List<string>();
            var matchedIds_2ndList = new List<string>();
            // Holds one entry per first/second pair, so its size is defects1st.Count ×
            // defects2nd.Count.
            var matchDetails = new List<InheritCompareSet>();
            defects1st.ForEach(origin =>
            {
                // Halcon takes rows then columns, so the Y coordinates of the rectangle corners go
                // first and the X coordinates second.
                HalconDotNet.HOperatorSet.GenRegionPolygonFilled(out HObject regionOrigin,
                   new HTuple(origin.Rect.GetPoints().Select(u => u.Y).ToArray()),
                   new HTuple(origin.Rect.GetPoints().Select(u => u.X).ToArray()));
                HTuple originArea;
                HOperatorSet.AreaCenter(regionOrigin, out originArea, out _, out _);
                defects2nd.ForEach(cur =>
                {
                    HOperatorSet.GenRegionPolygonFilled(out HObject region,
                new HTuple(cur.Rect.GetPoints().Select(u => u.Y).ToArray()),
                new HTuple(cur.Rect.GetPoints().Select(u => u.X).ToArray()));
                    HOperatorSet.AreaCenter(region, out HTuple curArea, out _, out _);
                    HOperatorSet.Intersection(regionOrigin, region, out HObject regionOverlap);
                    HOperatorSet.AreaCenter(regionOverlap, out HTuple areaOverlap, out _, out _);
                    // Each ratio is the share of one polygon that the overlap covers. For example,
                    // with an origin area of 100, a current area of 200 and an overlap of 90,
                    // RatioOrigin is 0.9, RatioCur is 0.45 and Score is 1.35. That pair passes
                    // because RatioOrigin reaches 0.9.
                    var ratioOrigin = areaOverlap.D / originArea.D;
                    var ratioCur = areaOverlap.D / curArea.D;
                    matchDetails.Add(new InheritCompareSet
                    {
                        Score = ratioCur + ratioOrigin,
                        RatioOrigin = ratioOrigin,
                        RatioCur = ratioCur,
                        CurDefect = cur,
                        OriginDefect = origin
                    });
                    // The overlap and current regions are released per pair, and regionOrigin is
                    // released only after the inner loop, because every pair reuses it.
                    regionOverlap.Dispose();
                    region.Dispose();
                });
                regionOrigin.Dispose();
            });
            matchDetails = matchDetails.OrderByDescending(u => u.Score).ToList();
            while (matchDetails.Count > 0)
            {
                var compareSet = matchDetails[0];
                // Only the best remaining pair is checked each pass. The list is sorted by the sum
                // of the ratios, not by the thresholds, so a failing pair is dropped and the pairs
                // below it are still checked.
                if (compareSet.RatioOrigin >= 0.9 || (compareSet.RatioOrigin >= 0.8 && compareSet.RatioCur >= 0.8))
                {
                    matchDetails.Remove(compareSet);
                    var defect_2 = compareSet.CurDefect;
                    var defect_1 = compareSet.OriginDefect;
                    // Drops every other candidate that shares either defect, which keeps matches
                    // one-to-one. A weaker pair sharing a defect with an accepted one is never
                    // checked.
                    matchDetails.RemoveAll(u => u.CurDefect == defect_2 || u.OriginDefect == defect_1);
                    matchedIds_1stList.Add(defect_1.Id);
                    matchedIds_2ndList.Add(defect_2.Id);
                    defect_2.Remark = $"匹配{defect_1.Id}成功";
                    defect_1.Remark = $"匹配{defect_2.Id}成功";
                    // The clone keeps the first-pass values, because the lines below overwrite
                    // defect_1 before the option flags decide what to restore.
                    var _bakDefect = defect_1.Clone();
                    // FinalResult always comes from the second pass; the option flags never
                    // restore it.
                    defect_1.FinalResult = defect_2.FinalResult;
                    defect_1.ClassName = defect_2.ClassName;
                    defect_1.ClassNo = defect_2.ClassNo;
                    defect_1.Probability = defect_2.Probability;
                    defect_1.Uncertainty = defect_2.Uncertainty;
                    defect_1.Rect = defect_2.Rect.Clone();
                    // Copies each point into a new list, so later edits to defect_2's points do
                    // not reach defect_1.
                    defect_1.Points = defect_2.Points.Select(u => new PointF(u.X, u.Y)).ToList();
                    defect_1.Area = defect_2.Area;
                    defect_1.AreaInActual = defect_2.AreaInActual;

                    // InheriteName restores the first-pass class name, class number, probability
                    // and uncertainty. InheritePoints restores the first-pass geometry and areas.
                    // The flags are tested independently, so both can apply.
                    if ((inheriteOption & InheriteOption.InheriteName) == InheriteOption.InheriteName)
                    {
                        defect_1.ClassName = _bakDefect.ClassName;
                        defect_1.ClassNo = _bakDefect.ClassNo;
                        defect_1.Probability = _bakDefect.Probability;
                        defect_1.Uncertainty = _bakDefect.Uncertainty;
                    }
                    if ((inheriteOption & InheriteOption.InheritePoints) == InheriteOption.InheritePoints)
                    {
                        defect_1.Rect = _bakDefect.Rect.Clone();
                        defect_1.Points = _bakDefect.Points.Select(u => new PointF(u.X, u.Y)).ToList();
                        defect_1.Area = _bakDefect.Area;
                        defect_1.AreaInActual = _bakDefect.AreaInActual;
                    }
                }
                else matchDetails.Remove(compareSet);
            }
            // An unmatched second-pass defect is logged as an error, while an unmatched first-pass
            // defect only gets a remark.
            defects2nd.ForEach(d =>
            {
                if (!matchedIds_2ndList.Contains(d.Id))
                {
                    d.Remark = "匹配不成功";
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{d.NetName} {d.ClassName} {d.Id} {d.Rect.GetDisplayText()}未能获取匹配缺陷");
                }
            });
            defects1st.ForEach(d =>
            {
                if (!matchedIds_1stList.Contains(d.Id))
                {
                    d.Remark = "匹配不成功";
                }
            });
        }

        /// <summary>
        /// Compares two System.Drawing regions through their scan rectangles, taken with an
        /// identity matrix. It returns 1 when the scans are identical and 2 when the regions do not
        /// intersect. Otherwise it compares the number of scan rectangles in the union: 3 when it
        /// equals rgn1's count, 4 when it equals rgn2's count, and 5 when it matches neither.
        /// </summary>
        private int CalculateShapeRelationship(Region rgn1, Region rgn2)
        {
            int numVertices1, numVertices2, result = 0;
            var scans1 = rgn1.GetRegionScans(new System.Drawing.Drawing2D.Matrix());
            var scans2 = rgn2.GetRegionScans(new System.Drawing.Drawing2D.Matrix());
            if (Enumerable.SequenceEqual(scans1, scans2)) return 1;
            numVertices1 = scans1.Length;
            // rgn1 is cloned before the intersect and before the union, so the caller's region is
            // never changed.
            using (System.Drawing.Region _rgn1 = rgn1.Clone())
            {
                _rgn1.Intersect(rgn2);
                System.Drawing.RectangleF[] rects = _rgn1.GetRegionScans(new System.Drawing.Drawing2D.Matrix());
                if (rects.Length == 0) return 2;
            }
            using (System.Drawing.Region _rgn1 = rgn1.Clone())
            {
                _rgn1.Union(rgn2);
                System.Drawing.RectangleF[] rects = _rgn1.GetRegionScans(new System.Drawing.Drawing2D.Matrix());
                numVertices2 = rects.Length;
                // These checks compare counts of scan rectangles, not areas, and rgn1's count is
                // tested first.
                if (numVertices2 == numVertices1) return 3;
                if (numVertices2 == scans2.Length)
                    return 4;
                return 5;
            }
        }

        /// <summary>
        /// Builds a flat x, y, x, y… list of crop-converted points, ending with -999. A defect
        /// whose FinalResult is OK contributes only the -999. For example, two points converting to
        /// (1,2) and (3,4) give [1, 2, 3, 4, -999].
        /// </summary>
        private List<double> GetDefectPointsForHalconInput(DefectDetail defect, CropMatrix cropParam = null)
        {
            var points = new List<double>();
            if (defect.FinalResult != EnumHelper.ResultState.OK)
            {
                if (cropParam == null)
                {
                    // Without crop parameters, a default CropMatrix is used for the conversion.
                    cropParam = new CropMatrix();
                }
                if (defect.Points != null && defect.Points.Count > 0)
                {
                    // Stored outline points take priority, and the rectangle corners are used only
                    // when there are none.
                    points.AddRange(cropParam.ConvertPoints(defect.Points).SelectMany(u => new List<double> { u.X, u.Y }));                    
                }
                else
                {
                    points.AddRange(cropParam.ConvertPoints(defect.Rect.GetPoints().ToList()).SelectMany(u => new List<double> { u.X, u.Y }));
                }
            }
            points.Add(-999);
            return points;
        }

        /// <summary>
        /// Runs one network on a task from Factory and always adds a NetResult to detectResult,
        /// unless the net definition name is blank, in which case nothing is added. A missing tool,
        /// an exception or a null return still adds a placeholder result, and marks
        /// detectResult.IsNetCheckDone as false.
        /// </summary>
        private async Task RunSingleNetEvaluate(NetExecuteSetting set, DetectResult detectResult, NetDefinitionWrap net, MLImageSet imageSet, string detectionName)
        {
            await Factory.StartNew(() =>
            {
                var sp = new Stopwatch();
                sp.Start();
                var imageName = imageSet.Id;
                NetResult singleNetResult = new NetResult { NetName = net.NetDefinitionName, CurResult = EnumHelper.ResultState.TBD };
                // The Id is generated before the run and stamped again onto whatever object the
                // tool returns, so the result keeps this Id and its ParentId link.
                string netResultId = singleNetResult.Id = UIDGenerator.Instance.GetUIDWithKey(KEY_NET, "", false);
                singleNetResult.ParentId = detectResult.Id;

                if (!string.IsNullOrWhiteSpace(net.NetDefinitionName))
                {
                    var imageSetInfo = $"{imageName} {detectionName} {singleNetResult.Id} {singleNetResult.ParentId}执行{singleNetResult.NetName}";
                    var hasExceptionExeOrRetNull = false;
                    var mlVisionTool = MLVisionToolCollection[net.NetDefinitionName].GetCurrentTool();
                    if (mlVisionTool == null)
                    {
                        hasExceptionExeOrRetNull = true;
                        sp.Stop();
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"异常：{detectionName}执行{singleNetResult.NetName}未能获取对应配置的网络检测工具");
                    }
                    else
                    {
                        sp.Stop();
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{detectionName}获取工具{singleNetResult.NetName}{mlVisionTool.GetDisplayText()}{mlVisionTool.Id}，耗时{sp.ElapsedMilliseconds}ms");
                        sp.Restart();
                        try
                        {
                            singleNetResult = mlVisionTool.Run(imageSet.HImage);
                            if (singleNetResult != null)
                            {
                                singleNetResult.Id = netResultId;
                                singleNetResult.ParentId = detectResult.Id;

                                var outputDetails = new List<DefectDetail>();
                                if (singleNetResult != null)
                                {
                                    // Defect definitions are looked up by net name; each detected
                                    // defect is then matched on both ClassNo and ShowName.
                                    var defectDefinitionList = IConfig.NetCollections.FirstOrDefault(u => u.Name == net.NetDefinitionName).DefectList;
                                    singleNetResult.DetectDetails.ForEach(d =>
                                    {
                                        d.AreaInCrop = d.Area;
                                        // The actual area scales by the square of the pixel size.
                                        // For example, 400 pixels at a pixel size of 0.05 gives
                                        // 400 × 0.0025 = 1.0.
                                        d.AreaInActual = d.Area * imageSet.PixelSize * imageSet.PixelSize;
                                        d.PixelSize = imageSet.PixelSize;
                                        var defect = defectDefinitionList?.FirstOrDefault(u => u.ClassNo == d.ClassNo && u.ShowName == d.ClassName);
                                        if (defect != null)
                                        {
                                            // A defect whose definition is disabled is dropped.
                                            // One with filter conditions is kept only if
                                            // FilterOperation passes, and one without conditions
                                            // is kept.
                                            if (defect.IsEnabled)
                                            {
                                                if (defect.FilterConditionsCollection.Count > 0)
                                                {
                                                    if (FilterConditionsHelper.FilterOperation(defect.FilterConditionsCollection, d))
                                                    {
                                                        outputDetails.Add(d);
                                                    }
                                                    else
                                                    {
                                                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"缺陷" + $"{d.GetDescription()}已被过滤不检出");
                                                    }
                                                }
                                                else
                                                {
                                                    outputDetails.Add(d);
                                                }
                                            }
                                            else
                                            {
                                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"缺陷" + $"{defect.ShowName}已被禁用，不检出");
                                            }
                                        }
                                        else
                                        {
                                            // Defects with no matching definition pass through
                                            // unfiltered.
                                            outputDetails.Add(d);
                                        }
                                    });
                                }
                                singleNetResult.DetectDetails = outputDetails;
                                singleNetResult.DetectDetails.ForEach(d =>
                                {
                                    d.NetName = net.NetDefinitionName;
                                    // Only defects that survive filtering get a fresh Id, the net
                                    // name, and a parent link to this net result.
                                    d.Id = UIDGenerator.Instance.GetUIDWithKey(KEY_DEFECT, "", false);
                                    d.ParentIds.Add(singleNetResult.Id);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"{imageSetInfo}检测异常，{ex.GetExceptionMessage()}");
                            hasExceptionExeOrRetNull = true;
                        }
                        if (singleNetResult == null)
                        {
                            singleNetResult = new NetResult { NetName = net.NetDefinitionName, CurResult = EnumHelper.ResultState.TBD, Id = netResultId, ParentId = detectResult.Id };
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{imageSetInfo}检测返回 null");
                            hasExceptionExeOrRetNull = true;
                        }
                        sp.Stop();
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Action, $"{mlVisionTool.GetDisplayText()} {detectionName}执行{singleNetResult.NetName}检测耗时{sp.ElapsedMilliseconds}ms");
                    }
                    singleNetResult.NetName = net.NetDefinitionName;
                    // A defect is dropped only when a switch with its ClassName exists and is
                    // disabled.
                    singleNetResult.DetectDetails = singleNetResult.DetectDetails.Where(u =>
                    {
                        DefectSwitchStatus defect = IConfig.DefectSwitchCollection.FirstOrDefault(d => u.ClassName == d.DefectName);
                        return defect == null || defect.IsEnable;
                    }).ToList();
                    singleNetResult.DetectDetails.ForEach(d =>
                    {
                        // The raw verdict is OK when the lower-cased class name contains "ok", and
                        // NG otherwise. DetectResult keeps this raw value, while FinalResult may
                        // be changed below.
                        if (d.ClassName.ToLower().Contains("ok"))
                        {
                            d.DetectResult = d.FinalResult = EnumHelper.ResultState.OK;
                        }
                        else
                        {
                            d.DetectResult = d.FinalResult = EnumHelper.ResultState.NG;
                        }

                        // Filters that modify the result are grouped by target ResultState in
                        // ascending enum order. The first group in which any filter passes sets
                        // FinalResult, and the loop then stops, so lower states win when several
                        // groups match.
                        var filterGroups = IConfig.DefectFilterCollection.Where(u => u.IsModifyFinalResult && u.DefectName == d.ClassName && u.NetName == d.NetName)
                            .GroupBy(u => u.ResultState).OrderBy(u => u.Key).ToList();
                        if (filterGroups.Count > 0)
                        {
                            foreach (var group in filterGroups)
                            {
                                if (group.ToList().Any(f => FilterConditionsHelper.FilterOperation(f.FilterConditionsCollection, d)))
                                {
                                    d.FinalResult = group.Key;
                                    break;
                                }
                            }
                        }
                        //修改缺陷类型
                        var modifyClassNameFilter = IConfig.DefectFilterCollection.FirstOrDefault(u => u.IsModifyClassName && u.DefectName == d.ClassName && u.NetName == d.NetName);
                        // The first matching rename filter is applied only after the result
                        // filters. Those filters therefore match on the original ClassName, and
                        // the rename does not affect which switch or result filter applied.
                        if (modifyClassNameFilter != null && FilterConditionsHelper.FilterOperation(modifyClassNameFilter.FilterConditionsCollection, d))
                        {
                            d.ClassName = modifyClassNameFilter.NewClassName;
                            d.ClassNo = modifyClassNameFilter.NewClassId;
                        }
                    });
                    // SetResult runs only for a clean run. On a failed run, the placeholder keeps
                    // its TBD state and the parent is marked as not done.
                    if (!hasExceptionExeOrRetNull)
                    {
                        singleNetResult.SetResult();
                    }
                    else
                    {
                        detectResult.IsNetCheckDone = false;
                    }
                    singleNetResult.DetectTime = DateTime.Now;
                    detectResult.AddNetResult(singleNetResult);
                }
            });
        }

        /// <summary>
        /// Runs a network synchronously and only stamps NetName on each defect, without filtering,
        /// Id assignment or verdicts. It returns null when no tool is available or the run throws.
        /// When the tool returns null, it returns a TBD placeholder instead.
        /// </summary>
        public NetResult RunNetEvaluate(string netName, HImage hImage)
        {
            var sp = new Stopwatch();
            sp.Start();
            NetResult result = null;
            var mlToolPool = MLVisionToolCollection[netName];
            var mlVisionTool = mlToolPool.GetCurrentTool();
            if (mlVisionTool == null)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"异常：执行{netName}未能获取对应配置的网络检测工具");
                return null;
            }
            sp.Stop();
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"获取工具{netName}{mlVisionTool.GetDisplayText()}{mlVisionTool.Id}，耗时{sp.ElapsedMilliseconds}ms");
            sp.Restart();
            try
            {
                result = mlVisionTool.Run(hImage);
                result?.DetectDetails.ForEach(d => d.NetName = netName);
            }
            catch (Exception ex)
            {
                sp.Stop();
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"{netName}检测异常，{ex.GetExceptionMessage()}");
                return null;
                
            }
            if (result == null)
            {
                result = new NetResult { NetName = netName, CurResult = EnumHelper.ResultState.TBD };
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{netName}检测返回 null");
            }
            sp.Stop();
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Action, $"{mlVisionTool.GetDisplayText()} 执行{netName}检测耗时{sp.ElapsedMilliseconds}ms");
            return result;
        }

        /// <summary>
        /// Empty virtual hook; derived classes may override it to act on the cropped image set.
        /// </summary>
        protected virtual void AfterMLRunDone(IImageSet cropImageSet)
        {

        }

        /// <summary>
        /// Empty virtual hook; derived classes may override it to act on the cropped image set.
        /// </summary>
        protected virtual void BeforeMLRun(IImageSet cropImageSet)
        {

        }

        /// <summary>
        /// Runs RunMLDetectionSync on a dedicated highest-priority thread, while a Factory task
        /// waits on autoWaitConfirm.WaitHandle for up to IConfig.DetectionTimeout. It returns the
        /// results when the handle is signalled in time, and null on timeout. After a timeout, the
        /// worker thread is left running.
        /// </summary>
        public virtual async Task<List<DetectResult>> RunMLDetectionAsync(IImageSet _originImgSet, List<string> _pidsInput = null, string _detectionId = null, bool _isDisposeImage = false, Tuple<List<string>, List<double>> _cropImageParams = null)
        {
            var autoWaitConfirm = new AutoWaitConfirm();
            // The arguments travel as one object[], so the unpacking indices must match the order
            // of the array passed to Start below.
            ParameterizedThreadStart detectionWork = new ParameterizedThreadStart(o =>
            {
                object[] oArr = o as object[];
                var autoWaitConfirm = oArr[0] as AutoWaitConfirm;
                var _originImgSet = oArr[1] as IImageSet;
                var _pidsInput = oArr[2] as List<string>;
                var _detectionId = oArr[3] as string;
                var _isDisposeImage = Convert.ToBoolean(oArr[4]);
                var _cropImageParams = oArr[5] as Tuple<List<string>, List<double>>;
                // InputObj starts as the detection id, so a timeout can name what was running. On
                // success it is replaced by the comma-joined detection names.
                autoWaitConfirm.InputObj = _detectionId;
                try
                {
                    var res = RunMLDetectionSync(_originImgSet, _pidsInput, _detectionId, _isDisposeImage, _cropImageParams, autoWaitConfirm);
                    if (res != null)
                    {
                        autoWaitConfirm.InputObj = string.Join(",", res.Select(u => u.DetectionName));
                        autoWaitConfirm.ResultObj = res;
                    }
                }
                catch (Exception ex)
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"异步调用ML检测异常，{ex.GetExceptionMessage()}");
                }
                // The handle is set after the catch, so an exception signals the waiter at once.
                // ResultObj then stays unset, and the waiter returns null.
                autoWaitConfirm.WaitHandle.Set();
            });
            var detectionThread = new Thread(detectionWork);
            detectionThread.Priority = ThreadPriority.Highest;
            detectionThread.Start(new object[] { autoWaitConfirm, _originImgSet, _pidsInput, _detectionId, _isDisposeImage, _cropImageParams });
            return await Factory.StartNew(o =>
            {
                var autoWaitConfirm = o as AutoWaitConfirm;
                // WaitOne blocks a Factory thread for up to the timeout; a false return means the
                // worker has not signalled yet.
                if (autoWaitConfirm.WaitHandle.WaitOne(IConfig.DetectionTimeout))
                {
                    return (List<DetectResult>)autoWaitConfirm.ResultObj;
                }
                autoWaitConfirm.IsTimeout = true;
                var targetConfigName = "未获取检测配置名称";
                var configId = (autoWaitConfirm.InputObj ?? "").ToString();
                var isFound = false;
                // Whatever id InputObj holds is matched first against each detection config's Id,
                // then against the Ids of that config's net settings. The first hit names the
                // timeout in the log, and if nothing matches, a default label is logged.
                foreach (var config in IConfig.DetectionConfigs)
                {
                    if (config.Id == configId)
                    {
                        isFound = true;
                        targetConfigName = config.Name;
                        break;
                    }
                    else
                    {
                        foreach (var net in config.NetExecuteSettingCollection)
                        {
                            if (net.Id == configId)
                            {
                                isFound = true;
                                targetConfigName = net.Name;
                                break;
                            }
                        }
                        if (isFound)
                        {
                            break;
                        }
                    }
                }
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{targetConfigName}检测超时");
                return null;
            }, autoWaitConfirm);
        }
    }
}
