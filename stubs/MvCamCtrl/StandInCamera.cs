// Stand-in for Hikrobot's MvCamCtrl.NET SDK (MyCamera); it holds only the members this code calls. This file is the simulated camera.
//
// Two cameras are on line: a GigE camera at CALNOREN_HIK_GIGE_IP (default 127.0.0.1, serial
// CALNOREN_HIK_GIGE_SERIAL, default GIGE0001) and a USB3 camera with serial CALNOREN_HIK_USB_SERIAL
// (default USB0001). A frame carries the pixels of the image file CALNOREN_HIK_IMAGE (read anew for
// every frame), or a generated gradient if that is unset. CALNOREN_HIK_PIXEL picks the pixel type
// sent: Mono8, RGB8, BGR8 or BayerRG8; unset, a grey file goes out as Mono8 and a colour one as RGB8.
// Each change of an output line level is appended to the file CALNOREN_HIK_LINE_LOG, if set, as
// "<ms since power-on> <serial> Line<n> <0|1>".
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using static MvCamCtrl.NET.MyCamera;

namespace MvCamCtrl.NET
{
    internal class StandInCamera
    {
        /// <summary>Device tick clock of the timestamps (100 MHz), also read as GevTimestampTickFrequency.</summary>
        public const long TickFrequency = 100000000;
        /// <summary>The value of TriggerSource that means Software.</summary>
        public const uint SoftwareTriggerSource = 7;

        public static readonly List<StandInCamera> All = new List<StandInCamera>
        {
            new StandInCamera(MV_GIGE_DEVICE, Setting("CALNOREN_HIK_GIGE_SERIAL", "GIGE0001"), Setting("CALNOREN_HIK_GIGE_IP", "127.0.0.1")),
            new StandInCamera(MV_USB_DEVICE, Setting("CALNOREN_HIK_USB_SERIAL", "USB0001"), null),
        };

        private static readonly Dictionary<string, (float min, float max)> FloatRanges = new Dictionary<string, (float, float)>
        {
            ["ExposureTime"] = (15f, 10000000f),
            ["Gain"] = (0f, 20f),
        };

        public readonly uint Layer;
        public readonly string Serial;
        public readonly uint Ip;
        public MyCamera Owner;
        public readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>Feature values by name (float, long for integers, uint for enumerations, bool); LineInverter per line.</summary>
        public readonly Dictionary<string, object> Features = new Dictionary<string, object>
        {
            ["ExposureTime"] = 10000f, ["Gain"] = 0f, ["ExposureAuto"] = 0u, ["GainAuto"] = 0u,
            ["AcquisitionMode"] = (uint)MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS, ["TriggerMode"] = 0u,
            ["TriggerSource"] = SoftwareTriggerSource, ["LineSelector"] = 0u,
            ["LineInverter0"] = false, ["LineInverter1"] = false, ["LineInverter2"] = false,
        };

        private StandInCamera(uint layer, string serial, string ip)
        {
            Layer = layer;
            Serial = serial;
            if (ip != null)
            {
                Ip = System.Net.IPAddress.Parse(ip).GetAddressBytes().Aggregate(0u, (n, b) => (n << 8) | b);
                Features["GevSCPSPacketSize"] = 1500L;
                Features["GevTimestampTickFrequency"] = TickFrequency;
            }
        }

        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        public MV_CC_DEVICE_INFO Info()
        {
            var info = new MV_CC_DEVICE_INFO { nTLayerType = Layer, SpecialInfo = new SPECIAL_INFO { stGigEInfo = new byte[64], stUsb3VInfo = new byte[64] } };
            if (Layer == MV_GIGE_DEVICE)
                ToBytes(new MV_GIGE_DEVICE_INFO { nCurrentIp = Ip }, info.SpecialInfo.stGigEInfo);
            else
                ToBytes(new MV_USB3_DEVICE_INFO { chSerialNumber = Serial }, info.SpecialInfo.stUsb3VInfo);
            return info;
        }

        /// <summary>The camera a device info names, or null if none on line matches.</summary>
        public static StandInCamera Find(MV_CC_DEVICE_INFO info)
        {
            if (info.nTLayerType == MV_GIGE_DEVICE && info.SpecialInfo.stGigEInfo != null)
                return All.FirstOrDefault(c => c.Layer == MV_GIGE_DEVICE && c.Ip == FromBytes<MV_GIGE_DEVICE_INFO>(info.SpecialInfo.stGigEInfo).nCurrentIp);
            if (info.nTLayerType == MV_USB_DEVICE && info.SpecialInfo.stUsb3VInfo != null)
                return All.FirstOrDefault(c => c.Layer == MV_USB_DEVICE && c.Serial == FromBytes<MV_USB3_DEVICE_INFO>(info.SpecialInfo.stUsb3VInfo).chSerialNumber);
            return null;
        }

        private static void ToBytes<T>(T value, byte[] bytes)
        {
            var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(value, h.AddrOfPinnedObject(), false); }
            finally { h.Free(); }
        }

        private static T FromBytes<T>(byte[] bytes)
        {
            var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(T)); }
            finally { h.Free(); }
        }

        /// <summary>
        /// Writes a feature; the name must exist with the value's type, floats must be in range.
        /// LineInverter acts on the line LineSelector names.
        /// </summary>
        public int Set(string name, object value)
        {
            lock (this)
            {
                string key = name == "LineInverter" ? name + Features["LineSelector"] : name;
                if (!Features.TryGetValue(key, out var old) || old.GetType() != value.GetType())
                    return MV_E_SUPPORT;
                if (value is float f && FloatRanges.TryGetValue(name, out var range) && (f < range.min || f > range.max))
                    return MV_E_PARAMETER;
                if (name == "LineSelector" && !Features.ContainsKey("LineInverter" + value))
                    return MV_E_PARAMETER;
                Features[key] = value;
                string log = Environment.GetEnvironmentVariable("CALNOREN_HIK_LINE_LOG");
                if (name == "LineInverter" && !string.IsNullOrEmpty(log))
                    File.AppendAllText(log, $"{Clock.ElapsedMilliseconds} {Serial} Line{Features["LineSelector"]} {((bool)value ? 1 : 0)}{Environment.NewLine}");
                return MV_OK;
            }
        }

        public int Get<T>(string name, out T value)
        {
            lock (this)
            {
                bool found = Features.TryGetValue(name, out var v) && v is T;
                value = found ? (T)v : default;
                return found ? MV_OK : MV_E_SUPPORT;
            }
        }

        public ulong Ticks => (ulong)(Clock.ElapsedTicks * (double)TickFrequency / Stopwatch.Frequency);

        /// <summary>
        /// The next frame: the image file's pixels (or a gradient) in the pixel type the setting picks.
        /// </summary>
        public static byte[] Frame(out int width, out int height, out MvGvspPixelType type)
        {
            byte[] bgr = LoadBgr(Environment.GetEnvironmentVariable("CALNOREN_HIK_IMAGE"), out width, out height);
            int n = width * height;
            string pixel = Environment.GetEnvironmentVariable("CALNOREN_HIK_PIXEL");
            if (string.IsNullOrEmpty(pixel))
                pixel = Enumerable.Range(0, n).All(i => bgr[i * 3] == bgr[i * 3 + 1] && bgr[i * 3] == bgr[i * 3 + 2]) ? "Mono8" : "RGB8";
            var res = new byte[pixel == "Mono8" || pixel == "BayerRG8" ? n : n * 3];
            for (int i = 0; i < n; i++)
            {
                byte b = bgr[i * 3], g = bgr[i * 3 + 1], r = bgr[i * 3 + 2];
                int row = i / width, col = i % width;
                switch (pixel)
                {
                    case "Mono8": res[i] = (byte)((299 * r + 587 * g + 114 * b + 500) / 1000); break;
                    case "BGR8": res[i * 3] = b; res[i * 3 + 1] = g; res[i * 3 + 2] = r; break;
                    case "RGB8": res[i * 3] = r; res[i * 3 + 1] = g; res[i * 3 + 2] = b; break;
                    case "BayerRG8": res[i] = (row & 1) == 0 ? ((col & 1) == 0 ? r : g) : ((col & 1) == 0 ? g : b); break;
                    default: throw new NotSupportedException("CALNOREN_HIK_PIXEL " + pixel);
                }
            }
            type = pixel == "Mono8" ? MvGvspPixelType.PixelType_Gvsp_Mono8 : pixel == "BayerRG8" ? MvGvspPixelType.PixelType_Gvsp_BayerRG8
                : pixel == "BGR8" ? MvGvspPixelType.PixelType_Gvsp_BGR8_Packed : MvGvspPixelType.PixelType_Gvsp_RGB8_Packed;
            return res;
        }

        private static byte[] LoadBgr(string file, out int width, out int height)
        {
            if (string.IsNullOrEmpty(file))
            {
                width = 320;
                height = 240;
                var gradient = new byte[width * height * 3];
                for (int i = 0; i < width * height; i++)
                {
                    gradient[i * 3] = 128;
                    gradient[i * 3 + 1] = (byte)(i / width * 255 / (height - 1));
                    gradient[i * 3 + 2] = (byte)(i % width * 255 / (width - 1));
                }
                return gradient;
            }
            using (var bmp = new Bitmap(file))
            {
                width = bmp.Width;
                height = bmp.Height;
                var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var res = new byte[width * height * 3];
                for (int r = 0; r < height; r++)
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)r * data.Stride), res, r * width * 3, width * 3);
                bmp.UnlockBits(data);
                return res;
            }
        }

        /// <summary>
        /// Converts packed 8-bit pixels (Mono8, RGB8, BGR8, Bayer 8-bit) to BGR8 or RGB8; null if not supported.
        /// Bayer is demosaiced by averaging each colour over the 3x3 neighbourhood.
        /// </summary>
        public static byte[] Convert(byte[] src, int width, int height, MvGvspPixelType from, MvGvspPixelType to)
        {
            if (to != MvGvspPixelType.PixelType_Gvsp_BGR8_Packed && to != MvGvspPixelType.PixelType_Gvsp_RGB8_Packed)
                return null;
            // colour (0 R, 1 G, 2 B) at [(row & 1) * 2 + (col & 1)] of a Bayer pattern
            int[] cfa = from switch
            {
                MvGvspPixelType.PixelType_Gvsp_BayerRG8 => new[] { 0, 1, 1, 2 },
                MvGvspPixelType.PixelType_Gvsp_BayerGR8 => new[] { 1, 0, 2, 1 },
                MvGvspPixelType.PixelType_Gvsp_BayerGB8 => new[] { 1, 2, 0, 1 },
                MvGvspPixelType.PixelType_Gvsp_BayerBG8 => new[] { 2, 1, 1, 0 },
                _ => null,
            };
            bool mono = from == MvGvspPixelType.PixelType_Gvsp_Mono8;
            if (cfa == null && !mono && from != MvGvspPixelType.PixelType_Gvsp_RGB8_Packed && from != MvGvspPixelType.PixelType_Gvsp_BGR8_Packed)
                return null;
            var dst = new byte[width * height * 3];
            var sum = new int[3];
            var cnt = new int[3];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                {
                    int i = r * width + c;
                    if (cfa != null)
                    {
                        Array.Clear(sum, 0, 3);
                        Array.Clear(cnt, 0, 3);
                        for (int rr = Math.Max(r - 1, 0); rr <= Math.Min(r + 1, height - 1); rr++)
                            for (int cc = Math.Max(c - 1, 0); cc <= Math.Min(c + 1, width - 1); cc++)
                            {
                                int k = cfa[(rr & 1) * 2 + (cc & 1)];
                                sum[k] += src[rr * width + cc];
                                cnt[k]++;
                            }
                    }
                    for (int k = 0; k < 3; k++)
                    {
                        // k is the colour (0 R, 1 G, 2 B); in RGB8 it sits at offset k, in BGR8 at 2 - k
                        byte v = cfa != null ? (byte)((sum[k] + cnt[k] / 2) / cnt[k]) : mono ? src[i]
                            : src[i * 3 + (from == MvGvspPixelType.PixelType_Gvsp_RGB8_Packed ? k : 2 - k)];
                        dst[i * 3 + (to == MvGvspPixelType.PixelType_Gvsp_RGB8_Packed ? k : 2 - k)] = v;
                    }
                }
            return dst;
        }
    }
}
