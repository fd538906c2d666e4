/*
 * Runs one machine-learning detection and prepares its results for display. RunWrap finds the
 * configured camera unless the image is offline, gets an image through CollectHImage, passes it to
 * RunMLDetectionSync, frees the image and wraps the defect list in a logged ResponseMessage.
 * GenerateDefectsDisplay turns defect details into labelled polygon shapes coloured from the nets'
 * defect definitions, and GetIndicators splits a Halcon tuple into indicator shapes. FillSpecs and
 * FillSpecResults first collect enabled specs and then give each one its output value by index.
 */
using HalconDotNet;
using Newtonsoft.Json;
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System.Collections.Concurrent;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;
using System.Diagnostics;
using System.Drawing;
using Calnoren.UI.Model.Winform.Dialog;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base;

public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
{
    public class InheritCompareSet
    {
        public double Score { get; set; }
        public double RatioOrigin { get; set; }
        public double RatioCur { get; set; }
        public DefectDetail CurDefect { get; set; }
        public DefectDetail OriginDefect { get; set; }
    }
    protected Dictionary<string, ToolPool<IMLVisionTool>> MLVisionToolCollection = new();
    protected Dictionary<string, ToolPool<HDevEngineTool>> HalconToolCollection = new();

    protected override ResponseMessage RunWrap(IOperationConfig config)
    {
        var ret = new ResponseMessage();
        // The `as` cast yields null for any other config type, which goes to the else branch and
        // logs the serialized config.
        var opConfig = config as MLOperationConfigBase;
        if (opConfig != null)
        {
            try
            {
                CameraBase? camera = null;
                // Offline runs leave camera null, since CollectHImage then takes the image from a
                // dialog.
                if (opConfig.IsImageOffline == false)
                {
                    using (var scope = GlobalVar.Container.BeginLifetimeScope())
                    {
                        var devices = scope.Resolve<List<IDevice>>();
                        // A missing Id or a device that is not a CameraBase gives null here, and
                        // CollectHImage then throws a ProcessException, which the catch turns into
                        // Result -1.
                        camera = devices.FirstOrDefault(u => u.Id == opConfig.CameraId) as CameraBase;
                    }
                }
                var imageSet = CollectHImage(camera, (opConfig.CameraOpConfig as CameraOperationConfigBase)?.ImageSaveOption,
                    opConfig.CameraOpConfig, opConfig.IsImageOffline);
                var defects = RunMLDetectionSync(imageSet, opConfig.PIDs, opConfig.DetectionId);
                // The image is freed as soon as detection returns, and the reference is cleared so
                // imageSet keeps no disposed HImage.
                imageSet.HImage?.Dispose();
                imageSet.HImage = null;
                // Only a null list counts as failure; an empty list still gives Result 1 with an
                // empty result text.
                if (defects != null)
                {
                    ret.DataObj = defects;
                    ret.Result = 1;
                    ret.Message =
                        $"检测完成，结果：{string.Join(" ", defects.Select(u => u.ResultState.GetEnumDescription()))}";
                }
                else
                {
                    ret.Result = -1;
                    ret.Message = "检测结果为空";
                }
            }
            catch (Exception ex)
            {
                ret.Result = -1;
                ret.Message = $"检测异常。{ex.GetExceptionMessage()}";
            }
        }
        else
        {
            ret.Result = -1;
            ret.Message = $"传入配置类型错误。{JsonConvert.SerializeObject(config)}";
        }

        // Logs the outcome of all three branches: success, exception and wrong config type.
        LogAsync(DateTime.Now, LogLevel.Information, ret.GetDisplayText());
        return ret;
    }
    /// <summary>
    /// 生成缺陷显示图形
    /// </summary>
    /// <returns></returns>
    public List<IShapeElement> GenerateDefectsDisplay(List<DefectDetail> defectsInOriginImage, int fontSize, DefectDisplayOption defectDisplayOption)
    {
        // The option's font size replaces the argument only when it is positive.
        if (defectDisplayOption.FontSize > 0)
        {
            fontSize = defectDisplayOption.FontSize;
        }
        var defectsToUI = defectsInOriginImage.Select(u =>
        {
            // Takes the first definition, across all nets, whose ShowName equals the class name;
            // without one the shape stays red and filled.
            var defDefine = IConfig.NetCollections.SelectMany(d => d.DefectList).FirstOrDefault(d => d.ShowName == u.ClassName);
            var color = Color.Red;
            var isFilled = true;
            if (defDefine != null)
            {
                color = defDefine.DisplayColor;
                isFilled = defDefine.IsFilled;
            }

            // An OK final result overrides any definition colour with a lime outline.
            if (u.FinalResult == ResultState.OK)
            {
                color = Color.Lime;
                isFilled = false;
            }
            // Parts are appended in a fixed order, each after a space. With name, area and
            // probability on, "Scratch" of area 123.4 and probability 0.876 gives "Scratch 123
            // 0.88"; with the name off the text starts with a space.
            string attachInfo = "";
            if (defectDisplayOption.IsShowDefectName)
            {
                attachInfo += u.ClassName;
            }
            if (defectDisplayOption.IsShowDefectArea)
            {
                attachInfo += $" {u.Area:f0}";
            }
            if (defectDisplayOption.IsShowDefectAreaInMM)
            {
                attachInfo += $" {u.AreaInActual:f2}";
            }
            if (defectDisplayOption.IsShowDefecLocaiton)
            {
                attachInfo += $" {u.Rect.X:f0}-{u.Rect.Y:f0}";
            }
            if (defectDisplayOption.IsShowProbability)
            {
                attachInfo += $" {u.Probability:f2}";
            }
            if (defectDisplayOption.IsShowAttachInfo && string.IsNullOrWhiteSpace(u.AttachInfo) == false)
            {
                attachInfo += $" {u.AttachInfo}";
            }
            // When every flag is off, or only empty parts were added, the class name is used as
            // the label.
            if (string.IsNullOrWhiteSpace(attachInfo))
            {
                attachInfo = u.ClassName;
            }
            var shape = new PolygonResultDisplay(u, attachInfo, color, isFilled, fontSize);
            shape.State = ElementState.Normal;
            // ToUpper makes the match case-insensitive, so "ok" is hidden too; hidden shapes are
            // dropped below.
            if (u.ClassName.ToUpper() == "OK")
            {
                shape.IsShowing = false;
            }

            return shape;
        }).ToList<IShapeElement>();
        defectsToUI.RemoveAll(x => !x.IsShowing);
        return defectsToUI;
    }

    /// <summary>
    /// Virtual, so subclasses can replace the handling; otherwise it only raises OnDetectionDisplay
    /// when a handler is attached.
    /// </summary>
    public virtual void DetectionDisplay(string detectId, List<DetectResult> resultList, string imageId, Bitmap image,
        List<string> pidList, List<IShapeElement> defects, string imageInfo)
    {
        OnDetectionDisplay?.Invoke(detectId, resultList, imageId, image, pidList, defects, imageInfo);
    }
    protected void FillSpecs(List<ISpec> detectSpec, List<ISpec> specSource)
    {
        // Disabled specs are skipped; for each enabled one, the result of Copy cast to Spec is
        // added to detectSpec.
        specSource.ForEach(s =>
        {
            if (s.IsEnabled == false) return;
            var spec = s.Copy() as Spec;
            detectSpec.Add(spec);
        });
    }
    protected void FillSpecResults(List<ISpec> detectSpec, List<double> results)
    {
        detectSpec.ForEach(s =>
        {
            if (s.IsEnabled == false) return;
            // OutputIndex picks the matching entry in results; when the list is too short,
            // ActualValue is left unchanged.
            if (results.Count > s.OutputIndex)
            {
                s.ActualValue = results[s.OutputIndex];
            }
        });
    }

    protected void GetIndicators(List<IShapeElement> defects, HTuple indicatorTuples)
    {
        if (indicatorTuples.Length > 0)
        {
            var doubleTuples = HalconHelper.HTupleToDouble(indicatorTuples);
            List<double> temp = new List<double>();
            doubleTuples.ForEach(u =>
            {
                // -999 separates groups. For example, [1, 2, -999, 3, 4] yields indicators from
                // [1, 2] and [3, 4]. Two separators in a row pass an empty list to the factory.
                if (u != -999)
                {
                    temp.Add(u);
                }
                else
                {
                    var indicator = IndicatorFactory.GetIndicatorByTuple(new List<double>(temp));
                    defects.Add(indicator);
                    temp = new List<double>();
                }
            });
            // Values after the last separator, or a tuple with no separator at all, still form a
            // final indicator.
            if (temp.Count > 0)
            {
                var indicator = IndicatorFactory.GetIndicatorByTuple(new List<double>(temp));
                defects.Add(indicator);
            }
        }
    }

    private float _fontSizeRatio = 0.026f;
    #region seam patch
    #region template need
    /// <summary>
    /// Five events, each created unsignaled, so WaitOne blocks until Set is called.
    /// </summary>
    protected List<ManualResetEvent> _TransmitHandle = new List<ManualResetEvent> {
        new ManualResetEvent(false),
        new ManualResetEvent(false),
        new ManualResetEvent(false),
        new ManualResetEvent(false),
        new ManualResetEvent(false),
    };
    List<List<double>> TransmitDatas = new List<List<double>>
    {
        new List<double>(),
        new List<double>(),
        new List<double>(),
        new List<double>(),
        new List<double>()
    };
    CSVHelper CSVHelper = new CSVHelper();
    /// <summary>
    /// LongRunning hints that tasks started by this factory should get their own threads rather
    /// than thread-pool threads.
    /// </summary>
    TaskFactory Factory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.LongRunning);
    #endregion
    #endregion

    protected IImageSet CollectHImage(CameraBase camera, ImageSaveOption saveOption,
        IOperationConfig opConfig, bool isOfflineImage = false, [CallerMemberName] string methodCode = "")
    {
        IImageSet imageSet = null;
        if (isOfflineImage)
        {
            using (OfflineImageFrm frm = new OfflineImageFrm())
            {
                // Cancelling the dialog throws, so the offline path returns an image set or raises
                // an exception.
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    imageSet = new ImageSet();
                    // The offline path supplies a default save option when none is configured.
                    imageSet.ImageSaveOption = saveOption ?? new ImageSaveOption();

                    imageSet.HImage = frm.HImg;
                }
                else
                {
                    throw new ProcessException("未能获取离线图片！");
                }
            }
        }
        else
        {
            if (camera == null)
            {
                throw new ProcessException("未能获取相机对象");
            }
            // The measured time covers the config upload, both delays and the snapshot.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            if (opConfig != null)
            {
                // The config is uploaded before Snapshot so the capture uses it.
                camera.UploadOperationConfig(opConfig);
            }
            var cameraOpConfig = opConfig as CameraOperationConfigBase;
            // For a config that is not a CameraOperationConfigBase the comparison is on null and
            // is false, so no delay runs; the delays are milliseconds that block the calling
            // thread.
            if (cameraOpConfig?.DelayBefore > 0)
            {
                Thread.Sleep(cameraOpConfig.DelayBefore);
            }
            imageSet = camera.Snapshot(opConfig);
            if (cameraOpConfig?.DelayAfter > 0)
            {
                Thread.Sleep(cameraOpConfig.DelayAfter);
            }
            stopwatch.Stop();
            LogAsync(DateTime.Now, LogLevel.Information, $"{methodCode}采图耗时:{stopwatch.ElapsedMilliseconds}ms");
        }
        return imageSet;
    }
}
