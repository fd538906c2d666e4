using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Device.HikCamera;
using HalconDotNet;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    /// <summary>
    /// The Hik driver against the MvCamCtrl stand-in (its GigE camera at 127.0.0.1, the default
    /// of CALNOREN_HIK_GIGE_IP). The stand-in's cameras are process-wide, so the tests share a class.
    /// </summary>
    public class HikCameraTests
    {
        /// <summary>
        /// The driver is only built here. Callers must still move it through DSInit and DSOpen.
        /// </summary>
        internal static HikCameraDriver NewCamera(string dir)
        {
            var config = (HikCameraInitialConfig)ConfigFactory.GetInitialConfig("HikCamera");
            config.Name = "Hik";
            config.HikCameraType = HikCameraType.Gige;
            config.CameraIP = "127.0.0.1";
            config.ImgDirectory = dir;
            config.GrapImageTimeout = 5000;
            var camera = (HikCameraDriver)DeviceFactory.GetDeviceInstanceByTypeName("HikCamera");
            camera.InitialConfig = config;
            return camera;
        }

        internal static string SaveImage(string dir, string name, Func<int, int, Color> pixel)
        {
            using var bmp = new Bitmap(24, 16);
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    bmp.SetPixel(x, y, pixel(x, y));
            string file = Path.Combine(dir, name);
            bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            return file;
        }

        [Fact]
        public void HikCameraOpensSetsExposureSnapsMonoAndColourAndPulsesALine()
        {
            var dir = NewTempDir();
            string lineLog = Path.Combine(dir, "lines.txt");
            // The line log path is set before the camera opens, and the pulse below is read back
            // from it.
            Environment.SetEnvironmentVariable("CALNOREN_HIK_LINE_LOG", lineLog);
            var camera = NewCamera(dir);
            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSOpen, camera.CurrentState);

            var op = (CameraOperationConfigBase)ConfigFactory.GetOperationConfig("HikCamera");
            Assert.IsType<HikCameraOperationConfig>(op);
            op.Exposure = 2500;
            op.Gain = 3.5f;
            camera.UploadOperationConfig(op);
            var read = (HikCameraOperationConfig)camera.GetOperationConfigFromDevice();
            // Reading the config back from the device shows that both values reached the camera.
            Assert.Equal((2500f, 3.5f), (read.Exposure, read.Gain));

            // a grey file comes as Mono8, a colour one as RGB8 that the SDK converts to BGR, and as
            // BayerRG8 that HALCON demosaics (exact on a plain colour)
            var grey = SaveImage(dir, "grey.png", (x, y) => Color.FromArgb(x * 10 + y, x * 10 + y, x * 10 + y));
            var colour = SaveImage(dir, "colour.png", (x, y) => Color.FromArgb(x * 10, y * 15, 255 - x * 5));
            var plain = SaveImage(dir, "plain.png", (x, y) => Color.FromArgb(200, 120, 40));
            foreach (var (file, pixel, channels) in new[] { (grey, null, 1), (colour, null, 3), (plain, "BayerRG8", 3) })
            {
                Environment.SetEnvironmentVariable("CALNOREN_HIK_IMAGE", file);
                Environment.SetEnvironmentVariable("CALNOREN_HIK_PIXEL", pixel);
                HImage image = camera.Snapshot(op).HImage;
                Assert.Equal(channels, image.CountChannels().I);
                using var expected = new Bitmap(file);
                using var actual = image.ConvertHImageToBitmap();
                Assert.Equal(expected.Size, actual.Size);
                for (int y = 0; y < expected.Height; y++)
                    for (int x = 0; x < expected.Width; x++)
                        Assert.Equal(expected.GetPixel(x, y).ToArgb(), actual.GetPixel(x, y).ToArgb());
            }

            // a 100 ms pulse on line 1
            camera.SetOutput(1, true, 100, true);
            // Each log line is split on spaces. Field 0 is compared as a number, and fields 2 and
            // 3 give the line name and its level.
            var changes = File.ReadAllLines(lineLog).Select(l => l.Split(' ')).ToList();
            Assert.Equal(new[] { "Line1 1", "Line1 0" }, changes.Select(c => c[2] + " " + c[3]));
            // The gap between the rise and the fall must be at least the requested 100.
            Assert.True(long.Parse(changes[1][0]) - long.Parse(changes[0][0]) >= 100);

            // the camera is open: the SDK refuses a second driver's open, which ends in DSExcept
            var other = NewCamera(dir);
            Exception error = null;
            // Open failures reach the handler rather than the caller, so the error is captured
            // here for the message checks.
            other.OnExceptionOccured = (t, e) => error = e;
            other.StateChange(DeviceState.DSInit);
            other.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSExcept, other.CurrentState);
            Assert.StartsWith("Open device failed", error.Message);
            // no camera at that address: Init fails
            other.IIConfig.CameraIP = "127.0.0.2";
            other.StateChange(DeviceState.DSInit);
            Assert.Equal(DeviceState.DSExcept, other.CurrentState);
            Assert.Contains("相机未能找到", error.Message);

            camera.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, camera.CurrentState);
        }

        [Fact]
        public void HikCameraContinuousModeDeliversFramesUntilSwitchedBack()
        {
            // The image and pixel variables set by the other test are cleared so this one does not
            // depend on test order.
            Environment.SetEnvironmentVariable("CALNOREN_HIK_IMAGE", null);
            Environment.SetEnvironmentVariable("CALNOREN_HIK_PIXEL", null);
            // the USB camera, found by its serial
            var camera = NewCamera(NewTempDir());
            camera.IIConfig.HikCameraType = HikCameraType.USB;
            camera.IIConfig.SerialNum = "USB0001";
            int frames = 0;
            // Frames are counted with Interlocked because they arrive on the driver's own thread.
            camera.OnShowImageOutput += (d, s) => Interlocked.Increment(ref frames);
            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);

            camera.OpMode = CameraOpMode.ContinuousMode;
            Assert.True(WaitFor(() => frames >= 3));
            camera.OpMode = CameraOpMode.SingleSnapShot;
            // The first sleep lets frames already in flight arrive before the count is taken. The
            // second sleep then checks that no new frames arrive.
            Thread.Sleep(300);
            int stopped = frames;
            Thread.Sleep(500);
            Assert.Equal(stopped, frames);
            // snapshots work again
            Assert.NotNull(camera.Snapshot(new HikCameraOperationConfig()).HImage);
            camera.StateChange(DeviceState.DSClose);
        }
    }
}
