using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Device.DeepVision_SR;
using HalconDotNet;
using Newtonsoft.Json.Linq;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Tests
{
    /// <summary>
    /// DeepVision SR line laser through the SR7LinkFunc stand-in, which scans the image file that
    /// CALNOREN_SSZN_IMAGE names.
    /// </summary>
    public class DeepVisionSRTests
    {
        [Fact]
        public void OpenSwitchJobSnapshotHeightImageAndTimeoutThenClose()
        {
            string dir = CommonTests.NewTempDir();
            string file = Path.Combine(dir, "scan.png");
            using (var bmp = new Bitmap(40, 30))
            {
                for (int y = 0; y < 30; y++)
                    for (int x = 0; x < 40; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(x * 5 + y, x * 5 + y, x * 5 + y));
                bmp.Save(file, ImageFormat.Png);
            }
            Environment.SetEnvironmentVariable("CALNOREN_SSZN_IMAGE", file);

            var device = (CameraBase)DeviceFactory.GetDeviceInstanceByTypeName("DeepVisionLineLaser");
            var config = (DeepVisionLineLaser_InitialConfig)ConfigFactory.GetInitialConfig("DeepVisionLineLaser");
            config.Name = "sr1";
            config.CameraIP = "127.0.0.1";
            config.DeviceId = 3;
            config.ImgDirectory = dir;
            config.GrapImageTimeout = 5000;
            device.InitialConfig = config;
            var logs = new ConcurrentQueue<LogMsg>();
            device.OnLog += logs.Enqueue;
            device.StateChange(DeviceState.DSInit);
            device.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSOpen, device.CurrentState);

            var op = (DeepVisionLineLaser_OperationConfig)ConfigFactory.GetOperationConfig("DeepVisionLineLaser");
            op.JobName = "5";
            device.UploadOperationConfig(op);
            Assert.Contains(logs, m => m.Msg.EndsWith("程序号已切换至5"));
            op.JobName = "64"; // the sensor holds programs 0..63
            device.UploadOperationConfig(op);
            Assert.Contains(logs, m => m.LogLevel == LogLevel.Exception && m.Msg.Contains("切换程序号64错误"));

            op.IsTriggerAction = true;
            op.IsSnapshotAction = true;
            op.ImageSaveOption.IsSaveOriginImage = true;
            var imageSet = (DualImageSet)device.Snapshot(op);
            HOperatorSet.GetImagePointer1(imageSet.HImage, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height);
            Assert.Equal(("int4", 40, 30), (type.S, width.I, height.I));
            var heights = new int[40 * 30];
            Marshal.Copy((IntPtr)pointer.L, heights, 0, heights.Length);
            // Index i maps to x = i % 40 and y = i / 40. For example, i = 41 gives 1*5+1 = 6.
            Assert.Equal(Enumerable.Range(0, 40 * 30).Select(i => i % 40 * 5 + i / 40), heights);
            Assert.Equal(0.02, (double)JObject.Parse(imageSet.ImageData)["Resolution_X"]);
            // the pseudo-colour image is saved under the image folder once the callback has made it
            Assert.True(CommonTests.WaitFor(() => Directory.GetFiles(dir, imageSet.Id + ".*", SearchOption.AllDirectories).Length == 1));

            // with intensity the height image gets the intensity as its second channel
            config.IsGrapIntensity = true;
            imageSet = (DualImageSet)device.Snapshot(op);
            Assert.Equal(2, imageSet.HImage.CountChannels().I);

            // a hardware trigger sends nothing, so no batch comes
            config.TriggerSource = DVTriggerSource.Hardware;
            config.GrapImageTimeout = 300;
            var ex = Assert.Throws<Exception>(() => device.Snapshot(op));
            Assert.Contains("超时", ex.Message);

            device.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, device.CurrentState);
            Assert.DoesNotContain(logs, m => m.LogLevel == LogLevel.Error);
        }
    }
}
