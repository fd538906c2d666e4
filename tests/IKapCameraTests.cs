/*
 * Drives the IKap camera driver, built through the factories, once over a GigE interface and once
 * over a CXP board, and checks each frame against an image the test generates. UseImage writes a
 * 40 x 30 PNG and puts its path in CALNOREN_IKAP_IMAGE before Open runs. Open takes a fresh config
 * through Init and then Open, and collects driver errors through OnExceptionOccured rather than
 * letting them throw. Snap builds a triggered snapshot operation, and Plane copies one 1200-byte
 * channel out of a Halcon image pointer so it can be compared with a generated plane.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Device.IKAPCamera;
using HalconDotNet;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    /// <summary>
    /// The IKap camera through the IKapC / IKapBoard stand-ins, which send the pixels of the
    /// file named by CALNOREN_IKAP_IMAGE.
    /// </summary>
    public class IKapCameraTests
    {
        /// <summary>Writes a 40 x 30 image and returns its pixels as R, G, B planes.</summary>
        private static byte[][] UseImage(bool colour)
        {
            // Each plane holds 40 x 30 = 1200 bytes, one per pixel in row-major order.
            var planes = new[] { new byte[1200], new byte[1200], new byte[1200] };
            var path = Path.Combine(NewTempDir(), "ikap.png");
            using (var bmp = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
            {
                for (int i = 0; i < 1200; i++)
                {
                    // The byte cast wraps, so values repeat along the image: i = 40 (x 0, y 1)
                    // gets 280 mod 256 = 24 in red.
                    planes[0][i] = (byte)(i * 7);
                    // In grey mode green and blue copy red, so every pixel has R = G = B and a
                    // one-channel frame can be compared with plane 0 alone.
                    planes[1][i] = colour ? (byte)(i * 3 + 50) : planes[0][i];
                    planes[2][i] = colour ? (byte)(255 - i) : planes[0][i];
                    // Index i maps to x = i % 40 and y = i / 40, so i = 45 lands at (5, 1), the
                    // same row-major order Plane reads back.
                    bmp.SetPixel(i % 40, i / 40, Color.FromArgb(planes[0][i], planes[1][i], planes[2][i]));
                }
                bmp.Save(path, ImageFormat.Png);
            }
            // The variable is process-wide and stays set for later tests until another call
            // replaces it.
            Environment.SetEnvironmentVariable("CALNOREN_IKAP_IMAGE", path);
            return planes;
        }

        private static byte[] Plane(HTuple pointer)
        {
            var bytes = new byte[1200];
            // The copy length is fixed at 1200, so it matches only the 40 x 30 images UseImage
            // writes.
            Marshal.Copy((IntPtr)pointer, bytes, 0, bytes.Length);
            return bytes;
        }

        private static (CameraBase camera, IKAPCameraInitialConfig config, List<Exception> errors) Open(string serial, IKapCameraInterface cameraInterface)
        {
            var config = (IKAPCameraInitialConfig)ConfigFactory.GetInitialConfig("IKAPCamera");
            config.SerialNum = serial;
            config.CameraInterface = cameraInterface;
            config.LogPath = NewTempDir();
            var camera = (CameraBase)DeviceFactory.GetDeviceInstanceByTypeName("IKAPCamera");
            camera.InitialConfig = config;
            var errors = new List<Exception>();
            // Errors are gathered in this list so that Open and each test can assert it is still
            // empty.
            camera.OnExceptionOccured = (t, ex) => errors.Add(ex);
            // Init has to come before Open; both transitions must pass without a reported error
            // for the asserts below to hold.
            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);
            Assert.Empty(errors);
            Assert.Equal(DeviceState.DSOpen, camera.CurrentState);
            return (camera, config, errors);
        }

        private static IImageSet Snap(CameraBase camera)
        {
            var op = (IKAPCameraOperationConfig)ConfigFactory.GetOperationConfig("IKAPCamera");
            op.IsTriggerAction = true;
            op.IsSnapshotAction = true;
            return camera.Snapshot(op);
        }

        [Fact]
        public void GigeCameraSetsExposureSnapsTheFileAndCloses()
        {
            var rgb = UseImage(true);
            var (camera, config, errors) = Open("IKG-0001", IKapCameraInterface.Gige);

            // The uploaded exposure is read back from the device, so 250.5 must round-trip exactly
            // as a float.
            camera.UploadOperationConfig(new IKAPCameraOperationConfig { Exposure = 250.5f });
            Assert.Equal(250.5f, ((CameraOperationConfigBase)camera.GetOperationConfigFromDevice()).Exposure);

            // back from continuous mode, the stream runs again
            camera.OpMode = CameraOpMode.ContinuousMode;
            var image = Snap(camera).HImage;
            // Three channels are read, so the GigE frame must come back as colour with width 40,
            // height 30 and each plane byte-equal to the generated one.
            image.GetImagePointer3(out HTuple r, out HTuple g, out HTuple b, out _, out HTuple width, out HTuple height);
            Assert.Equal((40, 30), (width.I, height.I));
            Assert.Equal(rgb, new[] { Plane(r), Plane(g), Plane(b) });

            // a trigger source changed while open reaches the camera: frame trigger off, frames run freely
            var frames = 0;
            // Each output frame bumps the counter; reaching two within 3000 ms shows frames keep
            // coming with no trigger.
            camera.OnImageSetOutput = (d, s) => frames++;
            config.IsEnableFrameTrigger = false;
            config.TriggerSource = IKAPTriggerSource.Line3;
            Assert.True(WaitFor(() => frames >= 2, 3000));

            camera.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, camera.CurrentState);
            Assert.Empty(errors);
        }

        [Fact]
        public void CxpBoardCameraSnapsTheFileAndCloses()
        {
            // Only plane 0 is kept because in grey mode all three planes are equal.
            var grey = UseImage(false)[0];
            var (camera, _, errors) = Open("IKX-0001", IKapCameraInterface.CXP);

            // Snapshot() triggers through the board too; its frame is shown without an image set
            IImageSet shown = null;
            camera.OnImageSetOutput = (d, s) => shown = s;
            camera.Snapshot();
            Assert.True(WaitFor(() => shown != null, 3000));
            // The frame from a bare Snapshot() arrives in a set whose HImage is null, so only its
            // arrival is checked.
            Assert.Null(shown.HImage);

            var image = Snap(camera).HImage;
            // GetImagePointer1 reads a single channel, so the CXP frame is expected as one grey
            // plane.
            HOperatorSet.GetImagePointer1(image, out HTuple pointer, out _, out _, out _);
            Assert.Equal(grey, Plane(pointer));

            camera.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, camera.CurrentState);
            Assert.Empty(errors);
        }
    }
}
