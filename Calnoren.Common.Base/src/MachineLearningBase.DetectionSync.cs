/*
 * Runs one image through a configured detection and returns its results, blocking until the
 * detection work is finished. It first picks a detection configuration. An optional Halcon
 * preprocessing procedure may then split the image into sub-images, each with its own crop matrix.
 * Each sub-image goes to RunCropImageEvaluate as a parallel task, and every task adds to one
 * shared ConcurrentBag. The results are grouped by PID, passed to RunOriginImageAfterHandle per
 * product, and re-judged by group filters. Display, image saving and CSV output run on tasks that
 * are started but not awaited, so they can still be running after the method returns.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Calnoren.Common.Interface;
using System.IO.Ports;
using System.Drawing;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using HalconDotNet;
using System.Diagnostics;
using Calnoren.UI.Model.Winform;
using System.Windows.Forms;
using Autofac;

namespace Calnoren.Common.Base
{
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        /// <summary>
        /// Returns null when timeoutConfirm reports a timeout at any of its three checkpoints, an
        /// empty list when the matched configuration is disabled, and otherwise a list of results.
        /// When isDisposeImage is true, the image this method works on is disposed and its HImage
        /// reference cleared, either on a timeout or inside the display task.
        /// </summary>
        public virtual List<DetectResult> RunMLDetectionSync(IImageSet inputImgSet,
            List<string> pidsInput = null, string detectionId = null, bool isDisposeImage = false,
            Tuple<List<String>, List<Double>> inputDefectParams = null, AutoWaitConfirm timeoutConfirm = null, string extraFolder="", List<String> imagepath = null)
        {
            // This is the first of three timeout checks. None of them is reached through the catch
            // blocks: each returns directly, so no NG results are produced for a timeout.
            if (timeoutConfirm?.IsTimeout == true)
            {
                if (isDisposeImage) 
                { 
                    inputImgSet.HImage.Dispose(); 
                    inputImgSet.HImage = null; 
                }
                return null;
            }
            string errorMsg = "";
            Stopwatch watchsum = new Stopwatch();
            
            int sumtime = 0;

            var detectConfig = new DetectionConfig();

            // A ConcurrentBag is needed because the RunCropImageEvaluate tasks started below add
            // results into it at the same time.
            var detectResults = new ConcurrentBag<DetectResult>();

            Dictionary<string, List<DetectResult>> resultDictByPid = null;

            List<string> pidList = new List<string>();
            // The caller's PIDs are copied so that expanding or clearing pidList later never
            // changes the caller's list.
            if (pidsInput != null && pidsInput.Count > 0)
                pidList = new List<string>(pidsInput);
            else
            {
                // Writes back to the input set: a blank PID is replaced by the image Id before it
                // becomes the only PID.
                if (string.IsNullOrWhiteSpace(inputImgSet.PID)) inputImgSet.PID = inputImgSet.Id;
                pidList = new List<string>() { inputImgSet.PID };
            }

            string prefix = inputImgSet.Id;
            // Builds the log prefix from the image Id and the first PID, for example Id "A" with
            // PID "A_1" gives "A_A_1"; when the PID equals the Id, the prefix is just "A".
            if (pidList[0] != inputImgSet.Id) prefix = prefix + "_" + pidList[0];
            var eleList = new List<IShapeElement>();
            // Without preprocessing, a copy of the whole image is the only sub-image, and it pairs
            // with the single default CropMatrix at index 0.
            List<HImage> imgList = new List<HImage>() { inputImgSet.HImage.CopyImage() };
            List<CropMatrix> cropParams = new List<CropMatrix>() { new CropMatrix() };

            MLImageSet originImgSet = null;
            try
            {
                // An explicit detectionId wins; otherwise the first configuration bound to the
                // image's camera is used.
                if (!string.IsNullOrWhiteSpace(detectionId))
                    detectConfig = IConfig.DetectionConfigs.FirstOrDefault(u => u.Id == detectionId);
                else
                    detectConfig = IConfig.DetectionConfigs.FirstOrDefault(u => u.CameraId == inputImgSet.CameraId);
                
                // 如果网络检测配置为空，或网络检测配置没有检测工程
                if (detectConfig == null)
                {
                    // When no configuration matches, detectionId is searched for among the
                    // NetExecuteSetting entries of every configuration, so it can also name a
                    // single network step.
                    NetExecuteSetting netConfig = IConfig.DetectionConfigs.SelectMany(u => u.NetExecuteSettingCollection).FirstOrDefault(u => u.Id == detectionId);
                    if (netConfig == null)
                    {
                        errorMsg = inputImgSet.Id + "未能获取网络检测配置";
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, errorMsg);
                        throw new ProcessException(errorMsg);
                    }
                    // A ProductIndex of -1 maps to the first PID. Any index not covered by pidList
                    // throws, and the general catch turns that into NG results.
                    int i = netConfig.ProductIndex;
                    if (i == -1) i = 0;
                    
                    MLImageSet msEach = new MLImageSet(inputImgSet.HImage,
                        netConfig.DefectImageSaveOption, inputImgSet.Id, 0, i);
                    msEach.PID = pidList[i];
                    if (inputImgSet is MLImageSet tmp)
                        msEach.Prefix = tmp.Prefix;

                    // The single-step path runs on the uncropped input image and waits for it to
                    // finish. It returns straight away, skipping after-handling, group filters,
                    // display and CSV output.
                    RunCropImageEvaluate(detectResults, inputImgSet, msEach, new CropMatrix(), netConfig, timeoutConfirm, "", extraFolder, imagepath).Wait();
                    return detectResults.ToList();
                }
                else
                {
                    // 初始化检测配置失败或不使能时
                    if (!detectConfig.IsEnabled)
                    {
                        // A disabled configuration returns an empty list, not null, and produces
                        // no display or CSV output.
                        return new List<DetectResult>();
                    }
                    prefix = detectConfig.Name + "检测" + prefix;
                    // 生成原始图片的图片对象
                    originImgSet = new MLImageSet(inputImgSet, detectConfig.DefectImageSaveOption);
                    if (inputImgSet is MLImageSet tmp)
                    {
                        // When the input is already an MLImageSet, its image index, prefix and
                        // pixel size carry over to the wrapper.
                        originImgSet.ImageIndex = tmp.ImageIndex;
                        originImgSet.Prefix = tmp.Prefix;
                        originImgSet.PixelSize = tmp.PixelSize;
                    }
                    // A pixel size of exactly 1.0 is treated as unset, so the configuration's
                    // millimetre-per-pixel value replaces it.
                    if (originImgSet.PixelSize == 1.0f)
                    {
                        originImgSet.PixelSize = detectConfig.PixelSizeInMM;
                    }

                    #region # 分检测区域

                    // The stopwatch covers only preprocessing, so when no preprocessing path is
                    // configured the logged time is close to zero.
                    watchsum.Start();
                    if (!string.IsNullOrWhiteSpace(detectConfig.HalconAlgorithemPath_Pre))
                    {
                        // Halcon tools are keyed by procedure path. A path that is configured but
                        // not loaded fails the whole detection as a ProcessException, which gives
                        // NG for every PID.
                        if (!HalconToolCollection.ContainsKey(detectConfig.HalconAlgorithemPath_Pre))
                        {
                            throw new ProcessException($"{detectConfig.Name}未获取预处理算法");
                        }
                        var tool = HalconToolCollection[detectConfig.HalconAlgorithemPath_Pre].GetCurrentTool(detectConfig.HalconAlgorithemPath_Pre);
                        if (tool != null)
                        {
                            List<string> paramsLabel = new List<string>();
                            List<double> paramsPoint = new List<double>();
                            // The procedure always receives both defect inputs; they are empty
                            // arrays when no defect parameters are given.
                            if (inputDefectParams != null)
                            {
                                paramsLabel = inputDefectParams.Item1;
                                paramsPoint = inputDefectParams.Item2;
                            }
                            var paramsInDict = new Dictionary<string, HTuple>()
                            {
                               {"INPUT_Defect_Names",paramsLabel.ToArray()},
                               {"INPUT_Defect_Points",paramsPoint.ToArray()}
                            };
                            // 读取预处理结果
                            var dic = tool.RunProcedure(paramsInDict, new Dictionary<string, HObject>()
                                {
                                    {"INPUT_Image",originImgSet.HImage }
                                }, new List<string>() { "OUTPUT_Flag", "OUTPUT_Params" }, new List<string>() { "OUTPUT_Images" });
                            if (!dic.Item1)
                            {
                                throw new ProcessException(prefix + "预处理运行异常：" + dic.Item4);
                            }
                            // An empty OUTPUT_Flag becomes -999, which falls into the failure
                            // branch. A flag of 2 skips detection, a flag of 0 or below fails, and
                            // any other positive flag continues.
                            int flag = dic.Item2["OUTPUT_Flag"].Length > 0 ? dic.Item2["OUTPUT_Flag"].I : -999;
                            if (flag == 2)
                            {// 检测无需进行
                                // The skip path records an OK result for the first PID here. The
                                // PreTreatSkipDetectionException handler then adds one more OK
                                // result for every PID, so the first PID ends up with two.
                                detectResults.Add(new DetectResult()
                                {
                                    PID = pidList[0],
                                    DetectionName = detectConfig.Name,
                                    IsAfterTreatDone = true,
                                    IsNetCheckDone = true,
                                    IsPreTreatDone = true,
                                    IsSpecsOK = true,
                                    NetDetectResult = EnumHelper.ResultState.OK,
                                    ResultState = EnumHelper.ResultState.OK
                                });
                                throw new PreTreatSkipDetectionException($"{prefix}预处理运行成功，返回值{flag}，后续检测跳过");
                            }
                            else if (flag <= 0)
                            {// 失败
                                throw new ProcessException($"{prefix}预处理运行失败，返回值{flag}");
                            }
                            // From here on, the sub-images come only from the procedure output and
                            // replace the whole-image copy made earlier.
                            imgList = new List<HImage>();
                            // 获取输出obj
                            var outputimgs = dic.Item3["OUTPUT_Images"];
                            var objcount = outputimgs.CountObj();
                            // 获取合并参数
                            bool isMatrixMissing;
                            // isMatrixMissing reports that the procedure returned fewer matrices than crops.
                            // Identity matrices fill the gap, so cropParams always has objcount
                            // entries.
                            cropParams = CropMatrix.GenerateCropMatrixs(HalconHelper.HTupleToDouble(dic.Item2["OUTPUT_Params"]), objcount, out isMatrixMissing);
                            if (isMatrixMissing)
                            {
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"输出的切图转换矩阵不全，以单位矩阵替代");
                            }
                            // Listeners receive the crop matrices under the configuration Id
                            // before the sub-images are extracted.
                            OnCropParamsOutput?.Invoke(detectConfig.Id, cropParams);

                            // Halcon object indices are 1-based, so the loop runs from 1 to
                            // objcount. Each selected object is disposed once it has been
                            // converted.
                            for (int i = 1; i <= objcount; i++)
                            {
                                HOperatorSet.SelectObj(outputimgs, out HObject item, i);
                                var img = HalconHelper.ConvertHObjectToHImage(item);
                                imgList.Add(img);
                                item.Dispose();
                            }
                            outputimgs.Dispose();
                        }
                        else
                        {
                            throw new ProcessException($"{detectConfig.Name}未获取预处理算法");
                        }
                    }
                    watchsum.Stop();
                    int timePreTreatActual = (int)watchsum.ElapsedMilliseconds;
                    sumtime += (int)watchsum.ElapsedMilliseconds;

                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{prefix}切图预处理完成，耗时{timePreTreatActual}ms");

                    // Every configured ImageIndex must point at an existing sub-image. For
                    // example, settings that use indices 0 to 2 need at least 3 images. Max throws
                    // on an empty settings collection, and the general catch handles that.
                    var maxImgIndex = detectConfig.NetExecuteSettingCollection.Max(u => u.ImageIndex);
                    if (maxImgIndex >= imgList.Count)
                    {
                        throw new ProcessException($"{prefix}切图图片少于检测需求");
                    }

                    // This second timeout check comes after preprocessing. Because it returns from
                    // inside the try block, the catch blocks do not run.
                    if (timeoutConfirm?.IsTimeout == true) 
                    { 
                        if (isDisposeImage) 
                        { 
                            originImgSet.HImage.Dispose(); 
                            originImgSet.HImage = null; 
                        } 
                        return null; 
                    }

                    // With several distinct ProductIndex values (-1 counts as one) and only one
                    // PID, the PID is expanded. For example, "X" with 3 product groups becomes
                    // "X_1", "X_2", "X_3", so the 0-based ProductIndex can index pidList.
                    int productCount = detectConfig.NetExecuteSettingCollection.GroupBy(u => u.ProductIndex).Count();
                    if (productCount > 1 && pidList.Count == 1)
                    {
                        string pidCurr = pidList[0];
                        pidList.Clear();
                        for (int i = 1; i <= productCount; i++)
                            pidList.Add($"{pidCurr}_{i}");
                    }

                    // This only logs; execution continues, and the loop below then starts no
                    // tasks.
                    if (imgList == null || imgList.Count <= 0)
                    {
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"图片{originImgSet.Id}执行{detectConfig.Name}预处理未获取图片");
                    }
                    // 分检测区域的后续处理开始执行
                    List<Task> tasks = new List<Task>();
                    for (int imageIndex = 0; imageIndex < imgList.Count; imageIndex++)
                    {
                        // 获取当前图片要用的网络配置
                        var netConfig = detectConfig.NetExecuteSettingCollection.FirstOrDefault(u => u.ImageIndex == imageIndex);
                        if (netConfig == null)
                        {
                            netConfig = detectConfig.NetExecuteSettingCollection.FirstOrDefault(u => u.ImageIndex == -1);
                        }
                        if (netConfig == null)
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{originImgSet.Id}_{imageIndex} {detectConfig.Name}未能获取网络检测配置");
                            continue;
                        }
                        // productIndex已经进行下标处理
                        int i = netConfig.ProductIndex;
                        // A ProductIndex of -1 makes the product follow the image, so image 2 uses
                        // pidList[2]; pidList must therefore hold at least as many entries as the
                        // highest index used.
                        if (i == -1) i = imageIndex;
                        MLImageSet msEach = new MLImageSet(imgList[imageIndex],
                            netConfig.DefectImageSaveOption, originImgSet.Id, imgIndex: imageIndex, productIndex: i);
                        msEach.PID = pidList[i];
                        // For example, origin prefix "Cam1" with product 1 and image 3 gives
                        // "Cam1_P01_I03", and an empty origin prefix gives "P01_I03".
                        msEach.Prefix = $"{(string.IsNullOrWhiteSpace(originImgSet.Prefix) ? "" : originImgSet.Prefix + "_")}P{i.ToString().PadLeft(2, '0')}_I{imageIndex.ToString().PadLeft(2, '0')}";
                        msEach.PixelSize = originImgSet.PixelSize;
                        // The crop matrix is taken by sub-image index, so cropParams must have as
                        // many entries as imgList.
                        CropMatrix cropParam = cropParams[imageIndex];

                        // Each task receives both the whole-image set and its own sub-image set,
                        // and adds its results into the shared bag.
                        var task = RunCropImageEvaluate(detectResults, originImgSet, msEach, cropParam, netConfig, timeoutConfirm, detectConfig.Name, extraFolder,imagepath);
                        tasks.Add(task);
                    }
                    // If any task faults, WaitAll throws an AggregateException. The general catch
                    // then appends NG results for every PID alongside any results the tasks had
                    // already added.
                    Task.WaitAll(tasks.ToArray());
                    #endregion
                }
            }
            catch (PreTreatSkipDetectionException ptsEx)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, ptsEx.Message);
                pidList.ForEach(p => detectResults.Add(new DetectResult()
                {
                    PID = p,
                    IsSpecsOK = true,
                    IsPreTreatDone = true,
                    IsNetCheckDone = true,
                    IsAfterTreatDone = true,
                    ResultState = EnumHelper.ResultState.OK,
                }));
            }
            catch (ProcessException pErr)
            {
                // Setting errorMsg makes the display task show this message in large text instead
                // of the per-product summary.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, pErr.Message);
                errorMsg = pErr.Message;
                // IsPreTreatDone is false, so the after-handling step below skips these PIDs.
                pidList.ForEach(p => detectResults.Add(new DetectResult()
                {
                    PID = p,
                    IsPreTreatDone = false,
                    IsNetCheckDone = true,
                    IsAfterTreatDone = true,
                    ResultState = EnumHelper.ResultState.NG,
                }));
            }
            catch (Exception err)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, ExceptionHelper.GetExceptionMessage(err));
                errorMsg = err.Message;
                pidList.ForEach(p => detectResults.Add(new DetectResult()
                {
                    PID = p,
                    IsPreTreatDone = false,
                    IsNetCheckDone = true,
                    IsAfterTreatDone = true,
                    ResultState = EnumHelper.ResultState.NG,
                }));
            }

            // This third timeout check runs after detection and before grouping, after-handling
            // and output.
            if (timeoutConfirm?.IsTimeout == true) 
            { 
                if (isDisposeImage) 
                { 
                    originImgSet.HImage.Dispose(); 
                    originImgSet.HImage = null; 
                } 
                return null;
            }

            // 按产品分拣
            resultDictByPid = detectResults.GroupBy(d => d.PID)
                .ToDictionary(u => u.Key, u => u.ToList());
            Task.WaitAll(resultDictByPid.Select(r =>
            {
                // After-handling runs only for PIDs whose results all finished both preprocessing
                // and the network check. Other PIDs get an empty task, so WaitAll still receives
                // one task per PID.
                if (r.Value.All(u => u.IsPreTreatDone && u.IsNetCheckDone))
                {
                    string prefix_single = detectConfig.Name + "检测产品" + r.Key;
                    return RunOriginImageAfterHandle(originImgSet.HImage, detectConfig.HalconAlgorithemPath_After
                        , r.Value, cropParams, prefix_single, r.Key,
                        detectConfig.Name, detectConfig.IsOutputAfterHandleParas, detectConfig.IsOutputAfterHandleError, detectConfig.IsOutputAttachInfo, detectConfig.ISSfHandlestate);
                }
                else
                {
                    return Task.Run(() => { });
                }

            }).ToArray());
            #region 组级滤镜更新判定结果
            // Enabled group filters are grouped by ResultState and tried in ascending order of
            // that state. For each PID's results, the first filter whose FilterOperation returns
            // true stops all further filtering.
            if (detectConfig?.DefectGroupFilter_After.Count(u => u.IsEnabled) > 0)
            {
                var groupFiltersInGroup = detectConfig.DefectGroupFilter_After.Where(u => u.IsEnabled)
                    .GroupBy(u => u.ResultState).OrderBy(u => u.Key).ToList();
                resultDictByPid.Values.ToList().ForEach(d =>
                {
                    foreach (var group in groupFiltersInGroup)
                    {
                        bool isFilterPass = false;
                        foreach (var filter in group.ToList())
                        {
                            if (filter.FilterOperation(d))
                            {
                                isFilterPass = true;
                                break;
                            }
                        }
                        if (isFilterPass) break;
                    }
                    // Every network result and every detect result recomputes its state after
                    // filtering, whether or not any filter passed.
                    d.ForEach(d =>
                    {
                        d.ActionForAllNetResults(n => n.SetResult());
                        d.SetResult();
                    });
                });
            }
            #endregion
            // This display and save task is started without being awaited, so it runs on result
            // objects that the returned list also refers to.
            Task.Run(() =>
            {
                Stopwatch swDisplay = new Stopwatch();
                swDisplay.Start();
                bool isOk = detectResults.All(u => u.ResultState == EnumHelper.ResultState.OK);
                // For example, PIDs "X_1" and "X_2", configuration "Top" and image "A" with all
                // results OK give "X_1-X_2_Top_A_OK".
                string fileName = $"{String.Join("-", pidList)}_{detectConfig.Name}_{originImgSet.Id}_{(isOk ? "OK" : "NG")}";
                // The input set's display image is preferred and copied. When it is null, the
                // origin set builds its own display image.
                Bitmap previewImage = inputImgSet.GetDisplayImage();
                if (previewImage == null)
                {
                    originImgSet.ShowImage = originImgSet.GetDisplayImage();
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"获取图片{originImgSet.Id}_{originImgSet.PID}的显示信息为空");
                }
                else
                {
                    originImgSet.ShowImage = StaticHelper.CopyBitmap(previewImage);
                }
                // The image is disposed only after the display image has been produced from it.
                if (isDisposeImage) 
                { 
                    originImgSet.HImage.Dispose(); 
                    originImgSet.HImage = null; 
                }
                // The width comes from the image the set now shows, which is the fallback when the
                // input set gave no display image.
                int imgWidth = originImgSet.ShowImage.Width;
                // Text size and margin scale with the image width; for example, a width of 2000
                // gives an offset of 60 pixels.
                int fontSize = (int)(imgWidth * _fontSizeRatio);
                int offset = (int)((imgWidth) * 0.03);

                Color resultCodeFontColor = Color.White;
                Color? resultCodeBackColor = Color.Red;
                TextDisplay txt = null;
                // An error message is drawn at twice the normal font size, white on red.
                if (errorMsg != "")
                    txt = new TextDisplay(errorMsg, offset, offset, fontSize * 2, resultCodeFontColor, resultCodeBackColor);
                else
                {
                    if (resultDictByPid == null || resultDictByPid.Count == 0)
                        txt = new TextDisplay("未能获取产品信息", offset, offset, fontSize, resultCodeFontColor, resultCodeBackColor);
                    else
                    {
                        List<string> txtlist = new List<string>();
                        List<Color> colorlist1 = new List<Color>();
                        List<Color?> colorlist2 = new List<Color?>();
                        txt = new TextDisplay(offset, offset, fontSize, txtlist, colorlist1, colorlist2);

                        foreach (var pair in resultDictByPid)
                        {
                            var barCodes = pair.Value.Select(u => u.Barcode).Where(u => !string.IsNullOrWhiteSpace(u)).ToList();
                            // The product's main state is the lowest ResultState enum value among
                            // its results, so the order of the enum decides which state is shown.
                            var mainResState = pair.Value.GroupBy(u => u.ResultState).OrderBy(u => u.Key).First().First().ResultState;
                            var fontCfcb = EnumHelper.GetEnumSelectedFontColor(mainResState);
                            txt.AddText(pair.Key + " " + (mainResState).ToString(), fontCfcb[0], fontCfcb[1]);
                            if (barCodes.Count > 0)
                                txt.AddText(String.Join(" ", barCodes), fontCfcb[0], fontCfcb[1]);
                            // A spec is listed only if it is enabled and has a display setting. A
                            // measure result of true is shown in lime when IsShowWhenOK is set;
                            // any other result is shown white on red when IsShowWhenNG is set.
                            pair.Value.SelectMany(u => u.Specs).ToList().ForEach(s =>
                            {
                                if (!s.IsEnabled) return;
                                var found = IConfig.SpecDisplaySettings.FirstOrDefault(u => u.SpecCode == s.Code);
                                if (found != null)
                                {
                                    string str = $"\t{s.Code} {s.GetMeasureValueStr()} {s.GetMeasureResultStr()}";
                                    if (s.MeasureResult == true)
                                    {
                                        if (found.IsShowWhenOK)
                                        {
                                            txt.AddText(str, Color.Lime, Color.Transparent);
                                        }
                                    }
                                    else
                                    {
                                        if (found.IsShowWhenNG)
                                        {
                                            txt.AddText(str, Color.White, Color.Red);
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
                eleList.Add(txt);
                // The display option is looked up by the detectionId argument rather than the
                // configuration Id, with defaults when there is no match. Abandoned defect details
                // are not drawn.
                var detectEleDisplayOption = IConfig.DefectDisplayOptionCollection.FirstOrDefault(u => u.DetectionId == detectionId);
                if (detectEleDisplayOption == null)
                {
                    detectEleDisplayOption = new DefectDisplayOptionWithDetection();
                }
                var detectEle = GenerateDefectsDisplay(
                    detectResults.SelectMany(u => u.NetResults.SelectMany(n => n.DetectDetails.Where(a => !a.IsAbandoned)))
                    .ToList(), fontSize, detectEleDisplayOption);
                eleList.AddRange(detectEle);
                // previewImage may be null here, because the fallback image is stored only on
                // originImgSet.ShowImage.
                DetectionDisplay(detectConfig.Id, detectResults.ToList(), originImgSet.Id, previewImage, pidList, eleList, fileName);
                SaveDetectImage(originImgSet, detectResults.ToList(), detectEle, fileName, isDisposeImage, detectConfig.DefectImageSaveOption,extraFolder,true,imagepath);
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{prefix}显示输出和图片保存，耗时：{swDisplay.ElapsedMilliseconds}ms");
                
            });
            // CSV output runs on a second task that is not awaited, and only for configurations at
            // Level 1. The file names change daily.
            Task.Run(() =>
            {
                Stopwatch csvStopwatch = new Stopwatch();
                if (detectConfig.Level == 1 && resultDictByPid != null)
                {
                    string productCsvFileName = Name + "_ProductResult_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
                    foreach (var pair in resultDictByPid)
                    {
                        var mainResState = pair.Value.GroupBy(u => u.ResultState).OrderBy(u => u.Key).First().First().ResultState;
                        // The preprocessing, spec and network-check columns are computed over all
                        // results rather than only this PID's. The network state is the lowest
                        // NetDetectResult value.
                        var isPreTreatOK = detectResults.All(u => u.IsPreTreatDone);
                        var isSpecOK = detectResults.All(u => u.IsSpecsOK);
                        var netCheckResult = detectResults.GroupBy(u => u.NetDetectResult).OrderBy(u => u.Key).First().First().NetDetectResult;
                        string str_csv_pdc = $"{DateTime.Now.ToString("HH:mm:ss.fff")},{pair.Key},{""},{detectConfig.Name}," +
                            $"{mainResState},{(isPreTreatOK ? "OK" : "NG")},{(isSpecOK ? "OK" : "NG")},{netCheckResult},{String.Join(" ", pair.Value.GetDefectDescList().ToList())}";
                        CSVHelper.CSVOutputAsync(productCsvFileName, str_csv_pdc, Product_CSV_Head);

                        // 按产品区分，保存FAI数据
                        string specFileName = Name + "_Specs_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
                        // A spec row is written only when the spec is enabled and a display
                        // setting with IsDataOutput exists for its code.
                        pair.Value.SelectMany(u => u.Specs).ToList().ForEach(u =>
                        {
                            if (u.IsEnabled && IConfig.SpecDisplaySettings.Any(c => (c.SpecCode == u.Code && c.IsDataOutput)))
                            {
                                string str_csv = $"{DateTime.Now.ToString("HH:mm:ss.fff")},{pair.Key},{u.Code},{u.StandardValue},{u.Tolrenance_Positive},{u.Tolrenance_Negative},{u.GetMeasureValueStr()},{u.GetMeasureResultStr()}";
                                CSVHelper.CSVOutputAsync(specFileName, str_csv, FAI_CSV_Head);
                            }
                        });
                    }
                }
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{prefix}按照产品区分，保存整图的CSV数据，耗时：{csvStopwatch.ElapsedMilliseconds}ms");
            });
            // The returned list is a copy made at once, before the display and CSV tasks have
            // finished.
            return detectResults.ToList();
        }
    }
}
