// Stand-in for Hikrobot's MvCamCtrl.NET SDK (MyCamera); it holds only the members this code calls. A handle on one of the simulated cameras of StandInCamera.cs.
//
// The handle is created from an enumerated device info, opened (one handle per camera at a time),
// keeps the features in the camera and, while grabbing, calls the registered image callback from
// its own thread: once per TriggerSoftware when TriggerMode is on with the Software source, every
// 100 ms when TriggerMode is off.
using System.Runtime.InteropServices;

namespace MvCamCtrl.NET
{
    public partial class MyCamera
    {
        private const int FreeRunIntervalMs = 100;

        private static readonly Dictionary<string, IntPtr> NativeInfos = new Dictionary<string, IntPtr>();

        private bool _created;
        private bool _open;
        private volatile bool _grabbing;
        private StandInCamera _camera;
        private cbOutputExdelegate _imageCallback;
        private IntPtr _imageUser;
        private cbExceptiondelegate _exceptionCallback;
        private IntPtr[] _nodes = new IntPtr[1];
        private int[] _nodeSizes = new int[1];
        private int _frameNum;
        private Thread _grabThread;
        private SemaphoreSlim _triggers;

        /// <summary>
        /// The info struct in unmanaged memory kept for the process, one block per key, as the SDK's lists point to.
        /// </summary>
        private static IntPtr Native(string key, object info)
        {
            lock (NativeInfos)
            {
                if (!NativeInfos.TryGetValue(key, out var p))
                {
                    p = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                    Marshal.StructureToPtr(info, p, false);
                    NativeInfos[key] = p;
                }
                return p;
            }
        }

        /// <summary>
        /// Unlike real discovery, the result always comes from the two StandInCamera entries fixed
        /// at start-up, filtered by the layer bits. The info blocks it points to stay allocated for
        /// the whole process.
        /// </summary>
        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            var found = StandInCamera.All.Where(c => (c.Layer & nTLayerType) != 0).ToList();
            stDevList.nDeviceNum = (uint)found.Count;
            stDevList.pDeviceInfo = new IntPtr[256];
            for (int i = 0; i < found.Count; i++)
                stDevList.pDeviceInfo[i] = Native("dev " + found[i].Serial, found[i].Info());
            return MV_OK;
        }

        /// <summary>
        /// A GenTL producer file offers one interface, named after the file, with every camera on it.
        /// </summary>
        public static int MV_CC_EnumInterfacesByGenTL_NET(ref MV_GENTL_IF_INFO_LIST stIFInfoList, string pGenTLPath)
        {
            if (string.IsNullOrEmpty(pGenTLPath) || !File.Exists(pGenTLPath))
                return MV_E_PARAMETER;
            string id = Path.GetFileNameWithoutExtension(pGenTLPath);
            stIFInfoList.nInterfaceNum = 1;
            stIFInfoList.pIFInfo = new IntPtr[256];
            stIFInfoList.pIFInfo[0] = Native("if " + id, new MV_GENTL_IF_INFO { chInterfaceID = id, chDisplayName = pGenTLPath });
            return MV_OK;
        }

        public static int MV_CC_EnumDevicesByGenTL_NET(ref MV_GENTL_IF_INFO stIFInfo, ref MV_GENTL_DEV_INFO_LIST stDevList)
        {
            if (string.IsNullOrEmpty(stIFInfo.chInterfaceID))
                return MV_E_PARAMETER;
            stDevList.nDeviceNum = (uint)StandInCamera.All.Count;
            stDevList.pDeviceInfo = new IntPtr[256];
            for (int i = 0; i < StandInCamera.All.Count; i++)
                stDevList.pDeviceInfo[i] = Native("gentl " + StandInCamera.All[i].Serial, new MV_GENTL_DEV_INFO { chSerialNumber = StandInCamera.All[i].Serial });
            return MV_OK;
        }

        /// <summary>
        /// Creates the handle; a device info that names no camera on line is only found out on open.
        /// </summary>
        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo) => Create(StandInCamera.Find(stDevInfo));

        public int MV_CC_CreateDeviceByGenTL_NET(ref MV_GENTL_DEV_INFO stDevInfo)
        {
            string serial = stDevInfo.chSerialNumber;
            return Create(StandInCamera.All.FirstOrDefault(c => c.Serial == serial));
        }

        /// <summary>
        /// A new handle replaces the one this object holds.
        /// </summary>
        private int Create(StandInCamera camera)
        {
            if (_created)
                MV_CC_DestroyDevice_NET();
            _camera = camera;
            _created = true;
            return MV_OK;
        }

        public int MV_CC_OpenDevice_NET()
        {
            if (!_created)
                return MV_E_HANDLE;
            if (_open)
                return MV_E_CALLORDER;
            if (_camera == null)
                return MV_E_NETER;
            lock (_camera)
            {
                if (_camera.Owner != null)
                    return MV_E_ACCESS_DENIED;
                _camera.Owner = this;
            }
            _open = true;
            return MV_OK;
        }

        public int MV_CC_CloseDevice_NET()
        {
            int r = Check();
            if (r != MV_OK)
                return r;
            if (_grabbing)
                MV_CC_StopGrabbing_NET();
            lock (_camera)
                _camera.Owner = null;
            _open = false;
            _imageCallback = null;
            _exceptionCallback = null;
            return MV_OK;
        }

        public int MV_CC_DestroyDevice_NET()
        {
            if (!_created)
                return MV_E_HANDLE;
            if (_open)
                MV_CC_CloseDevice_NET();
            foreach (var node in _nodes)
                Marshal.FreeHGlobal(node);
            _nodes = new IntPtr[1];
            _nodeSizes = new int[1];
            _camera = null;
            _created = false;
            return MV_OK;
        }

        private int Check() => !_created ? MV_E_HANDLE : !_open ? MV_E_CALLORDER : MV_OK;

        public int MV_CC_StartGrabbing_NET()
        {
            int r = Check();
            if (r != MV_OK || _grabbing)
                return r != MV_OK ? r : MV_E_CALLORDER;
            _triggers = new SemaphoreSlim(0);
            _grabbing = true;
            _grabThread = new Thread(() => Grab(_triggers)) { IsBackground = true, Name = "MvCamCtrl stand-in grab " + _camera.Serial };
            _grabThread.Start();
            return MV_OK;
        }

        public int MV_CC_StopGrabbing_NET()
        {
            int r = Check();
            if (r != MV_OK || !_grabbing)
                return r != MV_OK ? r : MV_E_CALLORDER;
            _grabbing = false;
            _triggers.Release();
            if (Thread.CurrentThread != _grabThread)
                _grabThread.Join();
            return MV_OK;
        }

        private bool TriggerOn => _camera.Get("TriggerMode", out uint mode) == MV_OK && mode == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON;

        private void Grab(SemaphoreSlim triggers)
        {
            while (_grabbing)
            {
                bool triggered = triggers.Wait(FreeRunIntervalMs);
                if (!_grabbing || (!triggered && TriggerOn))
                    continue;
                byte[] pixels;
                int width, height;
                MvGvspPixelType type;
                try
                {
                    pixels = StandInCamera.Frame(out width, out height, out type);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("MvCamCtrl stand-in: no frame: " + e.Message);
                    continue;
                }
                // Frames go into ImageNodeNum buffers in turn, as the SDK's node ring.
                int node = _frameNum++ % _nodes.Length;
                if (_nodeSizes[node] < pixels.Length)
                {
                    Marshal.FreeHGlobal(_nodes[node]);
                    _nodes[node] = Marshal.AllocHGlobal(pixels.Length);
                    _nodeSizes[node] = pixels.Length;
                }
                Marshal.Copy(pixels, 0, _nodes[node], pixels.Length);
                ulong ticks = _camera.Ticks;
                var info = new MV_FRAME_OUT_INFO_EX
                {
                    nWidth = (ushort)width, nHeight = (ushort)height, enPixelType = type,
                    nDevTimeStampHigh = (uint)(ticks >> 32), nDevTimeStampLow = (uint)ticks,
                };
                _imageCallback?.Invoke(_nodes[node], ref info, _imageUser);
            }
        }

        public int MV_CC_SetImageNodeNum_NET(uint nNum)
        {
            if (!_created)
                return MV_E_HANDLE;
            if (nNum == 0 || _grabbing)
                return nNum == 0 ? MV_E_PARAMETER : MV_E_CALLORDER;
            foreach (var node in _nodes)
                Marshal.FreeHGlobal(node);
            _nodes = new IntPtr[nNum];
            _nodeSizes = new int[nNum];
            return MV_OK;
        }

        public int MV_CC_GetOptimalPacketSize_NET()
        {
            int r = Check();
            if (r != MV_OK)
                return r;
            // Standard Ethernet frames: the simulated link negotiates no jumbo frames.
            return _camera.Layer == MV_GIGE_DEVICE ? 1500 : MV_E_SUPPORT;
        }

        /// <summary>
        /// The callback is only stored, and pUser is dropped. This stub never calls it, so no
        /// MV_EXCEPTION_DEV_DISCONNECT ever arrives, whereas the SDK calls it when the device is
        /// lost.
        /// </summary>
        public int MV_CC_RegisterExceptionCallBack_NET(cbExceptiondelegate cbException, IntPtr pUser)
        {
            int r = Check();
            if (r == MV_OK)
                _exceptionCallback = cbException;
            return r;
        }

        public int MV_CC_RegisterImageCallBackEx_NET(cbOutputExdelegate cbOutput, IntPtr pUser)
        {
            int r = Check();
            if (r != MV_OK || _grabbing)
                return r != MV_OK ? r : MV_E_CALLORDER;
            _imageCallback = cbOutput;
            _imageUser = pUser;
            return MV_OK;
        }

        private int SetFeature(string name, object value)
        {
            int r = Check();
            return r != MV_OK ? r : _camera.Set(name, value);
        }

        public int MV_CC_SetIntValue_NET(string strKey, uint nValue) => SetFeature(strKey, (long)nValue);

        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue) => SetFeature(strKey, nValue);

        public int MV_CC_SetFloatValue_NET(string strKey, float fValue) => SetFeature(strKey, fValue);

        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue) => SetFeature(strKey, bValue);

        public int MV_CC_GetIntValue_NET(string strKey, ref MVCC_INTVALUE pstValue)
        {
            int r = Check();
            if (r != MV_OK || (r = _camera.Get(strKey, out long value)) != MV_OK)
                return r;
            pstValue.nCurValue = (uint)value;
            return MV_OK;
        }

        public int MV_CC_GetFloatValue_NET(string strKey, ref MVCC_FLOATVALUE pstValue)
        {
            int r = Check();
            if (r != MV_OK || (r = _camera.Get(strKey, out float value)) != MV_OK)
                return r;
            pstValue.fCurValue = value;
            return MV_OK;
        }

        /// <summary>
        /// The only command is TriggerSoftware: it takes while grabbing with TriggerMode on and the Software source.
        /// </summary>
        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            int r = Check();
            if (r != MV_OK)
                return r;
            if (strKey != "TriggerSoftware")
                return MV_E_SUPPORT;
            _camera.Get("TriggerSource", out uint source);
            if (!_grabbing || !TriggerOn || source != StandInCamera.SoftwareTriggerSource)
                return MV_E_CALLORDER;
            _triggers.Release();
            return MV_OK;
        }

        /// <summary>
        /// Only 8-bit Mono, RGB, BGR and Bayer sources converted into RGB8 or BGR8 work here; any
        /// other pair gives MV_E_SUPPORT. The SDK also converts 10- and 12-bit, packed and YUV
        /// sources and writes other destination types.
        /// </summary>
        public int MV_CC_ConvertPixelType_NET(ref MV_PIXEL_CONVERT_PARAM pstCvtParam)
        {
            if (!_created)
                return MV_E_HANDLE;
            int w = pstCvtParam.nWidth, h = pstCvtParam.nHeight;
            int srcLen = (int)(w * h * (((uint)pstCvtParam.enSrcPixelType >> 16) & 0xff) / 8);
            if (pstCvtParam.pSrcData == IntPtr.Zero || pstCvtParam.pDstBuffer == IntPtr.Zero || w == 0 || h == 0
                || pstCvtParam.nSrcDataLen < srcLen || pstCvtParam.nDstBufferSize < w * h * 3)
                return MV_E_PARAMETER;
            var src = new byte[srcLen];
            Marshal.Copy(pstCvtParam.pSrcData, src, 0, srcLen);
            var dst = StandInCamera.Convert(src, w, h, pstCvtParam.enSrcPixelType, pstCvtParam.enDstPixelType);
            if (dst == null)
                return MV_E_SUPPORT;
            Marshal.Copy(dst, 0, pstCvtParam.pDstBuffer, dst.Length);
            return MV_OK;
        }
    }
}
