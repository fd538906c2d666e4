using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Device.InsCamera;
using HalconDotNet;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Tests
{
    public class InsCameraTests
    {
        const int W = 24, H = 16;

        /// <summary>Writes the image the stand-in camera scans (R = 10x, G = 15y, B = 7x + 3y); returns its grey levels and blue plane.</summary>
        static (byte[] grey, byte[] blue) UseImage()
        {
            var path = Path.Combine(CommonTests.NewTempDir(), "ins.png");
            var grey = new byte[W * H];
            var blue = new byte[W * H];
            using (var bmp = new Bitmap(W, H, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                    {
                        var c = Color.FromArgb(10 * x, 15 * y, 7 * x + 3 * y);
                        bmp.SetPixel(x, y, c);
                        grey[y * W + x] = (byte)((c.R + c.G + c.B) / 3);
                        blue[y * W + x] = c.B;
                    }
                bmp.Save(path, ImageFormat.Png);
            }
            Environment.SetEnvironmentVariable("CALNOREN_INS_IMAGE", path);
            return (grey, blue);
        }

        static byte[] Pixels(HImage image)
        {
            HOperatorSet.GetImagePointer1(image, out var p, out _, out var w, out var h);
            var pixels = new byte[w.I * h.I];
            Marshal.Copy((IntPtr)p, pixels, 0, pixels.Length);
            return pixels;
        }

        static InsCameraDriver Create(Action<InsCameraInitialConfig> setup)
        {
            // as in the program, WinForms is up before OpenCvSharp loads: Mono's WinForms initialises GTK 2,
            // which cannot start once libOpenCvSharpExtern has brought GTK 3 into the process
            new Control().Dispose();
            var cfg = (InsCameraInitialConfig)ConfigFactory.GetInitialConfig("InsCamera");
            cfg.Name = "ins";
            cfg.SerialNum = "INS-SIM-0001";
            cfg.Lines = H;
            setup(cfg);
            var camera = (InsCameraDriver)DeviceFactory.GetDeviceInstanceByTypeName("InsCamera");
            camera.InitialConfig = cfg;
            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);
            return camera;
        }

        [Fact]
        public void OpenSnapshotWithFusionImagesAndClose()
        {
            var (grey, blue) = UseImage();
            // a serial number no camera has: opening fails
            var camera = Create(c => { c.SerialNum = "INS-NONE"; c.IsFusionEnable = true; });
            Assert.Equal(DeviceState.DSExcept, camera.CurrentState);
            camera.IIConfig.SerialNum = "INS-SIM-0001";
            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSOpen, camera.CurrentState);
            try
            {
                // the frame scanned on start is queued; the snapshot drops it and triggers its own
                Assert.True(CommonTests.WaitFor(() => camera.ImageSetQueue.Count == 1));
                var set = Assert.IsType<MultiImageSet>(camera.Snapshot(ConfigFactory.GetOperationConfig("InsCamera")));
                Assert.Equal(grey, Pixels(set.HImage));
                // default outputs: albedo (0) and normal Z (5) only
                Assert.Equal(8, set.FusionImages.Count);
                Assert.Equal(grey, Pixels(set.FusionImages[0]));
                Assert.Equal(blue, Pixels(set.FusionImages[5]));
                Assert.Equal(6, set.FusionImages.Count(f => f == null));
                // saved through the image-set interface, as the ML save does: the image and both fusion outputs
                var dir = CommonTests.NewTempDir();
                ((IImageSet)set).SaveImage(dir);
                Assert.Equal(new[] { ".fusion0", ".fusion5", ".org1" }, Directory.GetFiles(dir).Select(Path.GetExtension).OrderBy(e => e));
            }
            finally
            {
                camera.StateChange(DeviceState.DSClose);
            }
            // closing released the camera, so it opens again
            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSOpen, camera.CurrentState);
            camera.StateChange(DeviceState.DSClose);
        }

        [Fact]
        public void LedModeChangeRestartsAcquisition()
        {
            var (grey, _) = UseImage();
            var camera = Create(c => c.IsFusionEnable = false);
            try
            {
                var op = ConfigFactory.GetOperationConfig("InsCamera");
                var set = (IImageSet)camera.Snapshot(op);
                Assert.Equal(grey, Pixels(set.HImage));
                Assert.Null(set.HImage_2);

                // a bare snapshot shows its frame and leaves the mode on single snapshots
                IImageSet shown = null;
                camera.OnShowImageOutput += (d, s) => shown = s;
                camera.Snapshot();
                Assert.True(CommonTests.WaitFor(() => shown?.ShowImage != null));
                Assert.Equal(grey[2 * W + 3], shown.ShowImage.GetPixel(3, 2).R);
                Assert.Equal(CameraOpMode.SingleSnapShot, camera.OpMode);

                // three light routes: the camera takes the mode only while stopped, then delivers the second buffer
                camera.IIConfig.TriggerMode = TriggerMode.TripleIndependentBrightness;
                camera.OpMode = CameraOpMode.ContinuousMode;
                camera.OpMode = CameraOpMode.SingleSnapShot;
                set = camera.Snapshot(op);
                Assert.Equal(grey, Pixels(set.HImage_2));
            }
            finally
            {
                camera.StateChange(DeviceState.DSClose);
            }
        }
    }
}
