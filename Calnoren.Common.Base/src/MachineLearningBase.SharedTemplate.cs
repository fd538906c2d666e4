/*
 * Runs one neural-network stage on a detection result, then decides for each defect whether
 * filters, grades and size ranges abandon it. The usual path is CropSetting to pick or crop the
 * image set, then RunSingleNetEvaluate, which dispatches by network type to the classification,
 * twin or segmentation helpers. These helpers call ResetMlToolBlock to configure and initialise
 * the shared MlTool before the overridable Execute*Ml hooks run the inference. Results are stored
 * in detectResult.OutputDict by network Id, where later graded or blob-based crops read them back.
 * The filtering methods change a DefectDetail in place and return its abandonment flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using Calnoren.Common.Device;
using Calnoren.Common.Model;
using Calnoren.Common.Event;
using Calnoren.Common.Helper;
using Calnoren.Common.Configurability;
using Calnoren.Common.Interface;
using Calnoren.Common.Message;
using Newtonsoft.Json;
using HalconDotNet;
using Calnoren.Common.Exceptions;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Abstract device base. Derived classes supply the actual inference by overriding the virtual
    /// Execute*Ml methods at the end, whose base versions return empty or placeholder results.
    /// </summary>
    public abstract class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        # region 神经网络评估方法

        /// <summary>
        /// 神经网络执行
        /// </summary>
        /// <param name="set">执行参数</param>
        /// <param name="detectResult">待检测对象结果信息,不可为空</param>
        /// <param name="net">待执行神经网络</param>
        /// <param name="cropImageSet">图像定义集</param>
        /// <param name="cropMatrix">裁剪矩阵</param>
        /// <param name="detectDefects">待执行缺陷配置</param>
        /// <param name="detectName">检出结果分类名</param>
        /// <returns></returns>
        public async Task RunSingleNetEvaluate(NetExecuteSetting set, DetectResult detectResult, NetDefinitionWrap net, HImageSet cropImageSet, CropMatrix cropMatrix, List<DetectDefectWrap> detectDefects, string detectName)
        {
            string curTaskNo = detectResult.CurTaskNo;
            
            long startTime = TimeCounter.DateTimeNowMs();

            // Two separate lists start with the current defect collection. Classification works on
            // entityDefects and segmentation on cropDefects, and both lists are rebuilt below when
            // the crop has a transform.
            List<DefectDetail> cropDefects = new List<DefectDetail>();
            cropDefects.AddRange(detectResult.DefectCollection);
            List<DefectDetail> entityDefects = new List<DefectDetail>();
            entityDefects.AddRange(detectResult.DefectCollection);
            // A null result becomes a DeviceException naming the network. Null comes from an
            // unknown net.Type, an empty defect list for classification, or a classifier count
            // mismatch.
            var netResult = await ExecuteMl(set, detectResult, curTaskNo, net, cropImageSet, detectDefects, detectName, cropDefects, entityDefects); 
            if (netResult == null) {
                string notFoundMsg = $"神经网络{net.Name}-{net.Stage}-{net.Part}-{net.Position}执行失败";
                throw new DeviceException(notFoundMsg);
            }
            // 将切图坐标偏移到实图坐标系
            if (cropMatrix.HasTrans())
            {
                // Both lists are rebuilt from the network output. entityDefects keeps only details
                // whose Id already existed in DefectCollection, while cropDefects keeps every
                // detail, including new ones.
                cropDefects.Clear();
                entityDefects.Clear();
                foreach (var detail in netResult.DetectDetails)
                {
                    if (detectResult.DefectCollection.Exists(u => u.Id == detail.Id))
                    {
                        entityDefects.Add(detail);
                    }
                    // For graded images each detail takes the superior net's category and value
                    // when present. Level keeps only the text before the first '.', so "2.1"
                    // becomes "2", and it becomes empty when there is no superior level.
                    if (set.ImageSourceLevel == ImageSourceLevel.GradedImage)
                    {
                        detail.Gradient = net.SuperiorNet?.Category ?? detail.Gradient;
                        detail.GradientValue = net.SuperiorNet?.Value ?? detail.GradientValue;
                        detail.Level = net.SuperiorNet?.Level?.Split('.')[0] ?? "";
                    }
                    cropDefects.Add(detail);
                }
                netResult.DetectDetails.ForEach(d =>
                {
                    // Crop coordinates are mapped back with ConvertPoints(false); segmentation
                    // uses true for the opposite direction. The pixel area is then recomputed from
                    // the filled polygon, and HALCON takes rows (Y) before columns (X).
                    d.Rect = cropMatrix.ConvertPoints(d.Rect, false);
                    d.Points = cropMatrix.ConvertPoints(d.Points, false);
                    HOperatorSet.GenRegionPolygonFilled(out HObject roi, new HTuple(d.Points.Select(u => u.Y).ToArray()), new HTuple(d.Points.Select(u => u.X).ToArray()));
                    HOperatorSet.AreaCenter(roi, out HTuple area, out _, out _);
                    d.Area = area.D; 
                    // Actual area scales by the pixel size squared: 400 px at PixelSize 0.05 gives
                    // 400 × 0.0025 = 1.0.
                    d.AreaInActual = d.Area * cropImageSet.PixelSize * cropImageSet.PixelSize;
                    // The new areas are copied onto the first cropDefects entry with the same Id,
                    // keeping that list in step with the converted details.
                    var defect = cropDefects.FirstOrDefault(m => m.Id == d.Id );
                    if(defect != null)
                    {
                        defect.Area = d.Area;
                        defect.AreaInActual = d.AreaInActual;
                    }
                });
            }

            // 仅当导出参数不包含详细信息时，将netResult.DetectDetails置为空
            netResult.DetectDetails = set.ResultData.DefectDetailedInfo ? (cropMatrix.HasTrans() ? cropDefects : netResult.DetectDetails) : new List<DefectDetail>();
            // This timestamp is taken after inference and coordinate conversion; the final log
            // reports it as the Classify time.
            long fullNetWorkTime2 = TimeCounter.DateTimeNowMs();

            // Any earlier output of the same network is replaced, so OutputDict holds one result
            // per net Id. The GradedImage branch of CropSetting reads it back through FromIdList.
            if (detectResult.OutputDict.ContainsKey(net.Id))
            {
                detectResult.OutputDict.Remove(net.Id);
            }
            detectResult.OutputDict.Add(net.Id, netResult);

            // 处理MessageOutput
            detectResult.OutputState["MessageOutput"] = ENTERING;

            var userMlSelection = net.Reserved == "启用";
            userMlSelection = false;
            var isUsingNetDetect = detectName == AldetorCommonConfig.NetDetect;

            // The selection rules run only when the stage is not the NetDetect detection. The mode
            // string in MLSelection_After is also the Id of the source device whose WorkProperties
            // hold the switches.
            if (!userMlSelection && !isUsingNetDetect)
            {
                if (set.MLSelection_After == "开启神经网络剔废功能" || set.MLSelection_After == "开启神经网络检出功能")
                {
                    var d = detectResult.SourceDevices.FirstOrDefault(u => u.Id == set.MLSelection_After);
                    if (d != null)
                    {
                        // The cast requires ML_Mode to be present and boolean in the device's
                        // WorkProperties. NeedDelete is only ever set to true here, never cleared.
                        bool isActive = (bool)d.WorkProperties["ML_Mode"];
                        if (isActive)
                        {
                            netResult.NeedDelete = true;
                        }
                    }

                    // In reject mode the decision is written back to the device as
                    // ML_Reject_By_Defect. This also records false when ML_Mode is off.
                    bool isMlRejectMode = set.MLSelection_After == "开启神经网络剔废功能";
                    if(isMlRejectMode && d != null)
                        d.WorkProperties["ML_Reject_By_Defect"] = netResult.NeedDelete;
                }
                else if (set.MLSelection_After == "开启\"或\"设置剔废功能" || set.MLSelection_After == "开启\"或\"设置检出功能")
                {
                    var d = detectResult.SourceDevices.Find(u => u.Id == set.MLSelection_After);
                    if (d != null)
                    {
                        if ((bool)d.WorkProperties["ML_Mode"])
                        {
                            // Counts details per configured class. Class names in detectDefects
                            // must be distinct, and every detail's ClassName must be among them;
                            // otherwise the dictionary Add or indexer throws.
                            Dictionary<string, int> defectCounts = new Dictionary<string, int>();
                            detectDefects.ForEach(u => { defectCounts.Add(u.ClassName, 0); });
                            netResult.DetectDetails.ForEach(u => { defectCounts[u.ClassName]++; });

                            var param = detectResult.SourceDevices.OfType<DetectionConfig>().FirstOrDefault(u => u.Id == set.DetectionSelection_After);
                            if (param != null)
                            {
                                // Any single class reaching the threshold marks deletion. With
                                // MinDefectCount 3 and counts {A: 1, B: 3}, B meets it and
                                // NeedDelete becomes true.
                                int minCount = param.DetectionParameters.ValueOf<int>("MinDefectCount");
                                if (defectCounts.Values.Any(c => c >= minCount))
                                {
                                    netResult.NeedDelete = true;
                                }
                            }
                        }
                    }
                }
            }

            // 结果回置
            detectResult.OutputState["MessageOutput"] = EXITED;
            long totalNetTime2 = TimeCounter.DateTimeNowMs();

            // Total time runs from entry to after the selection rules, so it is always at least
            // the Classify time.
            Logger.Instance.Core(EnumLogLevel.Debug, $"{Device.Name}-传统图像算法检测-{Name}-神经网络{net.Name}-匹配-{net.Stage}-{net.Position}-{net.Part}-总执行时间({totalNetTime2 - startTime}ms),Classify耗时({fullNetWorkTime2 - startTime}ms)", string.Empty, detectResult.ImgIndex);
        }

        private async Task<NetResult> ExecuteMl(NetExecuteSetting set, DetectResult detectResult, string curTaskNo, NetDefinitionWrap net,
            HImageSet cropImageSet, List<DetectDefectWrap> detectDefects, string detectName, List<DefectDetail> cropDefects, List<DefectDetail> entityDefects)
        {
            // Dispatch is by network type. Any unrecognised type yields null, which the caller
            // turns into a DeviceException.
            switch(net.Type)
            {
                case "分类":
                case "分类排序":
                    List<string> defectNames = new List<string>();
                    List<double> defectPoints = new List<double>();
                    // Names and flattened point coordinates are built in the same order as
                    // entityDefects, with no crop matrix, so the classifier's results can be
                    // matched back by position.
                    entityDefects.ForEach(d =>
                    {
                        defectNames.Add(d.ClassName);
                        defectPoints.AddRange(GetDefectPointsForHalconInput(d, null));
                    });
                    return await ExecuteClassification(set, detectResult, curTaskNo, net, cropImageSet, entityDefects, defectNames, defectPoints);
                case "孪生识别":
                    return await ExecuteTwinningClassification(set, detectResult, curTaskNo, net, cropImageSet, entityDefects);
                case "分割":
                    return await ExecuteSegment(set, detectResult, curTaskNo, net, cropImageSet, detectDefects, detectName, cropDefects);            
                default:
                    return null;
            }
        }

        private async Task<NetResult> ExecuteClassification(NetExecuteSetting set, DetectResult detectResult, string curTaskNo, NetDefinitionWrap net, 
            HImageSet cropImageSet, List<DefectDetail> entityDefects, List<string> defectNames, List<double> defectPoints)
        {
            // 分类神经网络执行
            ResetMlToolBlock(set, detectResult, cropImageSet, net);
            // The tool is reset even when there is nothing to classify. An empty defect list still
            // returns null and makes the caller throw.
            if (entityDefects.Count == 0) return null;
            List<double> defectResults = await ExecuteClassifyMl(set, detectResult, net, defectNames, defectPoints);
            // Results must pair one-to-one with defects. The base ExecuteClassifyMl returns an
            // empty list, so with any defects this check fails unless a subclass overrides it.
            if (defectResults.Count != entityDefects.Count) return null;

            int defectIndex = 0;
            entityDefects.ForEach(d =>
            {
                // Result 0 marks the defect Qualified, -2 abandons it, and any other value leaves
                // it unchanged. For example, results [0, 1, -2] qualify the first defect, keep the
                // second and abandon the third.
                if (defectResults[defectIndex] == 0)
                {
                    d.FinalResult = EnumHelper.ResultState.Qualified;
                }
                else if (defectResults[defectIndex] == -2)
                {
                    d.IsAbandoned = true;
                }
                defectIndex++;
            });
            return new NetResult() { DetectDetails = entityDefects };
        }

        private async Task<NetResult> ExecuteTwinningClassification(NetExecuteSetting set, DetectResult detectResult, string curTaskNo,
            NetDefinitionWrap net, HImageSet cropImageSet, List<DefectDetail> entityDefects)
        {
            // 孪生神经网络执行
            await ExecuteTwinningMl(set, curTaskNo, net, cropImageSet, entityDefects);
            // Returns the same list the twin hook received, so any changes the hook made to the
            // defects are the result.
            return new NetResult() { DetectDetails = entityDefects };
        }

        private async Task<NetResult> ExecuteSegment(NetExecuteSetting set, DetectResult detectResult, string curTaskNo, NetDefinitionWrap net,
            HImageSet cropImageSet, List<DetectDefectWrap> detectDefects, string detectName, List<DefectDetail> cropDefects)
        {
            // 分割神经网络执行
            ResetMlToolBlock(set, detectResult, cropImageSet, net);
            // This crop matrix belongs to the current image set. It expresses input points in crop
            // coordinates and, for top-level images, maps the output back.
            CropMatrix curCropMatrix = CropMatrix.GetCropMatrix(detectResult.CurrentImageSet.CropMatrix, Device.ImageDataSource.CurImageParam.Capability);
            List<string> csDefectNames = new List<string>();
            List<double> csDefectPoints = new List<double>();

            // 裁剪缺陷存储
            cropDefects.ForEach(d =>
            {
                csDefectNames.Add(d.ClassName);
                csDefectPoints.AddRange(GetDefectPointsForHalconInput(d, curCropMatrix));
            });
            // Passes the current image set's index rather than cropImageSet's. A null from the
            // hook goes up as a failure.
            var netResult = await ExecuteSegmentMl(set, curTaskNo, net, detectResult.CurrentImageSet.Index, csDefectNames, csDefectPoints);
            if (netResult == null) return null;

            // Only top-level images are converted here, with ConvertPoints(true), and get a
            // recomputed pixel Area. AreaInActual is left as the hook returned it.
            if (set.ImageSourceLevel == ImageSourceLevel.TopLevelImage)
            {
                netResult.DetectDetails.ForEach(d =>
                {
                    d.Rect = curCropMatrix.ConvertPoints(d.Rect, true);
                    d.Points = curCropMatrix.ConvertPoints(d.Points, true);
                    HOperatorSet.GenRegionPolygonFilled(out HObject roi, new HTuple(d.Points.Select(u => u.Y).ToArray()), new HTuple(d.Points.Select(u => u.X).ToArray()));
                    HOperatorSet.AreaCenter(roi, out HTuple area, out _, out _);
                    d.Area = area.D;
                });
            }

            if (set.InheritBase == InheritBaseOption.Level1)
            {
                // 分割一级文件保留原有缺陷信息
                netResult.DetectDetails.ForEach(d =>
                {
                    // Every returned detail is flagged abandoned, so at level 1 they count as
                    // abandoned in later filtering.
                    d.IsAbandoned = true;
                });
            }
            return netResult;
        }
        # endregion

        #region 缺陷过滤

        /// <summary>
        /// 获得被过滤器
        /// </summary>
        /// <param name="d"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public DetectDefectWrap GetMatchedDetectDefect(SharedTemplateFeedback st, DefectDetail d, List<DetectDefectWrap> detectDefects)
        {
            // Returns the first configuration whose ClassName equals the detail's, or null.
            // Callers treat null as abandoned.
            var matchedDefect = detectDefects.FirstOrDefault(u => u.ClassName == d.ClassName);

            return matchedDefect;
        }

        /// <summary>
        /// 获得被过滤器
        /// </summary>
        /// <param name="d"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public List<DefectGradeWrap> GetMatchedGradeDefect(SharedTemplateFeedback st, DefectDetail d)
        {
            // Grades apply only when the first switch named after the class is enabled. Otherwise
            // an empty list, never null, is returned.
            var curSwitch = st.DefectSwitch.Find(dm => d.ClassName == dm.DefectName);
            if (curSwitch != null && curSwitch.IsEnabled)
            {
                return st.Grades.Where(g => g.DefectName == curSwitch.DefectName).ToList();
            }
            return new List<DefectGradeWrap>();
        }

        public bool GetDetectsIsAbandoned(SharedTemplateFeedback st, List<DetectDefectWrap> detectDefects, List<DefectFilter> DefectFilters, DefectDetail d)
        {
            // A class with no configuration is abandoned at once, before any rename or flag is
            // applied.
            var matchedDefect = GetMatchedDetectDefect(st, d, detectDefects);
            if (matchedDefect == null) return true;
            // ShowName from the matched configuration is the rename target used when a
            // final-result filter carries a ReName.
            var newDefectName = matchedDefect.FilterConditionsCollection.ValueOf<string>("ShowName");

            // 判定最终缺陷
            var modifyfilter = DefectFilters.FirstOrDefault(u => u.IsModifyFinalResult && u.DefectName == d.ClassName && u.NetName == d.NetName);

            //子网络名称
            var startIndex = d.NetName.LastIndexOf("子网络");
            // topNetName is NetName cut to startIndex + 2 characters. It replaces NetName whenever
            // any rename below is applied.
            var topNetName = d.NetName.Substring(0, startIndex + 2);

            // Finds the first filter whose conditions accept this detail. Which branch runs next
            // depends on whether any such filter exists.
            var netFilter = DefectFilters.FirstOrDefault(f => FilterConditionsHelper.FilterOperation(f.FilterConditionsCollection, d));
            if (netFilter == null)
            {
                // 最终缺陷不置良品
                if (modifyfilter != null)
                {
                    // Without a matching condition filter, a final-result filter for this class
                    // and net flags the detail. GetIsAbandoned then returns true for any flagged
                    // detail.
                    d.ModifyFinalResult = true;
                }
                // 神经网络重名
                if (modifyfilter != null && modifyfilter.ReName != null)
                {
                    // The final-result filter's ReName only decides whether to rename; the new
                    // name comes from ShowName, not from ReName.
                    d.ClassName = newDefectName;
                    d.NetName = topNetName;
                }
            }
            else
            {
                // 支持ModifyFinalResult和ReName
                if (modifyfilter != null && (netFilter.FilterConditionsCollection == modifyfilter.FilterConditionsCollection || netFilter.FilterLevel < matchedDefect.NetUseLevel))
                {
                    // Here the final-result filter applies only when it shares the matching
                    // filter's condition collection, or when the matching filter's level is below
                    // the configuration's NetUseLevel, for example level 1 against NetUseLevel 2.
                    d.ModifyFinalResult = true;

                    if (modifyfilter.ReName != null)
                    {
                        d.ClassName = newDefectName;
                        d.NetName = topNetName;
                    }
                }

                // 判定类名修正
                if (!(d.ModifyFinalResult && netFilter.IsModifyFinalResult))
                {
                    // Class-name filters are looked up under the current ClassName, which may
                    // already have been renamed above.
                    var modifyClassNameFilters = DefectFilters.Where(u => u.IsModifyClassName && u.DefectName == d.ClassName && u.NetName == d.NetName);
                    if (modifyClassNameFilters.Count() != 0)
                    {
                        // A level-1 filter with a ReName wins. If level 1 has none, the
                        // highest-level filter among the other levels is used: levels 1 (no
                        // ReName), 2 ("X") and 3 ("Y") give "Y".
                        if (modifyClassNameFilters.ToList().FirstOrDefault(f => f.FilterLevel == 1) is { } nf && nf.ReName != null)
                        {
                            d.ClassName = nf.ReName;
                            d.NetName = topNetName;
                        }
                        else
                        {
                            // MaxBy yields null when only level-1 filters exist, which leaves the
                            // name unchanged.
                            var f = modifyClassNameFilters.Where(f => f.FilterLevel is not 1).MaxBy(e => e.FilterLevel);
                            if (f != null && f.ReName != null)
                            {
                                d.ClassName = f.ReName;
                                d.NetName = topNetName;
                            }
                        }
                    }
                }
            }

            // Abandonment is decided after all renames, so GetIsAbandoned matches configurations
            // and grades by the final ClassName. The result is both stored on the detail and
            // returned.
            d.IsAbandoned = GetIsAbandoned(st, detectDefects, DefectFilters, d);


            return d.IsAbandoned;
        }

        /// <summary>
        /// 得到单一缺陷剔废结果
        /// </summary>
        /// <param name="detect"></param>
        /// <param name="d"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public bool GetIsAbandoned(SharedTemplateFeedback st, List<DetectDefectWrap> detectDefects, List<DefectFilter> filters, DefectDetail d)
        {
            // 被过滤关停
            var closeFilter = d.ClassName == FilterCommonConst.ClassNameCloseFilter || d.ModifyFinalResult;
            // A close-filter class name or a ModifyFinalResult flag abandons the detail without
            // looking at sizes.
            if (closeFilter) return true;

            var matchedDefect = GetMatchedDetectDefect(st, d, detectDefects);
            if (matchedDefect == null) return true;

            bool shiledByFilters = false;
            // No enabled grades, or a grade type other than Area or Size, gives null, and the
            // detail is kept.
            var sizeRanges = GetDefectSizeRange(st, d);
            if (sizeRanges != null)
            {
                // Once a size range exists the detail starts as abandoned. Only Include mode can
                // clear it, when some configured range has Max − Min at least a grade's Min; range
                // 2–10 (width 8) against grade Min 5 keeps the detail.
                shiledByFilters = true;
                // 缺陷包含
                if (matchedDefect.SizeMode == DefectSizeMode.Include)
                {
                    foreach (var item in sizeRanges)
                    {
                        if (matchedDefect.GetDefectSizeRanges().Where(r => r.Max - r.Min >= item.Min).Any())
                            shiledByFilters = false;
                    }
                }

                // 缺陷排除
                if (matchedDefect.SizeMode == DefectSizeMode.Exclude)
                {
                    foreach (var item in sizeRanges)
                    {
                        // In Exclude mode the flag is only ever set to true, so whenever ranges
                        // exist the detail stays abandoned.
                        if (matchedDefect.GetDefectSizeRanges().Where(r => r.Max - r.Min <= item.Min).Any())
                            shiledByFilters = true;
                    }
                }

                if (shiledByFilters) return true;
            }

            return false;
        }


        public List<SizeRange> GetDefectSizeRange(SharedTemplateFeedback st, DefectDetail d, bool SizeInActual)
        {
            // Only the first grade's GradeDefectType is checked. Every branch maps each grade to
            // SizeRange(Min, Max), so SizeInActual does not change the values returned.
            var gradeDefect = GetMatchedGradeDefect(st, d);
            if (gradeDefect.Count != 0)
            {
                if (!SizeInActual)
                {
                    if (gradeDefect[0].GradeDefectType == DefectType.Area)
                    {
                        return gradeDefect.Select(g => new SizeRange(g.Min, g.Max)).ToList();
                    }
                    else if (gradeDefect[0].GradeDefectType == DefectType.Size)
                    {
                        return gradeDefect.Select(g => new SizeRange(g.Min, g.Max)).ToList();
                    }
                }
                else
                {
                    if (gradeDefect[0].GradeDefectType == DefectType.Area)
                    {
                        return gradeDefect.Select(g => new SizeRange(g.Min, g.Max)).ToList();
                    }
                    else if (gradeDefect[0].GradeDefectType == DefectType.Size)
                    {
                        return gradeDefect.Select(g => new SizeRange(g.Min, g.Max)).ToList();
                    }
                }
            }
            // Null, not an empty list, means no applicable grade. GetIsAbandoned and
            // IsDefectSizeLegal both test for null.
            return null;
        }


        public List<SizeRange> GetDefectSizeRange(SharedTemplateFeedback st, DefectDetail d)
        {
            // Chooses actual or pixel sizing from the detail's own flags.
            return GetDefectSizeRange(st, d, IsActualSize(d));
        }

        /// <summary>
        /// 判定大小是否在有效范围内
        /// </summary>
        /// <param name="d"></param>
        /// <returns>
        /// Ture：缺陷被剔废
        /// False：缺陷未被剔废
        /// </returns>
        public bool IsDefectSizeLegal(SharedTemplateFeedback st, DefectDetail d, bool SizeInActual)
        {
            // True whenever an applicable grade range exists, whatever the detail's measured size.
            return GetDefectSizeRange(st, d, SizeInActual) != null;
        }

        public bool IsDefectSizeLegal(SharedTemplateFeedback st, DefectDetail d)
        {
            return IsDefectSizeLegal(st, d, IsActualSize(d));
        }

        public bool IsActualSize(DefectDetail d)
        {
            // A non-null ModifyIsActualSize overrides IsActualSize. If both are null, the cast
            // throws.
            return d.ModifyIsActualSize == null ? (bool)d.IsActualSize : (bool)d.ModifyIsActualSize;
        }

        #endregion

        #region 裁图方法
        /// <summary>
        /// 裁剪配置参数
        /// </summary>
        /// <param name="set">执行参数</param>
        /// <param name="detectResult">检测结果</param>
        /// <returns>
        /// 1.裁剪区域
        /// 2.旋转后的图像定义集
        /// </returns>
        public (CropMatrix, HImageSet) CropSetting(NetExecuteSetting set, DetectResult detectResult, List<DetectDefectWrap> detectDefects, List<DetectDefectWrap> pDetectDefects, NetDefinitionWrap net)
        {
            // Starts as an empty crop matrix, which is returned when the chosen image set carries
            // none.
            CropMatrix cropMatrix = new CropMatrix();
            HImageSet imageSet = detectResult.CurrentImageSet;
            // Recursion and top-level sources are returned uncropped, from the current and the raw
            // image set respectively.
            if (set.ImageSourceLevel == ImageSourceLevel.RecursionImage)
            {
                imageSet = detectResult.CurrentImageSet;
                var m = imageSet.CropMatrix as CropMatrix;
                if (m != null) cropMatrix = m;
                return (cropMatrix, imageSet);
            }
            else if (set.ImageSourceLevel == ImageSourceLevel.TopLevelImage)
            {
                imageSet = detectResult.RawImageSet;
                var m = imageSet.CropMatrix as CropMatrix;
                if (m != null) cropMatrix = m;
                return (cropMatrix, imageSet);
            }
            else
            {
                // The image area comes from the first configuration at the net's trimmed Position,
                // then from ImageState under "{IMAGE_STATE_RECT_KEY}_{position}". A missing area
                // throws.
                var configAchievement = detectDefects.FirstOrDefault(p => p.Position == net.Position.Trim())?.ConfigAchievement;
                var parentConfigAchievement = pDetectDefects.FirstOrDefault(p => p.Position == net.Position.Trim())?.ConfigAchievement;
                var imageArea = new RectangleF();
                if (configAchievement != null)
                {
                    imageArea = configAchievement.ImageArea;
                }
                else
                {
                    var state = detectResult.ImageState;
                    if(state.TryGetValue($"{SharedVariable.IMAGE_STATE_RECT_KEY}_{net.Position.Trim()}", out var obj))
                    {
                        imageArea = (RectangleF)obj;
                    }
                    else
                    {
                        Logger.Instance.Core(EnumLogLevel.Info, $"当前检出结果异常，请联系算法开发人员");
                        throw new DeviceException($"<message>Missing ImageArea for new LegacyProject,net is {net.Stage}-{net.Position}-{net.Part}</message>");
                    }
                }
                var horzExtendRatio = net.Details.ValueOf<int>("HorzExtendRatio");
                var vertExtendRatio = net.Details.ValueOf<int>("VertExtendRatio");
                // The chosen area is also stored under the _DOM key of ImageState before ImageCrop
                // receives that state.
                detectResult.ImageState[$"{SharedVariable.IMAGE_STATE_RECT_KEY}_DOM"] = imageArea;
                var imageCrop = new ImageCrop(Device.ImageDataSource.CurImageParam, detectResult.ImageState, set.ImageSourceLevel, imageArea, horzExtendRatio, vertExtendRatio);
                Logger.Instance.Info(Calnoren.Common.Helper.EnumHelper.EnumLogCategory.Operation, EnumLogLevel.Info, $"裁剪网络{net.Name}-{net.Type}", "", Calnoren.Common.Helper.EnumHelper.ResultState.NORMAL);
                // RebuildImageSetByArea takes imageSet by ref and returns the crop matrix and
                // image set as a pair.
                return imageCrop.RebuildImageSetByArea(ref imageSet);
            }
        }

        public (CropMatrix, HImageSet) CropSetting(NetExecuteSetting set, DetectResult detectResult, NetDefinitionWrap net,List<DefectDetail> isAbandonedDefects, List<DefectDetail> notAbandonedDefects)
        {
            CropMatrix cropMatrix = new CropMatrix();
            HImageSet imageSet;
            if (set.ImageSourceLevel == ImageSourceLevel.RecursionImage)
            {
                imageSet = detectResult.CurrentImageSet;
                var m = imageSet.CropMatrix as CropMatrix;
                if (m != null) cropMatrix = m;
                return (cropMatrix, imageSet);
            }
            else if (set.ImageSourceLevel == ImageSourceLevel.TopLevelImage)
            {
                imageSet = detectResult.RawImageSet;
                var m = imageSet.CropMatrix as CropMatrix;
                if (m != null) cropMatrix = m;
                return (cropMatrix, imageSet);
            }
            else if (set.ImageSourceLevel == ImageSourceLevel.GradedImage)
            {
                imageSet = detectResult.CurrentImageSet;
                var netConfigs = net.Details.ValueOf<List<NetDefinition>>(new List<NetDefinition>());
                // Reads the earlier output that RunSingleNetEvaluate stored for the first Id in
                // FromIdList, so that list must not be empty. Without such output the current
                // image set is returned uncropped.
                var priorNet = detectResult.OutputDict.GetNullable(net.FromIdList[0]);
                if (priorNet != null)
                {
                    // Every sub-network config gets the prior network's Category as its grade
                    // before the recursive binary crop.
                    netConfigs.ForEach(n => n.ConfigAchievement.Grade = priorNet.Category);
                    return CropMatrix.GetCropMatrixBinaryImageRecursion(imageSet, netConfigs, detectResult.EvaluationNetCapability, notAbandonedDefects, priorNet.Category);
                }
                var m = imageSet.CropMatrix as CropMatrix;
                if (m != null) cropMatrix = m;
                return (cropMatrix, imageSet);
            }
            else
            {
                imageSet = detectResult.CurrentImageSet;
                var netConfigs = net.Details.ValueOf<List<NetDefinition>>(new List<NetDefinition>());
                // Blob features are gathered only for classification nets with IsBlobOn true. They
                // come from the output stored under the feature-synthesis network's name.
                if (net.Type is "分类" && net.Details.ContainsKeyEx("IsBlobOn") && (bool)net.Details["IsBlobOn"])
                {
                    detectResult.OutputDict.TryGetValue("会话层特征合成网络", out var netResult);         
                    if (netResult is not null)
                    {
                        foreach (var item in netConfigs)
                        {
                            string key = "";
                            // ClassID is trimmed in place on the config. A numeric ID n gives the
                            // key "n_", 孤立亮点 maps to "亮点_", and anything else gives "{ClassID}_";
                            // for example " 7 " gives "7_".
                            item.ClassID = item.ClassID.Trim();
                            if (int.TryParse(item.ClassID, out int result))
                            {
                                key = $"{result}_";
                            }
                            else
                            {
                                key = item.ClassID == "孤立亮点" ? "亮点_" : $"{item.ClassID}_";
                            }
                            // Each detail whose TagNo contains the key becomes an entry keyed by
                            // net and class name. Two matching details with the same ClassName
                            // make ToDictionary throw.
                            item.ConfigAchievement.MLFetureBlob = netResult.DetectDetails.Where(d => d.TagNo.Contains(key)).ToDictionary(d => $"神经网络-{net.Name}-{d.ClassName}", d => d.MLFetureBlob);
                        }
                    }
                }
                var imageArea = new RectangleF();
                // For layered input the area grows to the bounding box of all non-abandoned
                // defects. Rects (10,10)-(20,20) and (5,15)-(30,25) give (5,10)-(30,25).
                if (notAbandonedDefects is not null && notAbandonedDefects.Count > 0 && net.UseLayer == "层级输入")
                {
                    imageArea = RectangleF.FromLTRB(notAbandonedDefects[0].Rect.Left, notAbandonedDefects[0].Rect.Top, notAbandonedDefects[0].Rect.Right, notAbandonedDefects[0].Rect.Bottom);
                    foreach (var item in notAbandonedDefects)
                    {
                        var leftTop = new PointF(item.Rect.Left, item.Rect.Top);
                        var rightBottom = new PointF(item.Rect.Right, item.Rect.Bottom);
                        // Each corner outside the current box pushes only the edges on its side,
                        // keeping the opposite edges fixed.
                        if (!imageArea.Contains(leftTop))
                        {
                            var left = Math.Min(imageArea.Left, leftTop.X);
                            var top = Math.Min(imageArea.Top, leftTop.Y);
                            imageArea = new RectangleF(left, top, imageArea.Right - left, imageArea.Bottom - top);
                        }
                        if (!imageArea.Contains(rightBottom))
                        {
                            var right = Math.Max(imageArea.Right, rightBottom.X);
                            var bottom = Math.Max(imageArea.Bottom, rightBottom.Y);
                            imageArea = new RectangleF(imageArea.Left, imageArea.Top, right - imageArea.Left, bottom - imageArea.Top);
                        }
                    }
                }
                var isBlobOn = net.Details.ValueOf<bool>("IsBlobOn");
                // Evaluated when ImageCrop calls it. Blob classification searches all defects;
                // otherwise only those not abandoned.
                var searchAreaDelegate = new Func<List<DefectDetail>>(() => net.Type is "分类" && isBlobOn ? detectResult.DefectCollection : detectResult.DefectCollection.FindAll(d => !d.IsAbandoned));
                var objectHorzExtendRatio = net.Details.ValueOf<int>("ObjectHorzExtendRatio");
                var objectVertExtendRatio = net.Details.ValueOf<int>("ObjectVertExtendRatio");
                var horzExtendRatio = net.Details.ValueOf<int>("HorzExtendRatio");
                var vertExtendRatio = net.Details.ValueOf<int>("VertExtendRatio");
                var imageCrop = new ImageCrop(Device.ImageDataSource.CurImageParam, detectResult.ImageState, set.ImageSourceLevel, Device.ImageDataSource.CurAcqImage.Name, Device.ImageDataSource.CurImageParam.Capability, netConfigs, imageArea, horzExtendRatio, vertExtendRatio, objectHorzExtendRatio, objectVertExtendRatio, (int)set.FilterLevel, searchAreaDelegate);
                // If the crop matrix is null, the method falls back to the current image set with
                // its own crop matrix, or the empty one.
                var resultCropMatrix = imageCrop.ConfigCropMatrix(detectResult.EvaluationNetCapability);
                if (resultCropMatrix is not null)
                {
                    foreach (var netConfig in netConfigs)
                    {
                        // Configs left with ImageIndex -1 get a 100×100 placeholder rectangle at
                        // the origin and a new index.
                        if (netConfig.ConfigAchievement.ImageIndex == -1)
                        {
                            resultCropMatrix.CropRectangles.Add(new ImageCrop.CropRectangleWithFeature(netConfig.Id, 0, new System.Drawing.Rectangle(0, 0, 100, 100), AldetorCommonConst.ModelsType.DualRoundObjectRecognition.ToString(), new Feature()));
                            // IndexOf is never negative for a config taken from the list, so the
                            // condition is false and the index is 8300 plus its position; position
                            // 2 gives 8302.
                            netConfig.ConfigAchievement.ImageIndex = -1 * netConfigs.IndexOf(netConfig) > 0 ? -1 * netConfigs.IndexOf(netConfig) : 8300 + netConfigs.IndexOf(netConfig);
                        }
                    }
                    return resultCropMatrix.RebuildImageSetByConfigAchievement(imageSet);
                }
                var m = imageSet.CropMatrix as CropMatrix;
                return m is not null ? (m, imageSet) : (cropMatrix, imageSet);
            }
        }

        #endregion

        #region 辅助方法
        /// <summary>
        /// 重置神经网络执行块
        /// </summary>
        /// <param name="set">神经网络配置</param>
        /// <param name="detectResult">检测结果</param>
        /// <param name="imageSet">图像定义集</param>
        /// <param name="net">神经网络</param>
        public void ResetMlToolBlock(NetExecuteSetting set, DetectResult detectResult, HImageSet imageSet, NetDefinitionWrap net)
        {
            // region 读取配置
            string modifyPath;
            // DefectName keeps only the part before the first underscore, so "A_B" gives "A". A
            // missing entry gives null.
            string defectName = net.Details.ValueOf<string>("DefectName", null)?.Split('_')?[0];
            Device.ImageDataSource.CurImageParam.MlTool.IsResetNum = true;
            // Top-level images compare the model directory against the current image's tool, and
            // other levels against the default image's tool. A changed, non-empty path renames
            // that tool and marks it NeedInit.
            if (set.ImageSourceLevel == ImageSourceLevel.TopLevelImage)
            {
                // 源层处理
                modifyPath = Device.ImageDataSource.CurImageParam.GetModelDirectory(detectResult.EvaluationNetCapability, net.Name, defectName);
                if (Device.ImageDataSource.CurImageParam.MlTool.Name != modifyPath && !string.IsNullOrEmpty(modifyPath))
                {
                    Logger.Instance.Core(EnumLogLevel.Info, $"复位神经网络{Device.ImageDataSource.CurImageParam.MlTool.Name}-{modifyPath}");
                    Device.ImageDataSource.CurImageParam.MlTool.Name = modifyPath;
                    Device.ImageDataSource.CurImageParam.MlTool.Status = (int)EnumHelper.ConfigStatus.NeedInit;
                }
            }
            else
            {
                // 中间层处理
                modifyPath = Device.ImageDataSource.CurImageParam.GetModelDirectory(detectResult.EvaluationNetCapability, net.Name, defectName);
                if (Device.ImageDataSource.DefaultImageParam.MlTool.Name != modifyPath && !string.IsNullOrEmpty(modifyPath))
                {
                    Logger.Instance.Core(EnumLogLevel.Info, $"复位神经网络{Device.ImageDataSource.DefaultImageParam.MlTool.Name}-{modifyPath}");
                    Device.ImageDataSource.DefaultImageParam.MlTool.Name = modifyPath;
                    Device.ImageDataSource.DefaultImageParam.MlTool.Status = (int)EnumHelper.ConfigStatus.NeedInit;
                }
            }
            // 区分白名单
            if (set.ImageSourceLevel == ImageSourceLevel.RecursionImage)
            {
                // Recursion images set the white list only when it is non-empty. Their save list
                // is the black list when it has entries, otherwise the white list. Other levels
                // set both to the white list.
                if (net.WhiteNetList.Count > 0)
                {
                    Device.ImageDataSource.CurImageParam.MlTool.Set("whiteDetailNameList", net.WhiteNetList);
                }

                if (net.BlackNetList.Count > 0)
                {
                    Device.ImageDataSource.CurImageParam.MlTool.Set("canSaveImgByDetailNameList", net.BlackNetList);
                }
                else
                {
                    Device.ImageDataSource.CurImageParam.MlTool.Set("canSaveImgByDetailNameList", net.WhiteNetList);
                }
            }
            else
            {
                Device.ImageDataSource.CurImageParam.MlTool.Set("whiteDetailNameList", net.WhiteNetList);
                Device.ImageDataSource.CurImageParam.MlTool.Set("canSaveImgByDetailNameList", net.WhiteNetList);
            }
            Device.ImageDataSource.CurImageParam.MlTool.Set("id", net.Id);
            Device.ImageDataSource.CurImageParam.MlTool.Set("mlClassValue", net.Name);
            Device.ImageDataSource.CurImageParam.MlTool.Set("imageSaveType", set.ResultData.ImageSaveType);
            // Confidence defaults to 0.36 when the net has no ConfidenceLevel.
            Device.ImageDataSource.CurImageParam.MlTool.Set("confidenceLevel", net.Details.ValueOf("ConfidenceLevel", 0.36));
            // 是否需要区分层级保存
            Device.ImageDataSource.CurImageParam.MlTool.Set("isEveryLevelSave", net.Reserved == "启用" && net.ConfigAchievement.Level != "");
            // 重置信息
            Device.ImageDataSource.CurImageParam.MlTool.Set("evaluateNetCapability", detectResult.EvaluationNetCapability);
            // Init runs last, after all settings above have been applied to the tool.
            Device.ImageDataSource.CurImageParam.MlTool.Init();
            // endregion
            return;
        }

        /// <summary>
        /// 判断裁剪通道对应的设备
        /// </summary>
        /// <param name="chan">指定通道</param>
        /// <returns>通道设备</returns>
        public IDevice GetDevice(SharedTemplateFeedback st, int chan)
        {
            // With AnyCamera, a channel outside 0..SettingCount−1 falls back to the owning Device,
            // for example chan 4 with SettingCount 4. Otherwise the device is looked up by channel
            // and the template's light index, which is null when st is null.
            if (Device.HIFGRABSetting.AnyCamera)
            {
                if (chan > Device.HIFGRABSetting.SettingCount - 1 || chan < 0)
                {
                    return Device;
                }
                int? lightIndex = st?.ModelSetting.LightIndex;
                return Device.ImageDataSource.ImageDevices.FindDevice(lightIndex, chan);
            }
            // Without AnyCamera the channel is ignored and ImageDevice is returned.
            return ImageDevice;
        }

        public void ResetHalconTool()
        {
        }
        #endregion

        #region 虚拟函数
        protected virtual Task<int> ExecuteClassifyMlOld(List<double> results, NetExecuteSetting set, DetectResult detectResult, string name, List<DefectDetail> defects)
        {
            return Task.FromResult(-1);
        }

        protected virtual async Task<List<double>> ExecuteClassifyMl(NetExecuteSetting set, DetectResult detectResult, NetDefinitionWrap net, List<string> defectNames, List<double> defectPoints)
        {
            return await Task.FromResult<List<double>>(new List<double>());
        }

        /// <summary>
        /// 孪生神经网络
        /// </summary>
        /// <param name="set">执行参数</param>
        /// <param name="net">神经网络</param>
        /// <param name="defects">缺陷列表</param>
        /// <returns></returns>
        protected virtual async Task ExecuteTwinningMl(NetExecuteSetting set, string curTaskNo, NetDefinitionWrap net, HImageSet cropImageSet, List<DefectDetail> defects)
        {
            System.Threading.Tasks.Task.CompletedTask.Wait();
        }

        protected virtual async Task<NetResult> ExecuteSegmentMl(NetExecuteSetting set, string curTaskNo, NetDefinitionWrap net, int index, List<string> defectNames, List<double> defectPoints)
        {
            // The base returns a new, non-null NetResult, so ExecuteSegment goes on instead of
            // returning null.
            return await Task.FromResult<NetResult>(new NetResult());
        }

        #endregion
    }
}
