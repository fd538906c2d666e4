/*
 * Tests the machine learning device through a Paddle driver subclass opened on temporary net
 * folders. The tests cover net loading and per-net classification, detection and segmentation, and
 * bitmap to HImage conversion with padded rows. They also cover the group filter, the pairing of
 * second-level with first-level defects, and synchronous and asynchronous detection runs with
 * their display event, saved images and CSV rows. The last test takes its image from a camera
 * registered in the global device list. NewPaddle and NewImage build the shared fixture;
 * HoldingPaddle lets a test keep a net's only pooled tool, and MemoryCamera serves a fixed Bitmap
 * and records the config uploaded to it.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Autofac;
using Calnoren.Common.Base;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Device.Paddle;
using Calnoren.UI.Model.Winform;
using Xunit;
using NetType = Calnoren.Device.Paddle.NetType;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    /// <summary>
    /// Paddle ML device (MachineLearningBase and the Paddle driver) on the model_infer stand-in, which
    /// marks dark regions (grey below 64) and classifies by mean grey.
    /// </summary>
    public class MLTests
    {
        /// <summary>Lets a test hold the pooled tool of a net.</summary>
        internal class HoldingPaddle : PaddleDriver
        {
            /// <summary>
            /// GetCurrentTool takes the tool from the net's pool; with MaxNum 1 from NewPaddle, the
            /// timeout test holds it this way so that a detection on Det cannot get a tool.
            /// </summary>
            public IMLVisionTool Take(string net) => MLVisionToolCollection[net].GetCurrentTool();
        }

        /// <summary>
        /// This camera returns Image on every snapshot and keeps the uploaded operation config in
        /// Uploaded, so a test can check what an ML run sent to it.
        /// </summary>
        internal class MemoryCamera : CameraBase
        {
            public Bitmap Image;
            public IOperationConfig Uploaded;
            public override IImageSet Snapshot(IOperationConfig config)
            {
                base.Snapshot(config);
                // Each snapshot converts the same Bitmap into a fresh HImage.
                return new ImageSet { HImage = Image.ConvertRGBImageToHImage() };
            }
            public override void Snapshot() { }
            public override IOperationConfig GetOperationConfigFromDevice() => Uploaded;
            public override void UploadOperationConfig(IOperationConfig config) => Uploaded = config;
            protected override void Init() { }
            protected override void Pause() { }
            protected override void Resume() { }
        }

        /// <summary>
        /// An image set with a null display image, used to check that detection is still shown and
        /// saved without one.
        /// </summary>
        internal class NoDisplayImageSet : ImageSet
        {
            public override Bitmap GetDisplayImage() => null;
        }

        /// <summary>Light 64x48 image with dark rectangles 10x8 at (5,5) and 6x6 at (40,30).</summary>
        internal static Bitmap NewImage(int light = 200)
        {
            var bmp = new Bitmap(64, 48, PixelFormat.Format24bppRgb);
            using var g = Graphics.FromImage(bmp);
            // Grey defaults to 200; passing 60 darkens the whole image, which the classification
            // check relies on.
            g.Clear(Color.FromArgb(light, light, light));
            // The two dark boxes cover 10 x 8 + 6 x 6 = 80 + 36 = 116 pixels, the area the
            // segmentation check expects.
            g.FillRectangle(Brushes.Black, 5, 5, 10, 8);
            g.FillRectangle(Brushes.Black, 40, 30, 6, 6);
            return bmp;
        }

        /// <summary>
        /// An opened Paddle device with nets Cls, Det, Seg (model files in their folders) and
        /// Missing (empty folder), one tool each; detection "D1" runs Det on the whole image.
        /// </summary>
        internal static HoldingPaddle NewPaddle(string dir, out DetectionConfig detection)
        {
            // Net creates the net's folder and writes empty files with the given names; Missing is
            // given none, so it has no model files.
            PaddleNetDefinition Net(string name, NetType type, params string[] files)
            {
                var folder = Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
                files.ToList().ForEach(f => File.WriteAllText(Path.Combine(folder, f), ""));
                // Detection nets map class 0 to Dark, and the other net types map class 1.
                return new PaddleNetDefinition
                {
                    Name = name, IsEnabled = true, ConfigFolder = folder, DetectionNetType = type, IsPaddleXMode = false,
                    DefectList = { new DefectDefinition { ClassNo = type == NetType.det ? 0 : 1, DefectName = "Dark" } },
                };
            }
            // These three file names are written into the folder of each net that should load.
            var model = new[] { "m.pdmodel", "m.pdiparams", "m.yml" };
            // D1 has one net setting, N1, which runs Det; the detection Id selects the whole
            // detection, and the net setting's Id selects N1 alone in the sync test.
            detection = new DetectionConfig
            {
                Name = "D1", IsEnabled = true,
                NetExecuteSettingCollection = { new NetExecuteSetting { Name = "N1", NetDefinitions = { new NetDefinitionWrap { NetDefinitionName = "Det" } } } },
            };
            // These save options, at detection and net level, produce the NG image files counted
            // in the sync test.
            detection.DefectImageSaveOption.IsSaveOriginImage = detection.DefectImageSaveOption.IsSaveImageWithDefects = true;
            detection.NetExecuteSettingCollection[0].DefectImageSaveOption.IsSaveOriginImage = true;
            // MaxNum 1 gives each net a single pooled tool, and DetectionTimeout 5000 bounds a
            // run's wait. Images go under the "img" folder, while the CSV files go under LogPath
            // in dated folders.
            var config = new PaddleInitialConfig
            {
                Name = "Paddle1", GPUNums = 0, LogPath = dir, ImageFolder = Path.Combine(dir, "img"), DetectionTimeout = 5000,
                NetToolPoolSetting = { MaxNum = 1 }, DetectionConfigs = { detection },
                NetCollections = { Net("Cls", NetType.clas, model), Net("Det", NetType.det, model), Net("Seg", NetType.seg, model), Net("Missing", NetType.det) },
            };
            var ml = new HoldingPaddle { InitialConfig = config };
            // Init and then Open, which loads the nets that have model files.
            ml.StateChange(DeviceState.DSInit);
            ml.StateChange(DeviceState.DSOpen);
            return ml;
        }

        /// <summary>
        /// Flattens all defect details of every net result of every detect result.
        /// </summary>
        static List<DefectDetail> Defects(List<DetectResult> results) =>
            results.SelectMany(r => r.NetResults.SelectMany(n => n.DetectDetails)).ToList();

        [Fact]
        public void StartLoadsTheNetsAndRunNetEvaluateClassifiesDetectsAndSegments()
        {
            var ml = NewPaddle(NewTempDir(), out _);
            Assert.Equal(DeviceState.DSOpen, ml.CurrentState);
            using var image = NewImage();
            using var darkImage = NewImage(60);
            var hImage = image.ConvertRGBImageToHImage();
            // The light image classifies as OK and the dark one as Dark; Det finds both boxes in
            // the order they were drawn; Seg returns one region of 116 pixels that covers both.
            Assert.Equal("OK", Assert.Single(ml.RunNetEvaluate("Cls", hImage).DetectDetails).ClassName);
            Assert.Equal("Dark", Assert.Single(ml.RunNetEvaluate("Cls", darkImage.ConvertRGBImageToHImage()).DetectDetails).ClassName);
            var boxes = ml.RunNetEvaluate("Det", hImage).DetectDetails.Select(d => (d.ClassName, d.Rect.X, d.Rect.Y, d.Rect.Width, d.Rect.Height));
            Assert.Equal(new[] { ("Dark", 5f, 5f, 10f, 8f), ("Dark", 40f, 30f, 6f, 6f) }, boxes);
            Assert.Equal(10 * 8 + 6 * 6, Assert.Single(ml.RunNetEvaluate("Seg", hImage).DetectDetails).Area);

            // an inference that throws gives null and its tool keeps working
            var failed = Task.Run(() => ((PaddleToolWrap)ml.Take("Seg")).Run(new byte[0], 0, 0, 1));
            Assert.True(failed.Wait(10000));
            Assert.Null(failed.Result);
            Assert.Single(ml.RunNetEvaluate("Seg", hImage).DetectDetails);
            // a net without model files has no tool
            Assert.Null(ml.RunNetEvaluate("Missing", hImage));
            ml.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, ml.CurrentState);
        }

        [Fact]
        public void BitmapsWithPaddedRowsConvertPixelForPixel()
        {
            // 3 pixels wide: 24-bit rows are padded to 12 bytes and 8-bit rows to 4; a 32-bit pixel has 4 bytes
            byte[] Plane(HalconDotNet.HTuple pointer) { var bytes = new byte[6]; Marshal.Copy((IntPtr)pointer, bytes, 0, 6); return bytes; }
            var levels = new byte[] { 0, 40, 80, 120, 160, 200 };
            // Both a padded 24-bit and a 32-bit bitmap must give red equal to levels and blue
            // equal to their complements; green is a constant 7 and is not checked.
            foreach (var format in new[] { PixelFormat.Format24bppRgb, PixelFormat.Format32bppArgb })
            {
                using var bmp = new Bitmap(3, 2, format);
                for (int i = 0; i < 6; i++)
                    bmp.SetPixel(i % 3, i / 3, Color.FromArgb(levels[i], 7, 255 - levels[i]));
                bmp.ConvertBitmapToHImage().GetImagePointer3(out var red, out _, out var blue, out _, out _, out _);
                Assert.Equal(levels, Plane(red));
                Assert.Equal(levels.Select(l => (byte)(255 - l)), Plane(blue));
            }
            // SetPixel does not write indexed formats, so the 8-bit bitmap is filled through
            // LockBits at Scan0 + row * Stride + column, skipping the padding byte at the end of
            // each 4-byte row.
            using var grey = new Bitmap(3, 2, PixelFormat.Format8bppIndexed);
            var data = grey.LockBits(new Rectangle(0, 0, 3, 2), ImageLockMode.WriteOnly, grey.PixelFormat);
            for (int i = 0; i < 6; i++)
                Marshal.WriteByte(data.Scan0 + i / 3 * data.Stride + i % 3, levels[i]);
            grey.UnlockBits(data);
            HalconDotNet.HOperatorSet.GetImagePointer1(grey.ConvertBitmapToHImage(), out var pointer, out _, out _, out _);
            Assert.Equal(levels, Plane(pointer));
        }

        [Fact]
        public void GroupFilterStampsOnlyTheDefectsOfTheOrBranchThatHolds()
        {
            var dark = new DefectDetail { ClassName = "Dark", FinalResult = ResultState.TBD };
            var result = new DetectResult();
            result.AddNetResult(new NetResult { DetectDetails = { dark } });
            // no Dark defect, or at most one Light one: the Dark branch fails, the Light branch holds
            var filter = new DefectsGroupFilter { ResultState = ResultState.OK };
            filter.GroupFilterConditionsCollection.Add(new DefectsGroupFilter.DefectGroupFilterConditions { FilterConditionCollection = {
                new DefectsGroupFilter.DefectGroupFilterCondition { DefectName = "Dark", MaxAmount = 0 },
                new DefectsGroupFilter.DefectGroupFilterCondition { DefectName = "Light" } } });
            // FilterOperation returns true because the Light condition holds, yet the Dark defect
            // keeps TBD: only defects of the branch that held are stamped, and that branch has
            // none.
            Assert.True(filter.FilterOperation(new List<DetectResult> { result }));
            Assert.Equal(ResultState.TBD, dark.FinalResult);
        }

        [Fact]
        public void SecondLevelDefectsPairWithFirstLevelOnesBelowAPairThatFails()
        {
            var ml = NewPaddle(NewTempDir(), out _);
            // Each box is a square at (x, 0) with side size; the id doubles as ClassName, so any
            // renaming shows in the asserts.
            DefectDetail Box(string id, float x, float size) => new DefectDetail { Id = id, ClassName = id, Rect = new PointRectangle(x, 0, size, size) };
            // overlaps: o1/c1 0.7 of each (highest sum, fails), o3/c3 all of c3 only (fails), o2/c2 all of o2 (matches)
            List<DefectDetail> First() => new List<DefectDetail> { Box("o1", 0, 10), Box("o2", 50, 10), Box("o3", 100, 20) };
            List<DefectDetail> Second() => new List<DefectDetail> { Box("c1", 3, 10), Box("c2", 50, 20), Box("c3", 100, 10) };
            // The pairing methods are non-public, so they are invoked through reflection on
            // MachineLearningBase by name and argument count.
            void Call(string name, params object[] args) =>
                typeof(MachineLearningBase).GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(ml, args);

            // kept first level: a matched first-level defect takes the second level's class
            var first = First();
            // The first-level list is changed in place: o2, matched to c2, takes its class, while
            // o1 and o3 keep their own.
            Call("InheritCheckKeepOriginDefect", Second(), first, InheriteOption.NoneInherite);
            Assert.Equal(new[] { "o1", "c2", "o3" }, first.Select(d => d.ClassName));
            // second level: a matched defect inherits the first level's name
            var second = Second();
            // From the second level, c2 and c3 take the names o2 and o3 while c1 keeps its own;
            // the two calls differ on the o3/c3 pair, where c3 lies wholly inside o3.
            Call("InheritDefectNameFrom1stNetResult", second, First(), InheriteOption.InheriteName);
            Assert.Equal(new[] { "c1", "o2", "o3" }, second.Select(d => d.ClassName));
        }

        [Fact]
        public void RunMLDetectionSyncGivesResultsDisplaySavedImagesAndCsvRows()
        {
            var dir = NewTempDir();
            var ml = NewPaddle(dir, out var detection);
            List<IShapeElement> shapes = null;
            var shown = new ManualResetEvent(false);
            // The test waits on the event instead of checking right after the call, because the
            // display can arrive after RunMLDetectionSync returns.
            ml.OnDetectionDisplay += (id, results, imageId, bitmap, pids, elements, info) => { shapes = elements; shown.Set(); };
            using var image = NewImage();
            var result = Assert.Single(ml.RunMLDetectionSync(new ImageSet { HImage = image.ConvertRGBImageToHImage(), PID = "P1" }, detectionId: detection.Id));
            // The light image still has its two dark boxes, so D1 ends NG with two defects, each
            // drawn as one polygon.
            Assert.Equal(("P1", "D1", ResultState.NG), (result.PID, result.DetectionName, result.ResultState));
            Assert.Equal(2, Defects(new List<DetectResult> { result }).Count);
            Assert.True(shown.WaitOne(10000));
            Assert.Equal(2, shapes.OfType<PolygonResultDisplay>().Count());

            var day = DateTime.Now.ToString("yyyyMMdd");
            Assert.True(WaitFor(() => Directory.GetFiles(Path.Combine(dir, "img", day), "P1_D1_*_NG*").Length == 3)); // whole image, its copy with the defects drawn, the crop
            // A CSV's name is built from the device name, the file kind and the date, inside a
            // dated folder under LogPath; a missing file reads as empty, so the condition stays
            // false until it exists.
            string Csv(string name) { var f = Path.Combine(dir, day, $"Paddle1_{name}_{day}.csv"); return File.Exists(f) ? File.ReadAllText(f) : ""; }
            // The product row holds the PID, the detection name and NG, and the record CSV gets
            // one Dark line per defect.
            Assert.True(WaitFor(() => Csv("ProductResult").Contains(",P1,,D1,NG")));
            Assert.True(WaitFor(() => Csv("DetectionRecord").Split('\n').Count(l => l.Contains("Dark")) == 2));

            // a net setting id runs that net alone; the extra folder takes its images
            var single = ml.RunMLDetectionSync(new ImageSet { HImage = image.ConvertRGBImageToHImage(), PID = "P2" }, detectionId: detection.NetExecuteSettingCollection[0].Id, extraFolder: "extra");
            Assert.Equal("N1", Assert.Single(single).DetectionName);
            Assert.True(WaitFor(() => Directory.Exists(Path.Combine(dir, "img", day, "extra")) && Directory.GetFiles(Path.Combine(dir, "img", day, "extra"), "P2_*").Length == 1));
            // an image set that gives no display image is still shown and saved
            shown.Reset();
            ml.RunMLDetectionSync(new NoDisplayImageSet { HImage = image.ConvertRGBImageToHImage(), PID = "P3" }, detectionId: detection.Id);
            Assert.True(shown.WaitOne(10000));
            Assert.True(WaitFor(() => Directory.GetFiles(Path.Combine(dir, "img", day), "P3_D1_*_NG*").Length == 3));
            // a second-level device (another ML device of the process) checks the defects again
            var second = NewPaddle(NewTempDir(), out var secondDetection);
            // The second device is found through the container's device list by the Id set as
            // MLSelection_After; DetectionSelection_After names which of its detections does the
            // recheck.
            GlobalVar.Container.Resolve<List<IDevice>>().Add(second);
            detection.NetExecuteSettingCollection[0].MLSelection_After = second.Id;
            detection.NetExecuteSettingCollection[0].DetectionSelection_After = secondDetection.Id;
            result = Assert.Single(ml.RunMLDetectionSync(new ImageSet { HImage = image.ConvertRGBImageToHImage() }, detectionId: detection.Id));
            // After the recheck there is still one net result, named D1, with both defects, and
            // the result is NG.
            Assert.Equal(("D1", 2, ResultState.NG), (result.NetResults.Single().NetName, result.NetResults.Single().DetectDetails.Count, result.ResultState));
            // an unknown detection gives an NG result
            Assert.Equal(ResultState.NG, Assert.Single(ml.RunMLDetectionSync(new ImageSet { HImage = image.ConvertRGBImageToHImage() }, detectionId: "none")).ResultState);
        }

        [Fact]
        public void RunMLDetectionAsyncGivesNullAfterTheConfiguredTimeout()
        {
            var ml = NewPaddle(NewTempDir(), out var detection);
            using var image = NewImage();
            // A 300 ms timeout, with Det's only tool held, makes the first async run wait out the
            // timeout and give null; the upper bound of the range leaves room for scheduling.
            ml.IConfig.DetectionTimeout = 300;
            var held = ml.Take("Det");
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Null(ml.RunMLDetectionAsync(new ImageSet { HImage = image.ConvertRGBImageToHImage() }, null, detection.Id).Result);
            Assert.InRange(watch.ElapsedMilliseconds, 300, 5000);
            // The held tool runs once before the second call, which then gets a result within 5000
            // ms with both defects.
            held.Run(image);
            ml.IConfig.DetectionTimeout = 5000;
            var results = ml.RunMLDetectionAsync(new ImageSet { HImage = image.ConvertRGBImageToHImage() }, null, detection.Id).Result;
            Assert.Equal(2, Defects(results).Count);
        }

        [Fact]
        public void RunTakesTheImageFromTheCameraOfTheOpConfig()
        {
            var ml = NewPaddle(NewTempDir(), out var detection);
            using var image = NewImage();
            // The camera joins the container's device list so that Run can find it by CameraId.
            var camera = new MemoryCamera { InitialConfig = new CameraInitialConfigBase { Name = "Cam" }, Image = image };
            GlobalVar.Container.Resolve<List<IDevice>>().Add(camera);
            var cameraOp = new CameraOperationConfigBase();
            // Run uploads CameraOpConfig to the camera, takes its snapshot and runs the detection;
            // Result 1 and DataObj holding the detect results show success.
            var response = ml.Run(new PaddleOperationConfig { CameraId = camera.Id, CameraOpConfig = cameraOp, DetectionId = detection.Id });
            Assert.Equal(1, response.Result);
            Assert.Same(cameraOp, camera.Uploaded);
            Assert.Equal(2, Defects((List<DetectResult>)response.DataObj).Count);
            // no such camera: the run fails
            Assert.Equal(-1, ml.Run(new PaddleOperationConfig { CameraId = "none", DetectionId = detection.Id }).Result);
        }
    }
}
