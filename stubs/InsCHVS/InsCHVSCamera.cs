// Stand-in for the INS CHVS camera SDK (InsCHVSControl.InsCHVSCamera; the vendor library is not available on this machine); it holds only the members this code calls.
// The cameras are simulated: CALNOREN_INS_CAMERAS lists them as "SN@IP" (GigE) or "SN" (CameraLink), separated by ';'
// (default one GigE camera "INS-SIM-0001@127.0.0.1"). A camera keeps the parameters set on it and, on each Cmd_Start
// (the first starts acquisition, later ones while running trigger the next frame), scans one frame on the camera's own thread and
// hands it to the registered FrameReady callback. Frame pixels come from the image file named by CALNOREN_INS_IMAGE (a
// generated gradient when unset): the grey level is the mean of R, G and B, the rows repeat down to the transfer height,
// horizontal flip mirrors them. Fusion outputs are computed from the same pixels: albedo = grey, derivative = 128 + dx,
// absolute derivative = |dx|, normal X/Y/Z = R/G/B, normal mix = |dx| + |dy|, height map = 255 - grey (dx, dy: difference
// to the next pixel right / below, clamped to 0..255).
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace InsCHVSControl
{
    public static class InsCHVSCamera
    {
        public const int INS_GIGE_DEVICE = 1;
        public const int INS_CAMERALINK_DEVICE = 2;

        public const int INS_Event_GrabStart = 0;
        public const int INS_Event_FrameReady = 1;
        public const int INS_Event_GrabStop = 2;
        public const int INS_Event_FrameLost = 3;
        public const int INS_Event_TimeOut = 4;

        public const int INS_PRM_BUFFER_ROI_WIDTH = 1;
        public const int INS_PRM_BUFFER_ROI_HEIGHT = 2;
        public const int INS_PRM_BUFFER_ROI_IMG_WIDTH = 3;
        public const int INS_PRM_BUFFER_FLIP = 4;
        public const int INS_PRM_BUFFER_STROBING_MODE = 5;
        public const int INS_PRM_CLEAR_BUFFER = 6;

        public const int INS_VAL_BUFFER_FLIP_HORIZONTAL = 1;
        public const int INS_VAL_BUFFER_STROBING_MULTIPLE = 1;

        private class SimCamera
        {
            public InsCHVS_DeviceInfo Info;
            public bool IsOpen, IsRunning;
            public readonly Dictionary<int, int> Prm = new Dictionary<int, int>();
            public readonly Dictionary<string, object> Settings = new Dictionary<string, object>();
            public readonly Dictionary<int, KeyValuePair<RunHookFnPtr, IntPtr>> Hooks = new Dictionary<int, KeyValuePair<RunHookFnPtr, IntPtr>>();
            public uint TransHeight;
            public int LedMode;
            public bool Fusion;
            public PMSFusionParam FusionParam;
            public float[] Exposure = new float[3];
            /// <summary>Frame memory lives with the camera and is reused (like the SDK's stream buffers).</summary>
            public readonly IntPtr[] Mem = new IntPtr[12];
            public readonly int[] MemSize = new int[12];
            /// <summary>Events (start, frames, stop) are handed to the callbacks in order on the camera's own thread.</summary>
            public readonly BlockingCollection<Action> Events = new BlockingCollection<Action>();

            public SimCamera()
            {
                new Thread(() => { foreach (var e in Events.GetConsumingEnumerable()) e(); }) { IsBackground = true, Name = "InsCHVS camera" }.Start();
            }
        }

        private static List<SimCamera> cameras;
        private static readonly object initLock = new object();

        public static InsResult InsCHVS_Initialize_NET()
        {
            lock (initLock)
            {
                if (cameras != null)
                    return InsResult.INS_OK;
                string list = Environment.GetEnvironmentVariable("CALNOREN_INS_CAMERAS");
                if (string.IsNullOrWhiteSpace(list))
                    list = "INS-SIM-0001@127.0.0.1";
                cameras = list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim().Split('@')).Select(p => new SimCamera
                {
                    Info = new InsCHVS_DeviceInfo
                    {
                        TransLayerType = p.Length > 1 ? INS_GIGE_DEVICE : INS_CAMERALINK_DEVICE,
                        SpecialInfo = new InsCHVS_SpecialInfo
                        {
                            GigeInfo = p.Length > 1 ? new[] { new InsCHVS_GigeInfo { SN = p[0], Ip = p[1] } } : new InsCHVS_GigeInfo[0],
                            CamLInfo = p.Length > 1 ? new InsCHVS_CamLInfo[0] : new[] { new InsCHVS_CamLInfo { SN = p[0] } },
                        }
                    }
                }).ToList();
            }
            return InsResult.INS_OK;
        }

        public static InsResult InsCHVS_FindDevice_NET(out InsCHVS_DeviceInfoList list)
        {
            var infos = cameras?.Select(c => c.Info).ToArray() ?? new InsCHVS_DeviceInfo[0];
            list = new InsCHVS_DeviceInfoList { DeviceCount = infos.Length, DeviceInfo = infos };
            return infos.Length == 0 ? InsResult.INS_DEVICE_NOT_FOUND : InsResult.INS_OK;
        }

        public static InsResult InsCHVS_Cmd_Open_NET(ref IntPtr handle, int index)
        {
            if (cameras == null || index < 0 || index >= cameras.Count)
                return InsResult.INS_DEVICE_ID_ERR;
            lock (cameras[index])
            {
                if (cameras[index].IsOpen)
                    return InsResult.INS_DEVICE_CONNECTED;
                cameras[index].IsOpen = true;
                // opening loads the camera's power-on parameters
                cameras[index].Prm.Clear();
                cameras[index].Settings.Clear();
                cameras[index].TransHeight = 0;
                cameras[index].LedMode = 0;
                cameras[index].Fusion = false;
                cameras[index].FusionParam = default;
                cameras[index].Exposure = new float[3];
            }
            handle = new IntPtr(index + 1);
            return InsResult.INS_OK;
        }

        public static InsResult InsCHVS_Cmd_Close_NET(IntPtr handle)
        {
            return With(handle, c => { c.IsRunning = c.IsOpen = false; c.Hooks.Clear(); });
        }

        public static InsResult InsCHVS_Get_DevInfo_NET(IntPtr handle, out InsCHVS_DeviceInfo info)
        {
            InsCHVS_DeviceInfo found = default;
            var ret = With(handle, c => found = c.Info);
            info = found;
            return ret;
        }

        public static InsResult InsCHVS_RegisterCallback_NET(IntPtr handle, int eventId, RunHookFnPtr callback, IntPtr user)
        {
            return With(handle, c => c.Hooks[eventId] = new KeyValuePair<RunHookFnPtr, IntPtr>(callback, user));
        }

        public static InsResult InsCHVS_Set_Img_TransHeight_NET(IntPtr handle, uint lines, uint timeout) => With(handle, c => c.TransHeight = lines);

        public static InsResult InsCHVS_Set_MetaData_State_NET(IntPtr handle, InsCHVS_FuncEnable state, uint timeout) => Keep(handle, "MetaData", state);

        public static InsResult InsCHVS_Set_Acq_TransMode_NET(IntPtr handle, InsCHVS_AcquisitionTransMode mode) => Keep(handle, "TransMode", mode);

        public static InsResult InsCHVS_Set_MaxSizeOfPacking_NET(IntPtr handle, uint size) => Keep(handle, "MaxSizeOfPacking", size);

        /// <summary>The trigger source is the caller's own enum; its value is kept.</summary>
        public static InsResult InsCHVS_Set_Acq_TrigSource_NET(IntPtr handle, Enum source, uint timeout) => Keep(handle, "Acq1TrigSource", Convert.ToInt32(source));

        public static InsResult InsCHVS_Set_Acq2_TrigSource_NET(IntPtr handle, Enum source, uint timeout) => Keep(handle, "Acq2TrigSource", Convert.ToInt32(source));

        public static InsResult InsCHVS_Save_DeviceControl_Param_NET(IntPtr handle, uint timeout) => With(handle, c => { });

        public static InsResult InsCHVS_Cmd_Clear_ImageCounters_NET(IntPtr handle, uint timeout) => With(handle, c => { });

        public static InsResult InsCHVS_Set_DevPrm_NET(IntPtr handle, int prm, int value) => With(handle, c => c.Prm[prm] = value);

        public static InsResult InsCHVS_Get_DevPrm_NET(IntPtr handle, int prm, ref IntPtr value)
        {
            IntPtr result = value;
            var ret = With(handle, c =>
            {
                var size = ImageSize();
                result = new IntPtr(prm == INS_PRM_BUFFER_ROI_HEIGHT ? FrameHeight(c, size.Height) :
                    prm == INS_PRM_BUFFER_ROI_WIDTH || prm == INS_PRM_BUFFER_ROI_IMG_WIDTH ? size.Width : c.Prm.TryGetValue(prm, out int v) ? v : 0);
            });
            value = result;
            return ret;
        }

        /// <summary>There is no ROI setter in this code, so the ROI stays off and spans the whole sensor line.</summary>
        public static InsResult InsCHVS_Get_ROI_Rangle_NET(IntPtr handle, ref int startLine, ref int endLine, uint timeout)
        {
            int end = ImageSize().Width - 1;
            var ret = With(handle, c => { });
            if (ret == InsResult.INS_OK) { startLine = 0; endLine = end; }
            return ret;
        }

        public static InsResult InsCHVS_Get_ROI_Enable_NET(IntPtr handle, ref InsCHVS_FuncEnable enable, uint timeout)
        {
            var ret = With(handle, c => { });
            if (ret == InsResult.INS_OK) enable = InsCHVS_FuncEnable.INS_DISABLE;
            return ret;
        }

        /// <summary>The LED mode is the caller's own flags enum (one bit per light route); it cannot change while acquiring.</summary>
        public static InsResult InsCHVS_Set_LED_TriggerMode_NET(IntPtr handle, Enum mode, uint timeout)
        {
            var cam = Find(handle);
            if (cam != null && cam.IsRunning)
                return InsResult.INS_RUNNING_FORBIDDEN;
            return With(handle, c => c.LedMode = Convert.ToInt32(mode));
        }

        public static InsResult InsCHVS_Set_LED_ExposureTime1_NET(IntPtr handle, float t1, uint timeout) => With(handle, c => c.Exposure = new[] { t1, 0f, 0f });

        public static InsResult InsCHVS_Set_LED_ExposureTime2_NET(IntPtr handle, float t1, float t2, uint timeout) => With(handle, c => c.Exposure = new[] { t1, t2, 0f });

        public static InsResult InsCHVS_Set_LED_ExposureTime3_NET(IntPtr handle, float t1, float t2, float t3, uint timeout) => With(handle, c => c.Exposure = new[] { t1, t2, t3 });

        /// <summary>The longest line time is the longest exposure set.</summary>
        public static InsResult InsCHVS_Get_TimeLine_Max_NET(IntPtr handle, out float value, uint timeout)
        {
            float max = 0;
            var ret = With(handle, c => max = c.Exposure.Max());
            value = max;
            return ret;
        }

        public static InsResult InsCHVS_Set_PMSFusion_Param_NET(IntPtr handle, PMSFusionParam param, uint timeout) => With(handle, c => c.FusionParam = param);

        public static InsResult InsCHVS_Get_PMSFusion_Param_NET(IntPtr handle, ref PMSFusionParam param, uint timeout)
        {
            PMSFusionParam kept = param;
            var ret = With(handle, c => kept = c.FusionParam);
            param = kept;
            return ret;
        }

        public static InsResult InsCHVS_Set_PMSFusion_Enable_NET(IntPtr handle, InsCHVS_FuncEnable enable, uint timeout) => With(handle, c => c.Fusion = enable == InsCHVS_FuncEnable.INS_ENABLE);

        /// <summary>Starts acquisition (GrabStart) and scans one frame; while acquiring, each call scans the next frame.</summary>
        public static InsResult InsCHVS_Cmd_Start_NET(IntPtr handle)
        {
            bool starting = false;
            var ret = With(handle, c => { starting = !c.IsRunning; c.IsRunning = true; });
            var cam = Find(handle);
            if (ret == InsResult.INS_OK)
                cam.Events.Add(() =>
                {
                    if (starting) Fire(cam, handle, INS_Event_GrabStart, IntPtr.Zero);
                    if (cam.IsRunning) ScanFrame(cam, handle);
                });
            return ret;
        }

        public static InsResult InsCHVS_Cmd_Stop_NET(IntPtr handle)
        {
            bool stopping = false;
            var ret = With(handle, c => { stopping = c.IsRunning; c.IsRunning = false; });
            var cam = Find(handle);
            if (stopping)
                cam.Events.Add(() => Fire(cam, handle, INS_Event_GrabStop, IntPtr.Zero));
            return ret;
        }

        private static SimCamera Find(IntPtr handle)
        {
            int i = handle.ToInt32() - 1;
            var list = cameras;
            return list != null && i >= 0 && i < list.Count && list[i].IsOpen ? list[i] : null;
        }

        private static InsResult With(IntPtr handle, Action<SimCamera> action)
        {
            var cam = Find(handle);
            if (cam == null)
                return InsResult.INS_NO_DEVICE;
            lock (cam) action(cam);
            return InsResult.INS_OK;
        }

        private static InsResult Keep(IntPtr handle, string name, object value) => With(handle, c => c.Settings[name] = value);

        private static void Fire(SimCamera cam, IntPtr handle, int eventId, IntPtr buffer)
        {
            KeyValuePair<RunHookFnPtr, IntPtr> hook;
            lock (cam)
                if (!cam.Hooks.TryGetValue(eventId, out hook)) return;
            hook.Key?.Invoke(handle, Memory(cam, 11, Math.Max(1, Marshal.SizeOf(typeof(InsCHVS_ProcessInfo)))), buffer, hook.Value);
        }

        private static IntPtr Memory(SimCamera cam, int slot, int size)
        {
            if (cam.MemSize[slot] != size)
            {
                if (cam.Mem[slot] != IntPtr.Zero) Marshal.FreeHGlobal(cam.Mem[slot]);
                cam.Mem[slot] = Marshal.AllocHGlobal(size);
                cam.MemSize[slot] = size;
            }
            return cam.Mem[slot];
        }

        private static IntPtr Put(SimCamera cam, int slot, byte[] data)
        {
            var p = Memory(cam, slot, data.Length);
            Marshal.Copy(data, 0, p, data.Length);
            return p;
        }

        private static int FrameHeight(SimCamera cam, int imageHeight) => cam.TransHeight > 0 ? (int)cam.TransHeight : imageHeight;

        private static string ImagePath => Environment.GetEnvironmentVariable("CALNOREN_INS_IMAGE");

        private static Size ImageSize()
        {
            if (string.IsNullOrWhiteSpace(ImagePath))
                return new Size(256, 256);
            using (var img = Image.FromFile(ImagePath))
                return img.Size;
        }

        /// <summary>Reads the image file as R, G, B planes (or makes the gradient R = x, G = y, B = (x + y) / 2).</summary>
        private static byte[][] ReadPlanes(out int width, out int height)
        {
            Bitmap bmp = null;
            if (!string.IsNullOrWhiteSpace(ImagePath))
                using (var file = new Bitmap(ImagePath))
                    bmp = file.Clone(new Rectangle(0, 0, file.Width, file.Height), PixelFormat.Format24bppRgb);
            width = bmp?.Width ?? 256;
            height = bmp?.Height ?? 256;
            var planes = new[] { new byte[width * height], new byte[width * height], new byte[width * height] };
            byte[] row = new byte[width * 3];
            BitmapData data = bmp?.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
            {
                if (data != null) Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    planes[0][i] = data != null ? row[x * 3 + 2] : (byte)x;
                    planes[1][i] = data != null ? row[x * 3 + 1] : (byte)y;
                    planes[2][i] = data != null ? row[x * 3] : (byte)((x + y) / 2);
                }
            }
            if (bmp != null) { bmp.UnlockBits(data); bmp.Dispose(); }
            return planes;
        }

        private static byte Clamp(int v) => (byte)Math.Max(0, Math.Min(255, v));

        private static void ScanFrame(SimCamera cam, IntPtr handle)
        {
            byte[][] src;
            int w, h;
            try { src = ReadPlanes(out w, out h); }
            catch (Exception) { Fire(cam, handle, INS_Event_FrameLost, IntPtr.Zero); return; }
            int fh, led;
            bool flip, fusion;
            PMSFusionParam fp;
            lock (cam)
            {
                fh = FrameHeight(cam, h);
                led = cam.LedMode;
                flip = cam.Prm.TryGetValue(INS_PRM_BUFFER_FLIP, out int f) && f == INS_VAL_BUFFER_FLIP_HORIZONTAL;
                fusion = cam.Fusion;
                fp = cam.FusionParam;
            }
            // The sensor line sees the image rows in turn: frame row y is image row y modulo the image height.
            var rgb = new[] { new byte[w * fh], new byte[w * fh], new byte[w * fh] };
            var grey = new byte[w * fh];
            for (int y = 0; y < fh; y++)
                for (int x = 0; x < w; x++)
                {
                    int s = (y % h) * w + (flip ? w - 1 - x : x), d = y * w + x;
                    for (int c = 0; c < 3; c++) rgb[c][d] = src[c][s];
                    grey[d] = (byte)((src[0][s] + src[1][s] + src[2][s]) / 3);
                }
            var buf = new InsCHVS_Buffer
            {
                width = (uint)w, height = (uint)(fusion ? 2 * fh : fh), step = (uint)w, image_type = 0, isFusion = fusion,
                p_data = Put(cam, 0, fusion ? grey.Concat(grey).ToArray() : grey),
                p_data2 = CountBits(led) >= 3 ? Put(cam, 1, grey) : IntPtr.Zero,
                PMSFusionImagesData = new IntPtr[8], PMSFusionWidth = (uint)w, PMSFusionHeight = (uint)fh,
            };
            int[] wanted = { fp.IfOutAlbedo, fp.IfOutDerivate, fp.IfOutDerivateAbs, fp.IfOutNormalX, fp.IfOutNormalY, fp.IfOutNormalZ, fp.IfOutNormalMix, fp.IfOutHeightMap };
            for (int i = 0; fusion && i < 8; i++)
            {
                if (wanted[i] == 0) continue;
                var plane = new byte[w * fh];
                for (int y = 0; y < fh; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int d = y * w + x;
                        int dx = grey[y * w + Math.Min(x + 1, w - 1)] - grey[d], dy = grey[Math.Min(y + 1, fh - 1) * w + x] - grey[d];
                        plane[d] = i == 0 ? grey[d] : i == 1 ? Clamp(128 + dx) : i == 2 ? Clamp(Math.Abs(dx)) : i <= 5 ? rgb[i - 3][d]
                            : i == 6 ? Clamp(Math.Abs(dx) + Math.Abs(dy)) : (byte)(255 - grey[d]);
                    }
                buf.PMSFusionImagesData[i] = Put(cam, 2 + i, plane);
            }
            var pBuf = Memory(cam, 10, Marshal.SizeOf(typeof(InsCHVS_Buffer)));
            Marshal.StructureToPtr(buf, pBuf, false);
            Fire(cam, handle, INS_Event_FrameReady, pBuf);
        }

        private static int CountBits(int v) => v == 0 ? 0 : (v & 1) + CountBits(v >> 1);
    }
}
