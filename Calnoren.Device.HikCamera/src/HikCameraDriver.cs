/*
 * Drives an industrial camera through the MvCamCtrl SDK and turns each triggered frame into Halcon
 * images for the camera framework's base class. Init only finds the device and stores its info: by
 * GenTL interface and serial number, by GigE IP address, or by USB serial number. Start then
 * creates and opens the handle, registers the callbacks, turns triggering on and starts grabbing,
 * and Stop closes and destroys the handle, so Init must run before Start. Frames arrive on the SDK
 * thread in ImageCallbackFunc, which builds an image set, signals _snapHandle and raises
 * OnImageSetOutput, while the synchronous Snapshot takes its result from ImageSetQueue under
 * ImageQueueLock. Exposure, gain and the selected output line are cached in fields so unchanged
 * values are not rewritten, and a reported disconnect leads to up to three Stop/Start attempts.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using HalconDotNet;
using MvCamCtrl.NET;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Device.HikCamera
{
    [Device("HikCamera", "海康相机", EnumHelper.DeviceAttributeType.Device)]
    public class HikCameraDriver : CameraBase
    {
        /// <summary>
        /// The "as" cast yields null when InitialConfig is another config type, and nearly every
        /// member below dereferences IIConfig, so the driver needs a HikCameraInitialConfig.
        /// </summary>
        public HikCameraInitialConfig IIConfig => InitialConfig as HikCameraInitialConfig;

        #region 设备参数名
        /// <summary>
        /// GenICam feature names that are read and written as float values, both here and in
        /// UploadOperationConfig.
        /// </summary>
        const string EXPOSURE = "ExposureTime";
        const string GAIN = "Gain";
        #endregion

        #region 设备参数缓存
        /// <summary>
        /// Last exposure and gain written to the device. A value of 0 means nothing has been
        /// written yet. Start resets only the exposure cache, to 0 or to the default exposure it
        /// wrote.
        /// </summary>
        float _lastExposure = 0;
        float _lastGain = 0;
        #endregion

        /// <summary>
        /// Output line last written to LineSelector. -1 means none yet, so the first SetOutput
        /// after Start always selects. Stop puts it back to -1.
        /// </summary>
        int lastLineChannel = -1;

        /// <summary>
        /// 相机曝光时间戳与毫秒转化系数
        /// </summary>
        private int _timeStampRatio2MS = 100000;

        /// <summary>
        /// Guards _imageBuffer and _imageBufferPtr, which the background colour conversion in
        /// ImageCallbackFunc reuses from frame to frame.
        /// </summary>
        private object _imageBufferLock = new();
        private byte[] _imageBuffer = null;
        private IntPtr _imageBufferPtr = IntPtr.Zero;

        /// <summary>
        /// _continuesTask holds the software-trigger loop of continuous mode. The lock and a double
        /// null check in CameraOpModeChanged keep that loop to a single task.
        /// </summary>
        private object _continuesTaskLock = new();
        private Task _continuesTask = null;

        public HikCameraDriver() { }

        #region SDK回调函数
        /// <summary>
        /// 回调函数定义
        /// </summary>
        private MyCamera.cbOutputExdelegate ImageCallback;

        /// <summary>
        /// The callback delegates are kept in fields so they stay reachable while the native SDK
        /// holds pointers to them.
        /// </summary>
        private MyCamera.cbExceptiondelegate pCallBackFunc;

        /// <summary>
        /// One SDK handle wrapper per driver instance. Start creates and opens the device on it,
        /// and Stop closes and destroys it.
        /// </summary>
        readonly MyCamera device = new MyCamera();

        /// <summary>
        /// Init fills stDevInfo for GigE/USB cameras and genDevInfo for GenTL cameras. Start passes
        /// the matching one to the create call.
        /// </summary>
        MyCamera.MV_CC_DEVICE_INFO stDevInfo = new MyCamera.MV_CC_DEVICE_INFO();
        MyCamera.MV_GENTL_DEV_INFO genDevInfo = new MyCamera.MV_GENTL_DEV_INFO();
        /// <summary>
        /// Shared last-result field written by most SDK calls below, including those made from
        /// callbacks and background tasks.
        /// </summary>
        int nRet = MyCamera.MV_OK;

        /// <summary>
        /// Static, so the GigE/USB enumeration runs only for the first Init in the process whose
        /// list is still empty. Later drivers search the same list.
        /// </summary>
        static MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList = new MyCamera.MV_CC_DEVICE_INFO_LIST();

        #endregion

        /// <summary>
        /// 取相机状态配置数据
        /// </summary>
        /// <returns></returns>
        public override IOperationConfig GetOperationConfigFromDevice()
        {
            // Fields whose read fails keep the defaults of a fresh HikCameraOperationConfig. The
            // same MVCC_FLOATVALUE struct is reused for both reads.
            HikCameraOperationConfig res = new HikCameraOperationConfig();

            //get float value
            MyCamera.MVCC_FLOATVALUE f = new MyCamera.MVCC_FLOATVALUE();
            if (!string.IsNullOrWhiteSpace(EXPOSURE))
            {
                // A local nRet shadows the field, so this read does not touch the shared result
                // field.
                int nRet = device.MV_CC_GetFloatValue_NET(EXPOSURE, ref f);
                if (nRet == MyCamera.MV_OK)
                {
                    res.Exposure = f.fCurValue;
                }
            }
            if (!string.IsNullOrWhiteSpace(GAIN))
            {
                nRet = device.MV_CC_GetFloatValue_NET(GAIN, ref f);
                if (nRet == MyCamera.MV_OK)
                {
                    res.Gain = f.fCurValue;
                }
            }
            return res;
        }

        /// <summary>
        /// 上传配置到设备
        /// </summary>
        /// <param name="config"></param>
        public override void UploadOperationConfig(IOperationConfig config)
        {
            // Ignored silently unless the device is open.
            if (CurrentState != EnumHelper.DeviceState.DSOpen)
                return;
            CameraOperationConfigBase hikConfig = config as CameraOperationConfigBase;
            int nRet;
            if (!string.IsNullOrWhiteSpace(EXPOSURE))
            {
                // Zero means "leave as is", and a value equal to the cache skips the SDK calls.
                // With the cache at 5000, a request of 5000 does nothing, while 6000 turns
                // ExposureAuto off, writes 6000 and caches it.
                if (hikConfig.Exposure != default(float) && hikConfig.Exposure != _lastExposure)
                {
                    // Auto exposure is switched off before the manual value is written, the same
                    // way GainAuto is in the gain branch.
                    device.MV_CC_SetEnumValue_NET("ExposureAuto", 0);

                    //Set exposure
                    nRet = device.MV_CC_SetFloatValue_NET(EXPOSURE, hikConfig.Exposure);
                    if (nRet != MyCamera.MV_OK)
                    {
                        throw new Exception($"Exposure set failed:{nRet}");
                    }
                    // The cache is updated only after a successful write, so a failed value is
                    // tried again on the next call.
                    _lastExposure = hikConfig.Exposure;
                }
            }

            if (!string.IsNullOrWhiteSpace(GAIN))
            {
                // Same rule as exposure: zero or an unchanged value writes nothing.
                if (hikConfig.Gain != default(float) && hikConfig.Gain != _lastGain)
                {
                    //Set gain auto to off
                    device.MV_CC_SetEnumValue_NET("GainAuto", 0);

                    //Set gain
                    nRet = device.MV_CC_SetFloatValue_NET(GAIN, hikConfig.Gain);
                    if (nRet != MyCamera.MV_OK)
                    {
                        throw new Exception($"Gain set failed:{nRet}");
                    }
                    _lastGain = hikConfig.Gain;
                }
            }
        }

        /// <summary>
        /// Locates the configured camera and stores its info without opening it. When it is not
        /// found, a Fatal ProcessException is thrown.
        /// </summary>
        protected override void Init()
        {
            // Each Init starts with a new, empty image-set queue.
            ImageSetQueue = new List<IImageSet>();

            // 驱动采用采用长连接模式，异常信息回调处理
            pCallBackFunc = new MyCamera.cbExceptiondelegate(cbExceptiondelegate);

            if (IIConfig.HikCameraType == HikCameraType.GenTL)
            {
                // ch:枚举接口文件 | en:Enum Interface
                MyCamera.MV_GENTL_IF_INFO_LIST stInterfaceInfoList = new MyCamera.MV_GENTL_IF_INFO_LIST();
                // Lists the interfaces exposed by the configured GenTL producer file.
                int nRet = MyCamera.MV_CC_EnumInterfacesByGenTL_NET(ref stInterfaceInfoList, IIConfig.GenTLInterfaceFile);
                if (nRet != MyCamera.MV_OK)
                {
                    throw new ProcessException($"{Name}相机接口文件载入异常，无法获取接口信息", lvl: ExceptionLevel.Fatal);
                }
                bool bFound = false;
                MyCamera.MV_GENTL_IF_INFO stInterfaceInfo = new MyCamera.MV_GENTL_IF_INFO();
                // Linear search for the interface whose ID equals GenTLInterfaceId. After the
                // break, stInterfaceInfo holds the match used for the device enumeration below.
                for (uint i = 0; i < stInterfaceInfoList.nInterfaceNum; i++)
                {
                    // Each pIFInfo entry is a native pointer that is marshalled into a managed
                    // struct.
                    stInterfaceInfo = (MyCamera.MV_GENTL_IF_INFO)Marshal.PtrToStructure(stInterfaceInfoList.pIFInfo[i], typeof(MyCamera.MV_GENTL_IF_INFO));
                    if (stInterfaceInfo.chInterfaceID == IIConfig.GenTLInterfaceId)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    throw new ProcessException($"{Name}未能获取配置选择接口", lvl: ExceptionLevel.Fatal);
                }

                //枚举接口下的GenTL相机
                MyCamera.MV_GENTL_DEV_INFO_LIST stGentlDeviceList = new MyCamera.MV_GENTL_DEV_INFO_LIST();
                nRet = MyCamera.MV_CC_EnumDevicesByGenTL_NET(ref stInterfaceInfo, ref stGentlDeviceList);
                if (nRet != MyCamera.MV_OK)
                {
                    throw new ProcessException($"{Name}未能获取接口相机枚举信息", lvl: ExceptionLevel.Fatal);
                }
                bool camFound = false;
                // Picks the first GenTL camera under that interface whose serial number matches,
                // and keeps its info for Start.
                for (int i = 0; i < stGentlDeviceList.nDeviceNum; i++)
                {
                    MyCamera.MV_GENTL_DEV_INFO stGentlDeviceInfo = (MyCamera.MV_GENTL_DEV_INFO)Marshal.PtrToStructure(stGentlDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_GENTL_DEV_INFO));
                    if (stGentlDeviceInfo.chSerialNumber == IIConfig.SerialNum)
                    {
                        camFound = true;
                        genDevInfo = stGentlDeviceInfo;
                        break;
                    }
                }
                if (!camFound)
                {
                    throw new ProcessException(Name + "-序列号：" + IConfig.SerialNum + "相机未能找到", lvl: ExceptionLevel.Fatal);
                }
            }
            else
            {
                // Holds the configured IPv4 address as a uint, first octet in the top byte. It
                // stays 0 for USB cameras or an empty IP.
                uint ipNum = 0;

                if (IIConfig.HikCameraType == HikCameraType.Gige)
                {
                    if (!string.IsNullOrWhiteSpace(IConfig.CameraIP))
                    {
                        var ip = System.Net.IPAddress.Parse(IConfig.CameraIP);
                        var ipByte = ip.GetAddressBytes();
                        for (int i = 0; i < ipByte.Length; i++)
                        {
                            ipNum += ((uint)ipByte[i] << (ipByte.Length - 1 - i) * 8);
                        }
                    }
                }

                // Enumerates GigE and USB devices only while the shared list is still unfilled.
                if (m_pDeviceList.pDeviceInfo == null)
                {
                    //Enum device to get  camera info
                    int nRetCode = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref m_pDeviceList);
                    if (nRetCode != MyCamera.MV_OK)
                    {
                        throw new Exception("Enumerate devices fail!");
                    }

                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"搜索获取{m_pDeviceList.nDeviceNum}台相机在线");
                }

                bool camFound = false;
                for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
                {
                    // The local named device shadows the field. GigE entries match on their
                    // current IP and USB entries on their serial number.
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    IntPtr buffer = IntPtr.Zero;
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        // The transport-specific bytes in SpecialInfo are reinterpreted as the
                        // GigE or USB3 info struct.
                        buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO info = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        if (info.nCurrentIp == ipNum)
                        {
                            stDevInfo = device;
                            camFound = true;
                        }
                    }
                    else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                    {
                        buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stUsb3VInfo, 0);
                        MyCamera.MV_USB3_DEVICE_INFO info = (MyCamera.MV_USB3_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                        if (info.chSerialNumber == IConfig.SerialNum)
                        {
                            stDevInfo = device;
                            camFound = true;
                        }
                    }

                    // The first match wins and ends the search.
                    if (camFound)
                    {
                        break;
                    }
                }
                if (!camFound)
                {
                    throw new ProcessException($"{Name}-IP:{IIConfig.CameraIP}-序列号：{IConfig.SerialNum}相机未能找到", lvl: ExceptionLevel.Fatal);
                }
            }
        }

        /// <summary>
        /// Pause and Resume issue no SDK calls, so grabbing state is unchanged.
        /// </summary>
        protected override void Pause()
        {
        }

        protected override void Resume()
        {
        }

        /// <summary>
        /// The order matters: the handle is created and opened before any feature is set, callbacks
        /// are registered before grabbing starts, and exposure is written once grabbing is running.
        /// Any failing required step throws.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            //创建相机
            if (IIConfig.HikCameraType == HikCameraType.GenTL)
            {
                // ch:选择设备并创建句柄 | en:Select device and create handle
                nRet = device.MV_CC_CreateDeviceByGenTL_NET(ref genDevInfo);
            }
            else
            {
                nRet = device.MV_CC_CreateDevice_NET(ref stDevInfo);
            }

            // Failure codes are formatted as 8-digit hex.
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Create device failed:{nRet:x8}");
            }

            // 打开设备
            nRet = device.MV_CC_OpenDevice_NET();
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Open device failed:{nRet:x8}");
            }

            #region 连接相机的其他配置

            // The optimal packet size is queried only for GigE and only after opening. A failed
            // query or write is logged to the console and does not stop startup.
            if (IIConfig.HikCameraType == HikCameraType.Gige)
            {
                if (stDevInfo.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {
                    int nPacketSize = device.MV_CC_GetOptimalPacketSize_NET();
                    if (nPacketSize > 0)
                    {
                        nRet = device.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                        if (nRet != MyCamera.MV_OK)
                        {
                            Console.WriteLine("Warning: Set Packet Size failed {0:x8}", nRet);
                        }
                    }
                    else
                    {
                        Console.WriteLine("Warning: Get Packet Size failed {0:x8}", nPacketSize);
                    }
                }
            }

            // The exception callback, and with it the reconnect logic, is registered only for
            // GigE/USB cameras.
            if (IIConfig.HikCameraType != HikCameraType.GenTL)
            {
                // 注册回调函数
                nRet = device.MV_CC_RegisterExceptionCallBack_NET(pCallBackFunc, IntPtr.Zero);
                if (nRet != MyCamera.MV_OK)
                {
                    throw new Exception($"Register expection callback failed:{nRet}");
                }
                else
                {
                    GC.KeepAlive(pCallBackFunc);
                }
            }

            // ch:注册回调函数 | en:Register image callback
            ImageCallback = ImageCallbackFunc;
            // The delegate is stored in the ImageCallback field before registration so it stays
            // alive after this call returns.
            nRet = device.MV_CC_RegisterImageCallBackEx_NET(ImageCallback, IntPtr.Zero);
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception("Register image callback failed!");
            }

            //Set acquisition mode to continues
            device.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS);

            //Set trigger mode to on
            nRet = device.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);
            // With continuous acquisition and trigger mode on, the camera waits for a trigger from
            // the configured source before each frame.
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception("Set TriggerMode failed!");
            }

            //Set trigger source
            nRet = device.MV_CC_SetEnumValue_NET("TriggerSource", (uint)IIConfig.TriggerSource);
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception("Set " + IIConfig.TriggerSource.ToString() + " Trigger failed!");
            }

            // Sets the SDK's image buffer node count from config. The return value is not checked.
            device.MV_CC_SetImageNodeNum_NET((uint)IIConfig.ImageNodeNum);

            //Start grab image
            nRet = device.MV_CC_StartGrabbing_NET();
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Start grabbing failed:{nRet:x8}");
            }

            //Set exposure auto to off
            device.MV_CC_SetEnumValue_NET("ExposureAuto", 0);

            // The exposure cache is cleared on every Start so the next nonzero upload is written
            // to the newly opened device. A default exposure of 0 is skipped.
            _lastExposure = 0;
            if (IConfig.DefaultExposure != default(float))
            {
                //Set exposure
                nRet = device.MV_CC_SetFloatValue_NET(EXPOSURE, IConfig.DefaultExposure);
                if (nRet != MyCamera.MV_OK)
                {
                    throw new Exception($"Exposure set failed:{nRet}");
                }
                _lastExposure = IConfig.DefaultExposure;
            }

            //监听配置变化
            IIConfig.PropertyChanged -= IIConfig_PropertyChanged;
            // Removing the handler first keeps a single subscription when Start runs more than
            // once.
            IIConfig.PropertyChanged += IIConfig_PropertyChanged;

            // Starts from the configured tick frequency. For GigE it is replaced by the device's
            // GevTimestampTickFrequency divided by 1000, so a 125000000 Hz tick gives 125000 ticks
            // per ms.
            _timeStampRatio2MS = IIConfig.TimeFrequence;
            if (IIConfig.HikCameraType == HikCameraType.Gige)
            {
                MyCamera.MVCC_INTVALUE newIntValue_ = new MyCamera.MVCC_INTVALUE();
                device.MV_CC_GetIntValue_NET("GevTimestampTickFrequency", ref newIntValue_);
                _timeStampRatio2MS = (int)(newIntValue_.nCurValue / 1000.0);
            }
            #endregion
        }

        /// <summary>
        /// Only a TriggerSource change is applied live: grabbing is stopped, the new source is
        /// written and grabbing restarts. Exceptions propagate to whoever raised PropertyChanged.
        /// </summary>
        private void IIConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IIConfig.TriggerSource):
                    nRet = device.MV_CC_StopGrabbing_NET();
                    if (nRet != MyCamera.MV_OK)
                    {
                        throw new Exception($"Stop grabbing failed{nRet:x8}");
                    }

                    //Set trigger source

                    nRet = device.MV_CC_SetEnumValue_NET("TriggerSource", (uint)IIConfig.TriggerSource);
                    if (nRet != MyCamera.MV_OK)
                    {
                        throw new Exception("Set " + IIConfig.TriggerSource.ToString() + " Trigger failed!");
                    }

                    //Start grab image
                    nRet = device.MV_CC_StartGrabbing_NET();
                    if (nRet != MyCamera.MV_OK)
                    {
                        throw new Exception($"Start grabbing failed:{nRet:x8}");
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void Stop()
        {
            // Unsubscribing first keeps config changes from reaching the device while it is being
            // torn down.
            IIConfig.PropertyChanged -= IIConfig_PropertyChanged;
            base.Stop();
            //Stop Grabbing
            nRet = device.MV_CC_StopGrabbing_NET();
            // Stop grabbing, close and destroy run in that order, and each throws on failure, so
            // the following steps are not run.
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Stop grabbing failed{nRet:x8}");
            }

            //Close Device
            nRet = device.MV_CC_CloseDevice_NET();
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Close device failed{nRet:x8}");
            }

            //Destroy device
            nRet = device.MV_CC_DestroyDevice_NET();
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Destroy device failed:{nRet:x8}");
            }
            // The next SetOutput after a restart selects its line again.
            lastLineChannel = -1;
        }

        /// <summary>
        /// Selects the line only when the channel differs from the cached one, then writes status
        /// to LineInverter. With elapsedTime &gt; 0 the opposite level is written afterwards,
        /// blocking when isWaiting and on a background task otherwise. For channel 1, true, 50 and
        /// false, the line is set, the call returns, and 50 ms later it flips back. With
        /// elapsedTime &lt;= 0 the level stays.
        /// </summary>
        public override void SetOutput(int channel, bool status, int elapsedTime, bool isWaiting)
        {
            if (CurrentState != EnumHelper.DeviceState.DSOpen)
                return;
            // 设置 Line 输出
            // 输出线通道选择 
            if (channel != lastLineChannel)
            {
                // The cache is updated only after a successful selection.
                nRet = device.MV_CC_SetEnumValue_NET("LineSelector", (uint)channel);
                if (nRet != MyCamera.MV_OK)
                {
                    throw new Exception($"相机输出{channel}选择失败:{nRet}");
                }
                lastLineChannel = channel;
            }

            // 是否触发输出脉冲
            device.MV_CC_SetBoolValue_NET("LineInverter", status);
            if (elapsedTime > 0)
            {
                if (isWaiting)
                {
                    Thread.Sleep(elapsedTime);
                    device.MV_CC_SetBoolValue_NET("LineInverter", !status);
                }
                else
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(elapsedTime);
                        device.MV_CC_SetBoolValue_NET("LineInverter", !status);
                    });
                }
            }
        }

        /// <summary>
        /// Puts the camera in single-snapshot mode and sets _snapWithoutImageSetFlag, so the next
        /// frame handled by ImageCallbackFunc skips the HImage and output branch. A software
        /// trigger is sent only when the source is Software; otherwise the frame waits for the
        /// external trigger.
        /// </summary>
        public override void Snapshot()
        {
            if (OpMode != EnumHelper.CameraOpMode.SingleSnapShot)
            {
                OpMode = EnumHelper.CameraOpMode.SingleSnapShot;
            }

            _snapWithoutImageSetFlag = true;
            if (IIConfig.TriggerSource == TriggerSource.Software)
            {
                nRet = device.MV_CC_SetCommandValue_NET("TriggerSoftware");
                if (nRet != MyCamera.MV_OK)
                {
                    throw new Exception($"{Name}相机拍照触发失败:{nRet}");
                }
            }
        }

        /// <summary>
        /// 同步拍照
        /// </summary>
        /// <returns></returns>
        public override IImageSet Snapshot(IOperationConfig config)
        {
            // Times the whole call for the log line at the end.
            Stopwatch watcher = new();
            watcher.Start();
            // For software triggering, the queue is cleared before the trigger. With other
            // sources, whatever is already queued can be returned.
            if (IIConfig.TriggerSource == TriggerSource.Software)
            {
                ClearImageBufferQueue();
                base.Snapshot(config);

                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, Name + "相机软触发取图");
                nRet = device.MV_CC_SetCommandValue_NET("TriggerSoftware");

                if (nRet != MyCamera.MV_OK)
                {
                    throw new Exception($"{Name}相机拍照触发失败:{nRet}");
                }
            }
            // Clears any earlier signal before the queue is inspected.
            _snapHandle.Reset();

            IImageSet res = null;
            lock (ImageQueueLock)
            {
                // IsFIFO takes the oldest queued set; otherwise it takes the newest.
                if (ImageSetQueue.Count > 0)
                {
                    if (IIConfig.IsFIFO)
                    {
                        res = ImageSetQueue[0];
                    }
                    else
                    {
                        res = ImageSetQueue[^1];
                    }
                }
            }
            // Waits only when there is nothing usable yet. GrapImageTimeout is in milliseconds,
            // and a timeout logs a warning and throws.
            if (res == null || res.HImage == null)
            {
                bool snapSucceed = _snapHandle.WaitOne(IIConfig.GrapImageTimeout);
                if (!snapSucceed)
                {
                    string err = Name + "主动取像动作超时";
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, err);
                    throw new Exception(err);
                }
            }

            watcher.Stop();
            // Looks again after the wait and removes the chosen set, so each set is returned once.
            // If the queue is empty at this point, the result of the first look, possibly null, is
            // returned.
            lock (ImageQueueLock)
            {
                if (ImageSetQueue.Count > 0)
                {
                    if (IIConfig.IsFIFO)
                    {
                        res = ImageSetQueue[0];
                    }
                    else
                    {
                        res = ImageSetQueue[^1];
                    }
                    ImageSetQueue.Remove(res);

                }
            }
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片输出，缓存数量{ImageSetQueue.Count}，耗时{watcher.ElapsedMilliseconds}ms");
            return res;
        }

        /// <summary>
        /// 转换图像并输出
        /// </summary>
        /// <param name="pData">图像数据地址</param>
        /// <param name="pFrameInfo">图像信息</param>
        /// <param name="pUser">用户配置</param>
        private void ImageCallbackFunc(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser)
        {
            // Runs on the SDK thread for every frame. Zero-sized frames are dropped. A save option
            // is chosen, an image set is created, the frame is converted into an HImage when the
            // set is to be output, the set is timestamped and published, and then the base image
            // helpers are run synchronously.
            DateTime recevieTime = DateTime.Now;
            int nWidth = pFrameInfo.nWidth;
            int nHeight = pFrameInfo.nHeight;
            if (OpMode == EnumHelper.CameraOpMode.SingleSnapShot)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片回调触发，宽：{nWidth},高：{nHeight}");
            }
            if (nWidth <= 0 || nHeight <= 0)
                return;
            IImageSet curImageSet = new ImageSet();

            IntPtr bitmapBuffer = IntPtr.Zero;

            ImageSaveOption imageSaveOption = null;
            // One queued save option is consumed per frame, in order. When the queue is empty the
            // configured default is used.
            if (_imageSaveOptionQueue.Count <= 0 || !_imageSaveOptionQueue.TryDequeue(out imageSaveOption))
            {
                imageSaveOption = IIConfig.ImageSaveOption;
            }

            // Only frames in single-snapshot mode that were not requested through the
            // parameterless Snapshot are turned into an output image set.
            bool ImageWithImageSetFlag = OpMode == EnumHelper.CameraOpMode.SingleSnapShot && !_snapWithoutImageSetFlag;
            NewImageSet(curImageSet, ImageWithImageSetFlag, imageSaveOption);

            Stopwatch watcher = new();
            watcher.Start();
            HImage hImage = new();
            // Mono8 data is wrapped directly as a single-channel byte image.
            if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8)
            {
                if (ImageWithImageSetFlag)
                {
                    hImage.GenImage1("byte", nWidth, nHeight, pData);
                }
            }
            else if (IsColorData(pFrameInfo.enPixelType))
            {
                // BayerRG8 is wrapped as one channel and then demosaiced by Halcon's bilinear
                // CfaToRgb into a colour image.
                if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8)
                {
                    if (ImageWithImageSetFlag)
                    {
                        hImage.GenImage1("byte", nWidth, nHeight, pData);
                        HOperatorSet.CfaToRgb(hImage, out var rgbObj, "bayer_rg", "bilinear");
                        hImage = HalconHelper.ConvertHObjectToHImage(rgbObj);
                    }
                }
                else
                {
                    //指针转换为数组
                    byte[] pdatabyte = null;
                    GCHandle pdataHandle = default;
                    // Every other colour format except BGR8 is converted by the SDK into a pinned
                    // buffer of 3 bytes per pixel (1920x1080 gives 6220800 bytes). This conversion
                    // runs even when no HImage is built.
                    if (pFrameInfo.enPixelType != MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed)
                    {
                        pdatabyte = new byte[nWidth * nHeight * 3];
                        pdataHandle = GCHandle.Alloc(pdatabyte, GCHandleType.Pinned);
                        bitmapBuffer = pdataHandle.AddrOfPinnedObject();
                        ConvertToBGR(pData, nHeight, nWidth, pFrameInfo.enPixelType, bitmapBuffer);
                    }
                    else
                    {
                        bitmapBuffer = pData;
                    }

                    //转换方法二，直接BGR
                    if (ImageWithImageSetFlag)
                    {
                        // Builds a 3-channel byte image from the interleaved BGR buffer at the
                        // full frame size.
                        hImage.GenImageInterleaved(bitmapBuffer, "bgr", nWidth, nHeight, 0, "byte",
        nWidth, nHeight, 0, 0, -1, 0);
                    }
                    // Only the converted path pins a buffer; BGR8 frames use pData directly.
                    if (pdataHandle.IsAllocated)
                        pdataHandle.Free();
                }
            }
            else
            {
                // Unsupported formats yield a null HImage on the output set.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, "当前图片格式" + pFrameInfo.enPixelType.ToString() + "无法处理");
                hImage = null;
            }
            watcher.Stop();
            // Conversions slower than 30 ms are logged.
            if (watcher.ElapsedMilliseconds > 30)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"当前图片转换耗时{watcher.ElapsedMilliseconds}ms");
            }

            if (ImageWithImageSetFlag)
            {
                curImageSet.HImage = hImage;

                curImageSet.InitialTime = recevieTime;

                // Joins the two 32-bit tick counters and divides by ticks per ms. High 1 and low 0
                // give 4294967296 ticks, and with a ratio of 100000 that is 42949 ms after integer
                // division.
                long milliseconds = (long)(((ulong)pFrameInfo.nDevTimeStampHigh << 32) + pFrameInfo.nDevTimeStampLow) / _timeStampRatio2MS;

                curImageSet.ImageData = milliseconds.ToString();

                // Signalled before the output event, so a waiting Snapshot can continue.
                _snapHandle.Set();

                OnImageSetOutput?.Invoke(this, curImageSet);
                // In passive mode the set is published only through the event and taken out of the
                // queue afterwards.
                if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)
                {
                    lock (ImageQueueLock)
                    {
                        ImageSetQueue.Remove(curImageSet);
                    }
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片被动输出，缓存数量{ImageSetQueue.Count}");
                }
            }
            // Cleared after every frame, so one parameterless Snapshot affects exactly one frame.
            _snapWithoutImageSetFlag = false;

            if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8)
            {
                // Wait blocks the callback until the helper finishes with pData.
                Generate8GrayImageByPointer(nWidth, nHeight, pData, curImageSet).Wait();
            }
            else if (IsColorData(pFrameInfo.enPixelType))
            {
                // Copied into a local because a ref parameter cannot be captured by a lambda.
                MyCamera.MvGvspPixelType cloneType = pFrameInfo.enPixelType;
                Task.Run(() =>
                {
                    lock (_imageBufferLock)
                    {
                        // The shared buffer is reallocated when the frame size changes and reused
                        // otherwise. The lock lets only one background conversion use it at
                        // a time.
                        if (_imageBuffer == null || _imageBuffer.Length != nWidth * nHeight * 3)
                        {
                            // Reallocated only when the size changes; a 640x480 frame needs 921600
                            // bytes.
                            _imageBuffer = new byte[nWidth * nHeight * 3];
                        }
                        GCHandle bufferHandle = GCHandle.Alloc(_imageBuffer, GCHandleType.Pinned);
                        try
                        {
                            // The pointer is valid only while the handle is pinned.
                            // GenerateBGRImageByArray gets the managed array after unpinning.
                            _imageBufferPtr = bufferHandle.AddrOfPinnedObject();
                            // The source pointer is copied into the closure and read when this task
                            // runs, while the callback waits for it.
                            ConvertToBGR(pData, nHeight, nWidth, cloneType, _imageBufferPtr);
                        }
                        finally
                        {
                            bufferHandle.Free();
                        }

                        GenerateBGRImageByArray(nWidth, nHeight, _imageBuffer, curImageSet);
                    }

                }).Wait();
            }
        }

        /// <summary>
        /// 相机模式发生变化
        /// </summary>
        /// <param name="opMode"></param>
        public override void CameraOpModeChanged(EnumHelper.CameraOpMode opMode)
        {
            // Ignored unless the device is open. Grabbing is stopped, the trigger is set up for
            // the new mode, and grabbing restarts at the end.
            if (CurrentState != EnumHelper.DeviceState.DSOpen)
                return;
            nRet = device.MV_CC_StopGrabbing_NET();
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Stop grabbing failed{nRet:x8}");
            }
            //如果是连续的，循环软触发取图，每次等待图片显示完成后再触发
            if (base.OpMode == EnumHelper.CameraOpMode.ContinuousMode)
            {
                //Set trigger mode to on
                device.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);

                //Set trigger source
                nRet = device.MV_CC_SetEnumValue_NET("TriggerSource", (uint)IIConfig.TriggerSource);

                // Double-checked locking keeps a single loop task running however often continuous
                // mode is re-entered.
                if(_continuesTask == null)
                {
                    lock(_continuesTaskLock)
                    {
                        if(_continuesTask == null)
                        {
                            _continuesTask = Task.Run(() =>
                            {
                                // The loop sends software trigger commands whatever the configured
                                // source is. Each trigger waits, with no timeout, for
                                // ImageShowedHandle before the next one.
                                Thread.Sleep(100);
                                while (base.OpMode == EnumHelper.CameraOpMode.ContinuousMode)
                                {
                                    device.MV_CC_SetCommandValue_NET("TriggerSoftware");
                                    ImageShowedHandle.WaitOne();
                                }
                                // Cleared when the mode leaves continuous, so a later switch back
                                // starts a new loop.
                                _continuesTask = null;
                            });
                        }
                    }
                }
            }
            else
            {
                //Set trigger mode to on
                device.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);

                //Set trigger source
                nRet = device.MV_CC_SetEnumValue_NET("TriggerSource", (uint)IIConfig.TriggerSource);
                // Only the non-continuous branch checks the trigger-source result.
                if (nRet != MyCamera.MV_OK)
                {
                    throw new Exception("Set " + IIConfig.TriggerSource.ToString() + " Trigger failed!");
                }
            }

            //Start grab image
            nRet = device.MV_CC_StartGrabbing_NET();
            if (nRet != MyCamera.MV_OK)
            {
                throw new Exception($"Start grabbing failed:{nRet:x8}");
            }
        }

        /// <summary>
        /// Bayer格式转换为BGR
        /// </summary>
        /// <param name="pSrc">源数据缓冲区</param>
        /// <param name="nHeight">源图像高</param>
        /// <param name="nWidth">源图像宽</param>
        /// <param name="srcPixelType">源数据类型</param>
        /// <param name="pDst">目标图像指针</param>
        public int ConvertToBGR(IntPtr pSrc, int nHeight, int nWidth, MyCamera.MvGvspPixelType srcPixelType, IntPtr pDst)
        {
            // 从源数据转换为目标数据
            if (IntPtr.Zero == pSrc || IntPtr.Zero == pDst)
            {
                // MV_E_PARAMETER for a null source or destination. Otherwise it returns MV_OK on
                // success or -1 when the SDK conversion fails.
                return MyCamera.MV_E_PARAMETER;
            }
            int nRet = MyCamera.MV_OK;

            //输出图像格式
            MyCamera.MV_PIXEL_CONVERT_PARAM stConvertPixelParam = new MyCamera.MV_PIXEL_CONVERT_PARAM();
            // The conversion parameters always target BGR8_Packed at the source size.
            stConvertPixelParam.pSrcData = pSrc;
            if (IntPtr.Zero == stConvertPixelParam.pSrcData)
            {
                return -1;
            }

            // 设置对应的相机宽高
            stConvertPixelParam.nWidth = (ushort)nWidth;
            // Width and height are narrowed to 16 bits, so frames are expected below 65536 on each
            // side.
            stConvertPixelParam.nHeight = (ushort)nHeight;

            // 获取对应的数据长度
            stConvertPixelParam.enSrcPixelType = srcPixelType;
            // Bits 16–23 of the pixel-type value are taken as bits per pixel. Pixel count times
            // that, divided by 8, gives bytes: 100x100 at 12 bits gives 15000.
            stConvertPixelParam.nSrcDataLen = (uint)((nWidth * nHeight * (((uint)srcPixelType >> 16) & 0x00ff)) >> 3);

            // 图像缓存大小计算
            stConvertPixelParam.nDstBufferSize = (uint)(nWidth * nHeight * 3 * 8 >> 3);
            // The destination must hold width*height*3 bytes; the *8 and >>3 cancel out.
            stConvertPixelParam.pDstBuffer = pDst;
            stConvertPixelParam.enDstPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed;

            // 像素格式转换
            nRet = device.MV_CC_ConvertPixelType_NET(ref stConvertPixelParam);
            if (MyCamera.MV_OK != nRet)
            {
                return -1;
            }
            return MyCamera.MV_OK;
        }

        /// <summary>
        /// Checks whether the pixel format is monochrome
        /// </summary>
        private bool IsMonoData(MyCamera.MvGvspPixelType enGvspPixelType)
        {
            // True for Mono8, Mono10 and Mono12, plain or packed.
            switch (enGvspPixelType)
            {
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12_Packed:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks whether the pixel format is color
        /// </summary>
        private bool IsColorData(MyCamera.MvGvspPixelType enGvspPixelType)
        {
            // Decides which frames ImageCallbackFunc converts as colour: 8/10/12-bit Bayer in four
            // orders, plain and packed, the YUV422 and YCbCr411 formats, RGB8 and BGR8. Every
            // other format except Mono8 is rejected there.
            switch (enGvspPixelType)
            {
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YCBCR411_8_CBYYCRYY:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// 相机发生异常事件中断后进行重新连接
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="pUser"></param>
        private void cbExceptiondelegate(uint nMsgType, IntPtr pUser)
        {
            // Every exception message is logged. Only a device-disconnect message on a device that
            // is not closed starts the reconnect loop below.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, Name + $"异常报警，" + $"{nMsgType}");
            if (nMsgType == MyCamera.MV_EXCEPTION_DEV_DISCONNECT)
            {
                if(CurrentState != EnumHelper.DeviceState.DSClose)
                {
                    // Each attempt waits one second, then calls Stop and Start. Success sets the
                    // counter to -1 and ends the loop. Failures count 3→2→1→0, and the third
                    // failure sets DSExcept.
                    int remainReconnectTimes = 3;
                    do
                    {
                        try
                        {
                            Thread.Sleep(1000);
                            Stop();
                            Start();
                            remainReconnectTimes = -1;
                        }
                        catch (Exception e)
                        {
                            remainReconnectTimes--;
                            if (remainReconnectTimes > 0)
                            {
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, "重新连接异常：" + ExceptionHelper.GetExceptionMessage(e));
                            }
                            else
                            {
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"重新连接失败");
                                CurrentState = EnumHelper.DeviceState.DSExcept;
                            }
                        }
                    }
                    while (remainReconnectTimes > 0);
                }
            }
        }
    }
}
