// Stand-in for the Sszn SR7LinkFunc wrapper of the DeepVision SR7 line laser (the vendor's SR7Link
// library is not available here); it holds only the members DeepVisionLineLaser_Driver calls.
// The sensor keeps per device id what the driver sets (connection, batch callback, measuring)
// and accepts programs 0..63. On SR7IF_TriggerOneBatch it builds one batch from the image file
// named by the environment variable CALNOREN_SSZN_IMAGE (a generated gradient of 800 x 600 when
// unset): the image width is the number of points per profile, its height the number of
// profiles, each point's height (int) and intensity (byte) is the pixel's grey level. The batch
// goes to the registered callback on another thread, as the device does; a file that is missing
// or no image fails the trigger. Functions return 0 on success, else a negative error code.
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Sszn
{
    public delegate void SR7IF_BatchOneTimeCallBack(IntPtr info, IntPtr data);

    public struct SR7IF_ETHERNET_CONFIG
    {
        public byte[] abyIpAddress;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SR7IF_STR_CALLBACK_INFO
    {
        public int xPoints;
        public int BatchPoints;
        public uint BatchTimes;
        public double xPixth;
        public uint startEncoder;
        public int HeadNumber;
        public int returnStatus;
    }

    public static class SR7LinkFunc
    {
        private const int ErrorNotOpen = -1;
        private const int ErrorParameter = -2;
        private const int ErrorNotMeasuring = -3;
        private const int ErrorNoImage = -4;
        /// <summary>The sensor holds programs 0..63.</summary>
        private const int ProgramCount = 64;
        /// <summary>X pitch of the sensor head in mm per point.</summary>
        private const double XPitch = 0.02;

        private class Sensor
        {
            public SR7IF_BatchOneTimeCallBack Callback;
            public bool Measuring;
            public uint BatchTimes;
        }

        private class Batch
        {
            public IntPtr Profile;
            public IntPtr Intensity;
        }

        private static readonly ConcurrentDictionary<int, Sensor> _sensors = new ConcurrentDictionary<int, Sensor>();
        private static readonly ConcurrentDictionary<IntPtr, Batch> _batches = new ConcurrentDictionary<IntPtr, Batch>();

        public static int SR7IF_EthernetOpen(int lDeviceId, ref SR7IF_ETHERNET_CONFIG pEthernetConfig)
        {
            if (pEthernetConfig.abyIpAddress == null || pEthernetConfig.abyIpAddress.Length != 4)
                return ErrorParameter;
            _sensors[lDeviceId] = new Sensor();
            return 0;
        }

        public static int SR7IF_CommClose(int lDeviceId)
        {
            return _sensors.TryRemove(lDeviceId, out _) ? 0 : ErrorNotOpen;
        }

        public static int SR7IF_SwitchProgram(int lDeviceId, int No)
        {
            if (!_sensors.ContainsKey(lDeviceId))
                return ErrorNotOpen;
            return No < 0 || No >= ProgramCount ? ErrorParameter : 0;
        }

        public static int SR7IF_SetBatchOneTimeDataHandler(int lDeviceId, SR7IF_BatchOneTimeCallBack CallFunc)
        {
            if (!_sensors.TryGetValue(lDeviceId, out Sensor sensor))
                return ErrorNotOpen;
            sensor.Callback = CallFunc;
            return 0;
        }

        public static int SR7IF_StartMeasureWithCallback(int lDeviceId, int ImmediateBatch)
        {
            if (!_sensors.TryGetValue(lDeviceId, out Sensor sensor))
                return ErrorNotOpen;
            sensor.Measuring = true;
            return 0;
        }

        public static int SR7IF_StopMeasure(int lDeviceId)
        {
            if (!_sensors.TryGetValue(lDeviceId, out Sensor sensor))
                return ErrorNotOpen;
            sensor.Measuring = false;
            return 0;
        }

        /// <summary>Scans one batch and hands it to the registered callback on another thread.</summary>
        public static int SR7IF_TriggerOneBatch(int lDeviceId)
        {
            if (!_sensors.TryGetValue(lDeviceId, out Sensor sensor))
                return ErrorNotOpen;
            if (!sensor.Measuring || sensor.Callback == null)
                return ErrorNotMeasuring;
            byte[] grey;
            int width, height;
            try
            {
                grey = ReadGreyLevels(out width, out height);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine("SR7LinkFunc stand-in: no batch: " + e.Message);
                return ErrorNoImage;
            }
            uint batchTimes = ++sensor.BatchTimes;
            SR7IF_BatchOneTimeCallBack callback = sensor.Callback;
            ThreadPool.QueueUserWorkItem(_ => DeliverBatch(callback, batchTimes, grey, width, height));
            return 0;
        }

        public static IntPtr SR7IF_GetBatchProfilePoint(IntPtr DataObj, int Head)
        {
            return Head == 0 && _batches.TryGetValue(DataObj, out Batch batch) ? batch.Profile : IntPtr.Zero;
        }

        public static IntPtr SR7IF_GetBatchIntensityPoint(IntPtr DataObj, int Head)
        {
            return Head == 0 && _batches.TryGetValue(DataObj, out Batch batch) ? batch.Intensity : IntPtr.Zero;
        }

        private static void DeliverBatch(SR7IF_BatchOneTimeCallBack callback, uint batchTimes, byte[] grey, int width, int height)
        {
            int[] heights = Array.ConvertAll(grey, g => (int)g);
            var info = new SR7IF_STR_CALLBACK_INFO
            {
                xPoints = width,
                BatchPoints = height,
                BatchTimes = batchTimes,
                xPixth = XPitch,
                HeadNumber = 1,
                returnStatus = 0
            };
            var batch = new Batch
            {
                Profile = Marshal.AllocHGlobal(heights.Length * sizeof(int)),
                Intensity = Marshal.AllocHGlobal(grey.Length)
            };
            IntPtr pInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SR7IF_STR_CALLBACK_INFO)));
            IntPtr data = Marshal.AllocHGlobal(1);
            try
            {
                Marshal.Copy(heights, 0, batch.Profile, heights.Length);
                Marshal.Copy(grey, 0, batch.Intensity, grey.Length);
                Marshal.StructureToPtr(info, pInfo, false);
                _batches[data] = batch;
                callback(pInfo, data);
            }
            finally
            {
                _batches.TryRemove(data, out _);
                Marshal.FreeHGlobal(data);
                Marshal.FreeHGlobal(pInfo);
                Marshal.FreeHGlobal(batch.Intensity);
                Marshal.FreeHGlobal(batch.Profile);
            }
        }

        /// <summary>Grey level per pixel, row by row, of the image that CALNOREN_SSZN_IMAGE names.</summary>
        private static byte[] ReadGreyLevels(out int width, out int height)
        {
            string path = Environment.GetEnvironmentVariable("CALNOREN_SSZN_IMAGE");
            if (string.IsNullOrEmpty(path))
            {
                width = 800;
                height = 600;
                var gradient = new byte[width * height];
                for (int i = 0; i < gradient.Length; i++)
                    gradient[i] = (byte)((i % width + i / width) * 255 / (width + height - 2));
                return gradient;
            }
            using (var bmp = new Bitmap(path))
            {
                width = bmp.Width;
                height = bmp.Height;
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var bgra = new byte[bd.Stride * height];
                Marshal.Copy(bd.Scan0, bgra, 0, bgra.Length);
                bmp.UnlockBits(bd);
                var grey = new byte[width * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int p = y * bd.Stride + x * 4;
                        grey[y * width + x] = (byte)((bgra[p] + bgra[p + 1] + bgra[p + 2]) / 3);
                    }
                return grey;
            }
        }
    }
}
