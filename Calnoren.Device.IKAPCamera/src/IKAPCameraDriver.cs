/*
 * Drives a line-scan camera through the IKap SDKs. The configured camera interface selects one of
 * two acquisition paths. GigE cameras stream into host buffers that this class allocates and reads
 * through IKapC stream calls. CXP and CameraLink cameras are read through a frame grabber board
 * opened with IKapBoard. Start finds the device by serial number, opens it, applies triggers and
 * buffers, registers native callbacks and starts grabbing, and Stop undoes this. The frame
 * callbacks share m_nCurFrameIndex and _snapWithoutImageSetFlag, raise OnImageSetOutput and signal
 * _snapHandle, which lets Snapshot(config) wait for a frame; most SDK statuses go through the
 * IKAPResult and IKAPBaoardResult setters, which log and throw on failure.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;
using IKapBoardClassLibrary;
using IKapC.NET;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static IKapBoardClassLibrary.IKapBoard;

namespace Calnoren.Device.IKAPCamera
{
    /// <summary>
    /// IKAPCamera驱动
    /// </summary>
    [DeviceAttribute("IKAPCamera", "IKAP线扫相机", EnumHelper.DeviceAttributeType.Device)]
    public class IKAPCameraDriver : CameraBase
    {
        /// <summary>
        /// Exposure value last written to the camera. UploadOperationConfig skips the write when a
        /// request equals it. It starts at 0, so the first positive request is always sent.
        /// </summary>
        private float _lastExposure = 0;
        /// <summary>
        /// Set to true only at the end of Start, once acquisition is running. It gates the teardown
        /// in Stop, makes ResetStream do nothing before Start, and decides whether SetTriggerSource
        /// stops and restarts the GigE stream around its feature writes.
        /// </summary>
        private bool _isStreamStarted = false;

        #region IKAPCamera参数
        /// <summary>
        /// Device handle from ItkDevOpen; -1 means not open. Both close routines reset it to -1, so
        /// a second close skips ItkDevClose.
        /// </summary>
        private nint m_hCamera = -1;
        /// <summary>
        /// GigE stream handle allocated in CreateStreamAndBuffer. It stays -1 for CXP and
        /// CameraLink, and Stop uses that to decide whether to run the GigE teardown.
        /// </summary>
        private nint m_hStream = -1;

        /// <summary>
        /// Grabber board handle, opened only for CXP and CameraLink. It stays -1 for GigE, which is
        /// how Stop decides whether to stop, unregister and close the board.
        /// </summary>
        private nint m_hBoard = -1;
        /// <summary>
        /// Chooses between the gray and the color image builders in both frame callbacks. It is set
        /// from the camera pixel format on GigE and from the board image type on CXP and
        /// CameraLink.
        /// </summary>
        private bool _isGrayImage = true;
        /// <summary>
        /// Used only on the board path, where OnFrameReadyFunc uses it to choose between "bgr" and
        /// "rgb" interleaving for color frames.
        /// </summary>
        private ImageType _imageType = (ImageType)IMAGE_TYPE_MONO;
        /// <summary>
        /// GigE frame buffers. The first entry is the buffer handed to ItkDevAllocStream, and the
        /// rest follow in the order they were added with ItkStreamAddBuffer. cbOnEndOfFrameFunc
        /// picks one by m_nCurFrameIndex, round robin, so this order sets which buffer each frame
        /// is read from.
        /// </summary>
        private List<nint> m_hBufferList = new List<nint>(); /// 帧缓存
        /// <summary>
        /// Shared by both frame callbacks and advanced once per event, whether or not the frame was
        /// output. It wraps modulo the buffer count, so with ImageBufferCount 3 it runs 0, 1, 2, 0.
        /// </summary>
        private int m_nCurFrameIndex = 0;                    /// 当前缓存帧索引
        /// <summary>
        /// Number of GigE host buffers. CreateStreamAndBuffer always creates the first one and then
        /// adds buffers from index 1 upward, so any value of 1 or less yields a single buffer.
        /// </summary>
        private int m_nBufferCountOfStream = 1;              /// 数据流帧缓存数量
        /// <summary>
        /// Unmanaged staging area sized from the first buffer's BUFFER_PRM_SIZE. Every GigE frame
        /// is copied into it with ItkBufferRead and the images are built from it, so one area is
        /// reused for all frames. CloseGigeDevice releases it.
        /// </summary>
        private nint m_bufferData = -1;              /// 图像缓存区Data指针
        #endregion 

        #region IKAP常量
        private const uint DEVICE_OPEN_MODE = 4u;

        /// <summary>
        /// Pixel format codes passed to ItkBufferNew. CreateStreamAndBuffer uses the MONO8 code
        /// when the camera reports "Mono8" and the RGB8 code for anything else.
        /// </summary>
        private const uint PIXEL_FORMAT_MONO8 = 526337u;
        private const uint PIXEL_FORMAT_RGB8 = 17307656u;

        /// <summary>
        /// Buffer parameter ids read with ItkBufferGetPrm. A buffer whose state equals
        /// BUFFER_STATE_FILLED is treated as a complete frame.
        /// </summary>
        private const uint BUFFER_PRM_STATE = 458756u;
        private const uint BUFFER_PRM_SIZE = 589832u;
        private const uint BUFFER_STATE_FILLED = 2u;

        /// <summary>
        /// Stream parameter ids written by ConfigureStream. Each value is passed to the SDK through
        /// a 4-byte unmanaged block rather than by value.
        /// </summary>
        private const uint STREAM_PRM_ACQMODE = 131076u;
        private const uint STREAM_PRM_FRAMECOUNT = 196612u;
        private const uint STREAM_PRM_ACQTYPE = 327684u;
        private const uint STREAM_PRM_WAITCAMERA_TIMEOUT = 786436u;
        private const int STREAM_FRAME_COUNT = 2;
        private const int STREAM_ACQ_MODE_NORMAL = 0;

        /// <summary>
        /// GigE stream event ids. ConfigureStream registers with them and UnRegisterGigeCallback
        /// unregisters with the same ids, so the two lists have to stay in step.
        /// </summary>
        private const uint STREAM_EVT_START = 65536u;
        private const uint STREAM_EVT_STOP = 131072u;
        private const uint STREAM_EVT_FRAME_READY = 524288u;
        private const uint STREAM_EVT_TIMEOUT = 1048576u;
        private const uint STREAM_EVT_FRAME_LOST = 2097152u;

        /// <summary>
        /// Board info ids used with IKapSetInfo and IKapGetInfo on the CXP and CameraLink paths.
        /// </summary>
        private const uint BOARD_IMAGE_WIDTH = 268435457u;
        private const uint BOARD_IMAGE_HEIGHT = 268435458u;
        private const uint BOARD_TIMEOUT = 268435461u;
        private const uint BOARD_ACTUAL_CHANNEL_ID = 268435465u;
        private const uint BOARD_IMAGE_TYPE = 268435466u;
        private const uint BOARD_FRAME_COUNT = 268435467u;
        private const uint BOARD_FRAME_COUNT_BUFFER = 268435468u;
        private const uint BOARD_BUFF_AUTO_MANAGE = 268435469u;
        private const uint BOARD_BUFF_TRANSFER_PARTIAL = 268435470u;
        private const uint BOARD_TRIGGER_FRAME_ENABLE = 268435484u;
        private const uint BOARD_TRIGGER_FRAME_SOURCE = 268435485u;
        private const uint BOARD_TRIGGER_LINE_SOURCE = 268435495u;
        private const uint BOARD_TRIGGER = 268435552u;

        /// <summary>
        /// Board event ids. ConfigureFrameGrabber registers a callback for each of them and
        /// UnRegisterCXPCallback removes them.
        /// </summary>
        private const uint BOARD_EVT_GRAB_START = 0u;
        private const uint BOARD_EVT_FRAME_READY = 1u;
        private const uint BOARD_EVT_GRAB_STOP = 2u;
        private const uint BOARD_EVT_FRAME_LOST = 3u;
        private const uint BOARD_EVT_TIMEOUT = 4u;

        /// <summary>
        /// Values written to board info ids. SoftwareTrigger writes the immediate trigger mode, and
        /// the CXP trigger setup writes the frame and line trigger sources.
        /// </summary>
        private const int CXP_TRIGGER_MODE_IMMEDIATE = 1;
        private const int CXP_TRIGGER_SOURCE_LINE3 = 0;
        private const int CXP_TRIGGER_SOURCE_LINE5 = 5;
        private const int CXP_TRIGGER_SOURCE_SOFTWARE = 6;
        private const int CXP_LINE_TRIGGER_SOURCE_DEFAULT = 0;

        /// <summary>
        /// Values of BOARD_IMAGE_TYPE. ConfigureFrameGrabber treats 0 as gray, and OnFrameReadyFunc
        /// interleaves 1 as "bgr" and any other color value as "rgb".
        /// </summary>
        private const int IMAGE_TYPE_MONO = 0;
        private const int IMAGE_TYPE_BGR = 1;
        #endregion

        #region Halcon参数
        /// <summary>
        /// Frame size used to build images in the callbacks. It comes from the camera Width and
        /// Height features on GigE and from the board on CXP and CameraLink, and both are read
        /// before acquisition starts.
        /// </summary>
        private int _imageWidth = 0;
        private int _imageHeight = 0;
        #endregion
        #region 流模式回调
        /// <summary>
        /// Holding the stream callback delegates in fields keeps them reachable by the garbage
        /// collector while native code holds their function pointers. ConfigureStream assigns them
        /// before registering.
        /// </summary>
        public IKapC.NET.IKapCLib.PITKSTREAMCALLBACK cbOnStartOfStreamProc = null; // Stream start callback function          
        public IKapC.NET.IKapCLib.PITKSTREAMCALLBACK cbOnEndOfFrameProc = null;    // Stream end of frame callback function    
        public IKapC.NET.IKapCLib.PITKSTREAMCALLBACK cbOnTimeOutProc = null;       // Stream time out callback function 
        public IKapC.NET.IKapCLib.PITKSTREAMCALLBACK cbOnFrameLostProc = null;     // Frame lost callback function
        public IKapC.NET.IKapCLib.PITKSTREAMCALLBACK cbOnEndOfStreamProc = null;   // Stream end callback function  
        #endregion

        #region CXP模式回调
        /// <summary>
        /// Board callback signature. ConfigureFrameGrabber turns each delegate into a function
        /// pointer with Marshal.GetFunctionPointerForDelegate and keeps it in a field so it stays
        /// reachable while the board is registered.
        /// </summary>
        private delegate void IKapCallBackProc(nint pParam);
        private IKapCallBackProc OnGrabStartProc;
        private IKapCallBackProc OnFrameLostProc;
        private IKapCallBackProc OnTimeoutProc;
        private IKapCallBackProc OnFrameReadyProc;
        private IKapCallBackProc OnGrabStopProc;

        // 单行相机一帧图像的总行数
        public int m_nTotalFrameCount = 1;
        #endregion
        /// <summary>
        /// Reads the camera's ExposureTime feature as a double and returns it as a float in a new
        /// IKAPCameraOperationConfig. No other setting is filled in, and a failed feature
        /// allocation throws through IKAPResult.
        /// </summary>
        public override IOperationConfig GetOperationConfigFromDevice()
        {
            nint hFeature = new nint();
            double expoTime = 0.0;
            IKAPResult = IKapCLib.ItkDevAllocFeature(m_hCamera, "ExposureTime", ref hFeature);
            IKapCLib.ItkFeatureGetDouble(hFeature, ref expoTime);

            return new IKAPCameraOperationConfig() { Exposure = (float)expoTime };
        }
        /// <summary>
        /// Entering single-snapshot mode restarts acquisition through ResetStream. Other modes
        /// leave it running, and ResetStream returns at once if Start has not finished.
        /// </summary>
        public override void CameraOpModeChanged(EnumHelper.CameraOpMode opMode)
        {
            if (opMode == EnumHelper.CameraOpMode.SingleSnapShot)
            {
                ResetStream();
            }
        }
        /// <summary>
        /// Forces single-snapshot mode and marks the next frame so it is delivered without an
        /// HImage. Only the Software trigger source fires a trigger here; other sources wait for
        /// their external signal.
        /// </summary>
        public override void Snapshot()
        {
            if (OpMode != EnumHelper.CameraOpMode.SingleSnapShot)
            {
                OpMode = EnumHelper.CameraOpMode.SingleSnapShot;
            }
            // The frame callbacks compute useHImage as single-snapshot mode AND NOT this flag.
            // While it is set, the next frame builds no HImage and does not signal _snapHandle,
            // and the callback clears it after raising OnImageSetOutput.
            _snapWithoutImageSetFlag = true;
            if (IIConfig.TriggerSource == IKAPTriggerSource.Software)
            {
                SoftwareTrigger();
            }
        }
        /// <summary>
        /// 软触发一帧
        /// </summary>
        private void SoftwareTrigger()
        {
            // GigE cameras fire through the camera's TriggerSoftware command feature. Every other
            // interface falls to the default branch and triggers through the board's BOARD_TRIGGER
            // info.
            switch (IIConfig.CameraInterface)
            {
                case IKapCameraInterface.Gige:
                    SetFeatureCommand("TriggerSoftware");
                    break;
                default:
                    IKAPBaoardResult = IKapBoardClassLibrary.IKapBoard.IKapSetInfo(m_hBoard,
                    BOARD_TRIGGER, CXP_TRIGGER_MODE_IMMEDIATE);
                    break;
            }
        }
        /// <summary>
        /// Runs up to two phases selected by the config flags: trigger (clear the queue, run
        /// base.Snapshot, fire a software trigger) and then take (read ImageSetQueue, waiting if
        /// needed, and remove the chosen set). It returns null when config is not an
        /// IKAPCameraOperationConfig or IsSnapshotAction is false.
        /// </summary>
        public override IImageSet Snapshot(IOperationConfig config)
        {
            IImageSet imageSet = null;
            OpMode = EnumHelper.CameraOpMode.SingleSnapShot;
            if (config is IKAPCameraOperationConfig cfg)
            {
                if (cfg.IsTriggerAction)
                {
                    if (IIConfig.TriggerSource == IKAPTriggerSource.Software)
                    {
                        // Emptying the queue before a software trigger means any image queued
                        // afterwards arrived after this trigger. When IsResetStreamWhenClearBuffer
                        // is set, this also restarts acquisition.
                        ClearImageBufferQueue();
                    }
                    base.Snapshot(config);
                    if (IIConfig.TriggerSource == IKAPTriggerSource.Software)
                    {
                        SoftwareTrigger();
                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Action, $"{Name}图片软触发完成");
                    }
                }
                if (cfg.IsSnapshotAction)
                {
                    this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"{Name}开始主动取图，当前缓存数量{ImageSetQueue.Count}");
                    // Reset happens before the queue is inspected. A frame that arrives from here
                    // on leaves the handle signalled for the wait below, and a signal left over
                    // from earlier is discarded.
                    _snapHandle.Reset();
                    lock (ImageQueueLock)
                    {
                        // The first look only peeks to decide whether to wait. IsFIFO picks the
                        // oldest entry at index 0; otherwise the newest at the end is taken.
                        if (ImageSetQueue.Count > 0)
                        {
                            if (IIConfig.IsFIFO)
                            {
                                imageSet = ImageSetQueue[0];
                            }
                            else
                            {
                                imageSet = ImageSetQueue[ImageSetQueue.Count - 1];
                            }
                        }
                    }

                    // Waits only if nothing is queued or the chosen set has no HImage. _snapHandle
                    // is set only by a callback that built an HImage, so a timeout throws and the
                    // queue is left untouched.
                    if (imageSet == null || imageSet.HImage == null)
                    {
                        bool result = _snapHandle.WaitOne(IIConfig.GrapImageTimeout);
                        if (!result)
                        {
                            throw new Exception(Name + "主动取图动作超时");
                        }
                    }

                    // The pick is repeated under the lock because callbacks may have added sets
                    // during the wait, and this time the set is removed. If the queue is empty
                    // here, imageSet keeps whatever the first look found, which may be null, and
                    // that value is returned.
                    lock (ImageQueueLock)
                    {
                        if (ImageSetQueue.Count > 0)
                        {
                            if (IIConfig.IsFIFO)
                            {
                                imageSet = ImageSetQueue[0];
                            }
                            else
                            {
                                imageSet = ImageSetQueue[ImageSetQueue.Count - 1];
                            }
                            ImageSetQueue.Remove(imageSet);
                        }
                    }

                    this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"{Name}图片主动输出，缓存数量{ImageSetQueue.Count}");
                    return imageSet;
                }
            }
            return imageSet;
        }
        /// <summary>
        /// Writes exposure only when it is positive and differs from the last value written. With
        /// 500 stored, a request of 500 or 0 is skipped and 800 is written. _lastExposure changes
        /// only after the write, because IKAPResult throws first on failure.
        /// </summary>
        public override void UploadOperationConfig(IOperationConfig config)
        {
            if (config is CameraOperationConfigBase cfg)
            {
                if (cfg.Exposure > 0 && cfg.Exposure != _lastExposure)
                {
                    IKAPResult = IKapCLib.ItkDevSetDouble(m_hCamera, "ExposureTime", cfg.Exposure);
                    _lastExposure = cfg.Exposure;
                }
            }
        }
        /// <summary>
        /// Copies ImageBufferCount into both the GigE buffer count and the board frame count, so
        /// m_nCurFrameIndex wraps at the same length on either path. This must run before Start,
        /// which allocates buffers from these counts.
        /// </summary>
        protected override void Init()
        {
            // Internal image processing modules and properties initialization
            IKAPResult = IKAPGlobal.Initial();
            // The image frame count is equal to frame buffer count in stream
            m_nBufferCountOfStream = IIConfig.ImageBufferCount;
            // defaulted to frame buffer count in stream
            m_nTotalFrameCount = IIConfig.ImageBufferCount;
        }
        /// <summary>
        /// Opens the camera whose serial number matches the configuration and, for CXP and
        /// CameraLink, the grabber board behind it. It then loads the user set, applies the
        /// per-interface setup and starts acquisition. Any failing checked SDK status throws,
        /// leaving _isStreamStarted false.
        /// </summary>
        protected override void Start()
        {
            uint nCount = 0;

            // Get the total count of devices which have been detected
            IKAPResult = IKapCLib.ItkManGetDeviceCount(ref nCount);

            // With no devices detected, the search below could not match, so start fails
            // immediately.
            if (nCount == 0)
            {
                throw new ProcessException("未能获取IKAP相机设备信息");
            }
            int deviceIndex = -1;
            IKapCLib.ITKDEV_INFO device_info = new IKapCLib.ITKDEV_INFO();
            // Takes the first device whose serial number matches exactly; its index is also used
            // to query CXP and CameraLink device info.
            for (int i = 0; i < nCount; ++i)
            {
                // Get the specified device information according to the index
                IKAPResult = IKapCLib.ItkManGetDeviceInfo((uint)i, ref device_info);

                if (device_info.SerialNumber == IIConfig.SerialNum)
                {
                    deviceIndex = i;
                    break;
                }
            }

            if (deviceIndex < 0)
            {
                throw new ProcessException($"未能寻找到{IIConfig.SerialNum}的相机");
            }

            // Open the specified device
            IKAPResult = IKapCLib.ItkDevOpen((uint)deviceIndex, DEVICE_OPEN_MODE, ref m_hCamera);
            // 打开图像采集卡
            switch (IIConfig.CameraInterface)
            {
                case IKapCameraInterface.CXP:
                    IKapCLib.ITK_CXP_DEV_INFO cxpInfo = new IKapCLib.ITK_CXP_DEV_INFO();
                    IKAP_CXP_BOARD_INFO boardInfo = new IKAP_CXP_BOARD_INFO();
                    IKAPResult = IKapCLib.ItkManGetCXPDeviceInfo((uint)deviceIndex, ref cxpInfo);
                    CopyCXPInfo(cxpInfo, ref boardInfo);
                    // CopyCXPInfo turns the SDK's CXP device info into the board info layout that
                    // IKapOpenCXP expects.
                    m_hBoard = IKapOpenCXP(0, boardInfo.BoardIndex, boardInfo);
                    if (m_hBoard == -1)
                    {
                        IKAPBaoardResult = 5;
                    }
                    break;
                case IKapCameraInterface.CameraLink:
                    IKapCLib.ITK_CL_DEV_INFO clInfo = new IKapCLib.ITK_CL_DEV_INFO();
                    IKAPResult = IKapCLib.ItkManGetCLDeviceInfo((uint)deviceIndex, ref clInfo);
                    m_hBoard = IKapOpen(clInfo.HostInterface, clInfo.BoardIndex);
                    if (m_hBoard == -1)
                    {
                        IKAPBaoardResult = 5;
                    }
                    break;
            }
            // Runs for every interface once the camera, and any board, is open. It loads the
            // configured user set before the trigger features are written, so the writes that
            // follow take precedence over the loaded values.
            SetUserSetSelector();
            // Open the specifed stream channel and create acquisition buffer
            switch (IIConfig.CameraInterface)
            {
                // GigE order: line trigger, frame trigger, buffers, stream parameters and
                // callbacks, then a continuous start. SetTriggerSource runs here with
                // _isStreamStarted still false, so it does not stop or start the stream that does
                // not exist yet.
                case IKapCameraInterface.Gige:
                    SetLineTriggerMode();
                    SetTriggerSource();
                    CreateStreamAndBuffer();
                    ConfigureStream();
                    // Start the image capture
                    IKAPResult = IKapCLib.ItkStreamStart(m_hStream, IKapCLib.ITKSTREAM_CONTINUOUS);
                    break;
                case IKapCameraInterface.CXP:
                    // The CXP path skips IKapLoadConfigurationFromFile when no file is configured
                    // and logs that the board defaults are used.
                    if (string.IsNullOrWhiteSpace(IIConfig.CXPInterfaceFile))
                    {
                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}未设置配置文件路径，使用默认配置");
                    }
                    else
                    {
                        IKAPBaoardResult = IKapLoadConfigurationFromFile(m_hBoard, IIConfig.CXPInterfaceFile);
                    }
                    // After the triggers and board setup, the camera is stopped, the board starts
                    // grabbing and only then is the camera restarted. The board is therefore
                    // grabbing before the camera resumes sending.
                    SetCXPFrameTrigger();
                    SetCXPLineTrigger();
                    ConfigureFrameGrabber();
                    IKAPResult = IKapCLib.ItkDevExecuteCommand(m_hCamera, "AcquisitionStop");
                    IKAPBaoardResult = IKapStartGrab(m_hBoard, 0);
                    IKAPResult = IKapCLib.ItkDevExecuteCommand(m_hCamera, "AcquisitionStart");
                    break;
                case IKapCameraInterface.CameraLink:
                    // CameraLink reads its board file from the same CXPInterfaceFile setting. It
                    // sets no triggers and sends no acquisition commands to the camera.
                    if (string.IsNullOrWhiteSpace(IIConfig.CXPInterfaceFile))
                    {
                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}未设置配置文件路径，使用默认配置");
                    }
                    else
                    {
                        IKAPBaoardResult = IKapLoadConfigurationFromFile(m_hBoard, IIConfig.CXPInterfaceFile);
                    }
                    ConfigureFrameGrabber();
                    IKAPBaoardResult = IKapStartGrab(m_hBoard, 0);
                    break;
            }


            // Set only after acquisition has started, so a failure earlier in Start leaves Stop's
            // teardown skipped. The TriggerSource subscription added here is removed at the top of
            // Stop.
            _isStreamStarted = true;
            IIConfig.PropertyChanged += IIConfig_PropertyChanged;
            IKAPGlobal.ConnectionCamera();
            base.Start();
        }
        /// <summary>
        /// Unsubscribes first, so a TriggerSource change during teardown cannot restart the stream.
        /// Exceptions are logged and not rethrown, so DisconnectCamera and base.Stop always run.
        /// </summary>
        protected override void Stop()
        {
            IIConfig.PropertyChanged -= IIConfig_PropertyChanged;
            try
            {
                if (_isStreamStarted)
                {
                    // A valid stream handle identifies the GigE path. Buffers and the camera are
                    // released there, and the board branch below is skipped because m_hBoard stays
                    // -1.
                    if (m_hStream != -1)
                    {
                        IKapCLib.ItkStreamStop(m_hStream);
                        UnRegisterGigeCallback();
                        CloseGigeDevice();
                    }
                    // The board path stops grabbing before unregistering callbacks, then closes
                    // both the board and the camera.
                    if (m_hBoard != -1)
                    {
                        IKAPBaoardResult = IKapStopGrab(m_hBoard);
                        UnRegisterCXPCallback();
                        CloseCXPDevice();
                    }
                    _isStreamStarted = false;
                }
            }
            catch (Exception ex)
            {
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}关闭时异常，" + ExceptionHelper.GetExceptionMessage(ex));
            }
            IKAPGlobal.DisconnectCamera();
            base.Stop();
        }

        /// <summary>
        /// Pause and Resume do nothing, so acquisition and callbacks keep running between them.
        /// </summary>
        protected override void Pause()
        {

        }

        protected override void Resume()
        {

        }

        /// <summary>
        /// Only a TriggerSource change reacts here. It reapplies the frame-trigger camera features
        /// through SetTriggerSource.
        /// </summary>
        private void IIConfig_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IIConfig.TriggerSource))
            {
                SetTriggerSource();
            }
        }

        /// <summary>
        /// After the base queue is cleared, acquisition is restarted too if the configuration asks
        /// for it.
        /// </summary>
        public override void ClearImageBufferQueue()
        {
            base.ClearImageBufferQueue();
            if (IIConfig.IsResetStreamWhenClearBuffer)
            {
                ResetStream();
            }
        }
        /// <summary>
        /// Restarts acquisition for the current interface without reallocating anything. Exceptions
        /// are logged and swallowed, so callers carry on even if the restart failed.
        /// </summary>
        private void ResetStream()
        {
            if (!_isStreamStarted) return;

            try
            {
                switch (IIConfig.CameraInterface)
                {
                    case IKapCameraInterface.Gige:
                        IKAPResult = IKapCLib.ItkStreamStop(m_hStream);
                        IKAPResult = IKapCLib.ItkStreamStart(m_hStream, IKapCLib.ITKSTREAM_CONTINUOUS);
                        break;
                    // CXP restarts the board grab first and then stops and starts the camera
                    // acquisition, so the camera resumes sending to a board that is already
                    // grabbing.
                    case IKapCameraInterface.CXP:
                        IKAPBaoardResult = IKapStopGrab(m_hBoard);
                        IKAPBaoardResult = IKapStartGrab(m_hBoard, 0);
                        IKAPResult = IKapCLib.ItkDevExecuteCommand(m_hCamera, "AcquisitionStop");
                        IKAPResult = IKapCLib.ItkDevExecuteCommand(m_hCamera, "AcquisitionStart");
                        break;
                    case IKapCameraInterface.CameraLink:
                        IKAPBaoardResult = IKapStopGrab(m_hBoard);
                        IKAPBaoardResult = IKapStartGrab(m_hBoard, 0);
                        break;
                }

            }
            catch (Exception ex)
            {
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"重置" + Name + "图像流时异常，" + ExceptionHelper.GetExceptionMessage(ex));
            }
        }

        #region IKAPCamera操作
        /// <summary>
        /// Cast with "as". If InitialConfig is another type this is null and every member access in
        /// the driver throws.
        /// </summary>
        private IKAPCameraInitialConfig IIConfig => InitialConfig as IKAPCameraInitialConfig;
        /// <summary>
        /// A write-only sink: assigning an IKapC status is the check. Zero does nothing. Any other
        /// value is logged with its ItkStatusErrorId name and thrown as a ProcessException, which
        /// stops the caller at that step.
        /// </summary>
        private uint IKAPResult
        {
            set
            {
                if (value != 0u)
                {
                    // A code with no matching ItkStatusErrorId member prints as its number,
                    // because Enum.ToString falls back to the numeric value.
                    string msg = $"{Name}操作异常，错误码:{value} {((ItkStatusErrorId)(int)value).ToString()}";
                    this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, msg);
                    throw new ProcessException(msg);
                }
            }
        }
        /// <summary>
        /// Board calls report success as IKAP_TRUE. Any other value pulls the board's last error,
        /// logs it and throws. Assigning 5 on a failed open is what forces this path.
        /// </summary>
        private int IKAPBaoardResult
        {
            set
            {
                if (value != IKAP_TRUE)
                {
                    string msg = "";
                    IKAPERRORINFO IKAPErrInfo = new IKAPERRORINFO();
                    IKapGetLastError(ref IKAPErrInfo, true);
                    // X4 pads each field to at least four hex digits, so an error code of 5 prints
                    // as 0x0005.
                    msg = $"{Name}操作异常，错误信息 Board Type = 0x{IKAPErrInfo.uBoardType.ToString("X4")},Board Index = 0x{IKAPErrInfo.uBoardIndex.ToString("X4")},Error Code= 0x{IKAPErrInfo.uErrorCode.ToString("X4")}";
                    this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, msg);
                    throw new ProcessException(msg);
                }
            }
        }
        /// <summary>
        /// The selector is written first because UserSetLoad loads whichever user set the selector
        /// names at that moment.
        /// </summary>
        private void SetUserSetSelector()
        {
            SetFeatureEnum("UserSetSelector", IIConfig.UserSetSelector);
            SetFeatureCommand("UserSetLoad");
        }
        /// <summary>
        /// 设置触发方式
        /// </summary>
        private void SetTriggerSource()
        {
            // Once acquisition is running, the stream is stopped around the feature writes and
            // started again afterwards. During Start the flag is still false and this is skipped.
            if (_isStreamStarted)
            {
                IKAPResult = IKapCLib.ItkStreamStop(m_hStream);
            }
            // FrameStart is selected first because TriggerMode and TriggerSource apply to the
            // trigger that is currently selected.
            SetFeatureStr("TriggerSelector", "FrameStart");
            SetFeatureStr("TriggerMode", IIConfig.IsEnableFrameTrigger ? "On" : "Off");
            if (IIConfig.IsEnableFrameTrigger)
            {
                // The enum member name is sent as the camera's TriggerSource string. A name the
                // camera does not accept returns a nonzero status and throws through IKAPResult.
                SetFeatureStr("TriggerSource", IIConfig.TriggerSource.ToString());
            }
            if (_isStreamStarted)
            {
                IKAPResult = IKapCLib.ItkStreamStart(m_hStream, IKapCLib.ITKSTREAM_CONTINUOUS);
            }
        }
        /// <summary>
        /// 设置线扫触发模式
        /// </summary>
        private void SetLineTriggerMode()
        {
            // Selects the LineStart trigger and switches its mode only. No line trigger source is
            // written on the GigE path.
            SetFeatureStr("TriggerSelector", "LineStart");
            SetFeatureStr("TriggerMode", IIConfig.IsEnableLineTrigger ? "On" : "Off");
        }
        /// <summary>
        /// 创建数据流通道和缓存
        /// </summary>
        private void CreateStreamAndBuffer()
        {
            // Reads the frame size and pixel format and normalizes the format to Mono8 or RGB8. It
            // allocates the first buffer and sizes the staging area from it, allocates stream
            // channel 0 with that buffer, and then adds the remaining buffers.
            uint nCount = 0;
            long width = 0, height = 0;
            uint nPixelFormat = PIXEL_FORMAT_MONO8;
            IntPtr pValue = Marshal.AllocHGlobal(sizeof(ulong));
            StringBuilder pePixelFormat = new StringBuilder(128);
            uint nValueLen = 128;
            // Acquire the count of stream channel
            IKAPResult = IKapCLib.ItkDevGetStreamCount(m_hCamera, ref nCount);
            // Confrim the device if have stream channel
            if (nCount == 0)
            {
                throw new ProcessException("camera " + Name + " does not have image stream channel.");
            }
            // Retrieve the current device width and height
            IKAPResult = IKapCLib.ItkDevGetInt64(m_hCamera, "Width", ref width);
            _imageWidth = (int)width;
            IKAPResult = IKapCLib.ItkDevGetInt64(m_hCamera, "Height", ref height);
            _imageHeight = (int)height;

            // Retrieve the current pixel format, confirm whether the pixel format is defaulted to Mono.
            IKAPResult = IKapCLib.ItkDevToString(m_hCamera, "PixelFormat", pePixelFormat, ref nValueLen);
            // Any format starting with "Mono" counts as gray and is forced to Mono8; everything
            // else is forced to RGB8. For example, Mono12 becomes Mono8 and BayerRG8 becomes RGB8.
            _isGrayImage = pePixelFormat.ToString().StartsWith("Mono");
            string imageFormatStr = "Mono8";
            if (!_isGrayImage)
            {
                imageFormatStr = "RGB8";
            }

            SetFeatureStr("PixelFormat", imageFormatStr);
            // Reads back the format the camera now reports. That value is logged and decides the
            // buffer pixel format code below.
            GetFeatureStr("PixelFormat", pePixelFormat, ref nValueLen);
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"{Name}图像宽度{_imageWidth}，图像高度{_imageHeight}，像素格式{pePixelFormat.ToString()}");
            // Set image format control

            if (pePixelFormat.ToString() == "Mono8")
            {
                nPixelFormat = PIXEL_FORMAT_MONO8;
            }
            else
            {
                nPixelFormat = PIXEL_FORMAT_RGB8;
            }

            // Allocate the first frame buffer in host memory
            nint hBuffer = 0;
            // The first buffer is created on its own because ItkDevAllocStream takes a buffer
            // handle when the stream is allocated.
            IKAPResult = IKapCLib.ItkBufferNew(width, height, nPixelFormat, ref hBuffer);
            // push the frame buffer into buffer list
            m_hBufferList.Add(hBuffer);
            // Get the buffer size for image reading
            IKAPResult = IKapCLib.ItkBufferGetPrm(hBuffer, BUFFER_PRM_SIZE, pValue);

            // The 64-bit size is cut to uint and later to int for AllocHGlobal. This staging area
            // holds exactly one frame of the first buffer's size.
            uint nLen = (uint)Marshal.ReadInt64(pValue);
            // malloc memory for the first frame buffer
            m_bufferData = Marshal.AllocHGlobal((int)nLen);

            if (m_bufferData.Equals(-1))
            {
                CloseGigeDevice();
                IKAPGlobal.DisconnectCamera();
                throw new ProcessException("Camera " + Name + " Apply buffer data failure");
            }
            // Allocate stream with specifed camera handle(m_hCamera) and stream channel index (nStreamChannelIndex)
            IKAPResult = IKapCLib.ItkDevAllocStream(m_hCamera, 0, hBuffer, ref m_hStream);

            // Allocate the rest frame buffers (count - 1) into stream
            for (int i = 1; i < m_nBufferCountOfStream; ++i)
            {
                // hBuffer is reused for each new handle, and each one is added to both the stream
                // and the list. With ImageBufferCount 3 the list ends with 3 handles.
                IKAPResult = IKapCLib.ItkBufferNew(width, height, nPixelFormat, ref hBuffer);
                IKAPResult = IKapCLib.ItkStreamAddBuffer(m_hStream, hBuffer);
                // push the frame buffer into buffer list
                m_hBufferList.Add(hBuffer);
            }
        }
        /// <summary>
        /// 配置数据流通道
        /// </summary>
        private void ConfigureStream()
        {
            //Allocate 4 bytes memory.
            nint ptrFrameCount = Marshal.AllocHGlobal(sizeof(uint));
            // ItkStreamSetPrm takes a pointer, so each value is first written into its own
            // unmanaged 4-byte block.
            Marshal.WriteInt32(ptrFrameCount, 0, STREAM_FRAME_COUNT);
            nint ptrImageAcquisitionMode = Marshal.AllocHGlobal(sizeof(uint));
            Marshal.WriteInt32(ptrImageAcquisitionMode, 0, STREAM_ACQ_MODE_NORMAL);

            nint ptrAcquisitionType = Marshal.AllocHGlobal(sizeof(uint));
            Marshal.WriteInt32(ptrAcquisitionType, 0, (int)IKapCLib.ITKSTREAM_CONTINUOUS);

            // Acquisition mode, frame count and continuous acquisition type are written before the
            // callbacks are registered and before Start calls ItkStreamStart.
            IKAPResult = IKapCLib.ItkStreamSetPrm(m_hStream, STREAM_PRM_ACQMODE, ptrImageAcquisitionMode);
            IKAPResult = IKapCLib.ItkStreamSetPrm(m_hStream, STREAM_PRM_FRAMECOUNT, ptrFrameCount);
            IKAPResult = IKapCLib.ItkStreamSetPrm(m_hStream, STREAM_PRM_ACQTYPE, ptrAcquisitionType);

            //Allocate 4 bytes memory 
            nint nPtrTrigTimeout = Marshal.AllocHGlobal(sizeof(uint));
            //Set frame trigger time-out value
            Marshal.WriteInt32(nPtrTrigTimeout, 0, IIConfig.LineSignalTimeout);
            // Need to configure the timeout when the camera works by PLC or 3rd party trigger, for others, skip it since we have default value. 
            IKAPResult = IKapCLib.ItkStreamSetPrm(m_hStream, STREAM_PRM_WAITCAMERA_TIMEOUT, nPtrTrigTimeout);

            // Register start call back of image sream
            cbOnStartOfStreamProc = new IKapCLib.PITKSTREAMCALLBACK(cbOnStartOfStreamFunc);
            // Each stream callback gets m_hStream as its context argument. The frame handler does
            // not use that argument and finds its buffer through m_nCurFrameIndex instead.
            IKAPResult = IKapCLib.ItkStreamRegisterCallback(m_hStream, STREAM_EVT_START, cbOnStartOfStreamProc, m_hStream);

            // Register end of stream acquisition callback
            cbOnEndOfStreamProc = new IKapCLib.PITKSTREAMCALLBACK(cbOnEndOfStreamFunc);
            IKAPResult = IKapCLib.ItkStreamRegisterCallback(m_hStream, STREAM_EVT_STOP, cbOnEndOfStreamProc, m_hStream);

            // Register end of frame acquisition callback
            cbOnEndOfFrameProc = new IKapCLib.PITKSTREAMCALLBACK(cbOnEndOfFrameFunc);
            IKAPResult = IKapCLib.ItkStreamRegisterCallback(m_hStream, STREAM_EVT_FRAME_READY, cbOnEndOfFrameProc, m_hStream);

            // Register frame time out callback
            cbOnTimeOutProc = new IKapCLib.PITKSTREAMCALLBACK(cbOnTimeOutFunc);
            IKAPResult = IKapCLib.ItkStreamRegisterCallback(m_hStream, STREAM_EVT_TIMEOUT, cbOnTimeOutProc, m_hStream);

            // Register lost frame callback
            cbOnFrameLostProc = new IKapCLib.PITKSTREAMCALLBACK(cbOnFrameLostFunc);
            IKAPResult = IKapCLib.ItkStreamRegisterCallback(m_hStream, STREAM_EVT_FRAME_LOST, cbOnFrameLostProc, m_hStream);
        }

        /// <summary>
        /// 数据流开始图像采集事件回调
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="pContext"></param>
        public void cbOnStartOfStreamFunc(uint eventType, nint pContext)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, "开始获取流");
        }
        /// <summary>
        /// 帧图像获取完毕事件回调
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="pContext"></param>
        public void cbOnEndOfFrameFunc(uint eventType, nint pContext)
        {
            // Retrieve buffer pointer of current captured frame from stream buffer list
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, "获取帧结束，图片回调触发1");
            uint frameIndexInAcq = 0;
            nint pBufferState = Marshal.AllocHGlobal(sizeof(int));
            nint pData_ActualLen = Marshal.AllocHGlobal(sizeof(ulong));
            // The buffer comes from the driver's own round-robin counter rather than from the
            // event, so a missed event shifts every later read onto the wrong buffer.
            nint hBuffer = m_hBufferList.ElementAt(m_nCurFrameIndex);
            uint BufferState = 0;
            uint nActualDataLen = 0;

            IKAPResult = IKapCLib.ItkBufferGetPrm(hBuffer, BUFFER_PRM_STATE, pBufferState);
            BufferState = (uint)Marshal.ReadInt32(pBufferState);
            // An unfilled buffer is logged along with whether it will be dropped. It is still
            // output when IsInCompleteFrameOutput is set.
            if (BufferState != BUFFER_STATE_FILLED)
            {
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}图片输出状态{BufferState.ToString()}，{(IIConfig.IsInCompleteFrameOutput ? "" : "不做图片输出")}");
            }

            // Check if image is complete or incomplete frames are allowed
            if (IIConfig.IsInCompleteFrameOutput || BufferState == BUFFER_STATE_FILLED)
            {
                // In passive mode an extra ImageSet is created through NewImageSet with the
                // default save option before this frame's own set.
                if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)
                {
                    var initialSet = new ImageSet();
                    NewImageSet(initialSet, true, IIConfig.ImageSaveOption);
                }
                var imageSet = new ImageSet();
                nint pixelPtr = 0;
                ImageSaveOption saveOption = null;
                // Uses a per-shot save option if one is queued and can be dequeued; otherwise it
                // falls back to the configured default. A count of 0 skips TryDequeue through
                // short-circuit evaluation.
                if (_imageSaveOptionQueue.Count <= 0 || !_imageSaveOptionQueue.TryDequeue(out saveOption))
                {
                    saveOption = IIConfig.ImageSaveOption;
                }
                // An HImage is built only in single-snapshot mode and not for the first frame
                // after a parameterless Snapshot. Only this case wakes a Snapshot(config) waiter.
                bool useHImage = OpMode == EnumHelper.CameraOpMode.SingleSnapShot && !_snapWithoutImageSetFlag;
                NewImageSet(imageSet, useHImage, saveOption);
                try
                {
                    // Get buffer size and read the frame data
                    IKAPResult = IKapCLib.ItkBufferGetPrm(hBuffer, BUFFER_PRM_SIZE, pData_ActualLen);
                    nActualDataLen = (uint)Marshal.ReadInt64(pData_ActualLen);
                    // The frame is copied from the SDK buffer into the shared staging area using
                    // the size the buffer reports. Both image builders below read from that area.
                    IKAPResult = IKapCLib.ItkBufferRead(hBuffer, 0, m_bufferData, nActualDataLen);
                    HImage hImage = null;
                    if (useHImage)
                    {
                        hImage = new HImage();
                        if (_isGrayImage)
                        {
                            hImage.GenImage1("byte", _imageWidth, _imageHeight, m_bufferData);
                        }
                        else
                        {
                            // Color GigE frames are always interleaved as "rgb", because
                            // CreateStreamAndBuffer forces every non-mono camera format to RGB8.
                            hImage.GenImageInterleaved(m_bufferData, "rgb", _imageWidth, _imageHeight, 0, "byte", _imageWidth, _imageHeight, 0, 0, -1, 0);
                        }
                        imageSet.HImage = hImage;
                        // Wakes a Snapshot(config) caller that is waiting for a frame with an
                        // HImage.
                        _snapHandle.Set();
                    }

                    // raise callback
                    OnImageSetOutput?.Invoke(this, imageSet);

                    // In passive mode the set is delivered only through OnImageSetOutput and is
                    // removed from ImageSetQueue, so Snapshot(config) cannot also take it. The
                    // logged count is read outside the lock.
                    if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)
                    {
                        lock (ImageQueueLock)
                        {
                            ImageSetQueue.Remove(imageSet);
                        }
                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"{Name}图片被动输出，缓存数量{ImageSetQueue.Count}");
                    }
                    // Clearing the flag lets later single-snapshot frames build an HImage again.
                    _snapWithoutImageSetFlag = false;

                    if (_isGrayImage)
                    {
                        Generate8GrayImageByPointer(_imageWidth, _imageHeight, m_bufferData, imageSet);
                    }
                    else
                    {
                        GenerateRGBImageByPointer(_imageWidth, _imageHeight, m_bufferData, imageSet);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed. The unmanaged blocks are still freed and
                    // the frame counter still advances, because both steps follow the catch.
                    this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, Name + "取像异常：" + ExceptionHelper.GetExceptionMessage(ex));
                }
            }

            // These two blocks are allocated fresh on every frame event and released here.
            Marshal.FreeHGlobal(pBufferState);
            Marshal.FreeHGlobal(pData_ActualLen);

            // The counter advances even when the frame was dropped, so it keeps pace with the
            // stream's buffers. With 3 buffers it goes from 2 to 3 and wraps to 0.
            m_nCurFrameIndex++;
            m_nCurFrameIndex %= m_nBufferCountOfStream;
        }
        /// <summary>
        /// 数据流获取超时事件触发回调
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="pContext"></param>
        public void cbOnTimeOutFunc(uint eventType, nint pContext)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, "获取帧超时");
        }
        /// <summary>
        /// 数据流丢帧事件触发回调
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="pContext"></param>
        public void cbOnFrameLostFunc(uint eventType, nint pContext)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, "获取帧丢失");
        }
        /// <summary>
        /// 数据流停止事件触发回调
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="pContext"></param>
        public void cbOnEndOfStreamFunc(uint eventType, nint pContext)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "获取流结束");
        }
        /// <summary>
        /// 注销相机回调
        /// </summary>
        private void UnRegisterGigeCallback()
        {
            // Statuses are ignored here, so every event is unregistered even if one call fails.
            IKapCLib.ItkStreamUnregisterCallback(m_hStream, STREAM_EVT_START);
            IKapCLib.ItkStreamUnregisterCallback(m_hStream, STREAM_EVT_STOP);
            IKapCLib.ItkStreamUnregisterCallback(m_hStream, STREAM_EVT_FRAME_READY);
            IKapCLib.ItkStreamUnregisterCallback(m_hStream, STREAM_EVT_TIMEOUT);
            IKapCLib.ItkStreamUnregisterCallback(m_hStream, STREAM_EVT_FRAME_LOST);
        }
        /// <summary>
        /// 关闭IKAP GigE相机
        /// </summary>
        private void CloseGigeDevice()
        {
            // Frees history created and attaches with camera device
            foreach (nint bufferItem in m_hBufferList)
            {
                // Each buffer is detached from the stream before it is freed.
                IKapCLib.ItkStreamRemoveBuffer(m_hStream, bufferItem);
                IKapCLib.ItkBufferFree(bufferItem);
            }
            // Free the host capture buffers from capture buffer vector
            m_hBufferList.Clear();

            // The stream is freed only after all its buffers have been removed and released.
            IKapCLib.ItkDevFreeStream(m_hStream);

            // Close the camera connection
            if (m_hCamera != -1)
            {
                // Resetting the handle to -1 makes CloseCXPDevice, or a later close, skip a second
                // ItkDevClose.
                IKapCLib.ItkDevClose(m_hCamera);
                m_hCamera = -1;
            }
            // Free the image display buffer
            if (m_bufferData != -1)
            {
                // The staging area from CreateStreamAndBuffer is released last, after the stream
                // that filled it is gone.
                Marshal.FreeHGlobal(m_bufferData);
            }
        }

        #endregion

        #region CXP

        /// <summary>
        /// Copies the SDK's CXP device info into the board info struct that IKapOpenCXP takes.
        /// CameraId becomes CameraIndex. Reserved and SlavePort are recreated with 252 and 7
        /// elements and filled element by element from the source arrays.
        /// </summary>
        private void CopyCXPInfo(IKapCLib.ITK_CXP_DEV_INFO srcInfo, ref IKAP_CXP_BOARD_INFO dstInfo)
        {
            dstInfo.BoardIndex = srcInfo.BoardIndex;
            dstInfo.CameraIndex = srcInfo.CameraId;
            dstInfo.MasterPort = srcInfo.MasterPort;
            dstInfo.SlaveCount = srcInfo.SlaveCount;
            dstInfo.Reserved = new byte[252];
            for (int i = 0; i < srcInfo.Reserved.Length; i++)
            {
                dstInfo.Reserved[i] = (byte)srcInfo.Reserved.ElementAt(i);
            }
            dstInfo.SlavePort = new uint[7];
            for (int i = 0; i < srcInfo.SlavePort.Length; i++)
            {
                dstInfo.SlavePort[i] = srcInfo.SlavePort[i];
            }
        }
        /// <summary>
        /// 配置下发触发及图片信息获取
        /// </summary>
        private void ConfigureFrameGrabber()
        {
            ////////////////////////////////////////////////////
            // let the board manage its frame buffers
            IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_BUFF_AUTO_MANAGE, IKAP_TRUE);
            // set the total count of acquisition frames
            IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_FRAME_COUNT, m_nTotalFrameCount);
            // Setting timeout value of receiving a frame
            int nTempData = -1; // no timeout
            // The board options are set before any callbacks are registered and before Start calls
            // IKapStartGrab.
            IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_TIMEOUT, nTempData);
            //// Force to move the partial image into current redundant buffer.
            int nTempData1 = 1;
            IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_BUFF_TRANSFER_PARTIAL, nTempData1);
            int nTempData2 = 2;
            IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_FRAME_COUNT_BUFFER, nTempData2);
            ////////////////////////////////////////////////////
            // register callback
            OnGrabStartProc = new IKapCallBackProc(OnGrabStartFunc);
            // Each board callback gets m_hBoard as pParam, and OnFrameReadyFunc uses that value as
            // the board handle for its status and address queries.
            IKAPBaoardResult = IKapRegisterCallback(m_hBoard, BOARD_EVT_GRAB_START, Marshal.GetFunctionPointerForDelegate(OnGrabStartProc), m_hBoard);
            OnFrameReadyProc = new IKapCallBackProc(OnFrameReadyFunc);
            IKAPBaoardResult = IKapRegisterCallback(m_hBoard, BOARD_EVT_FRAME_READY, Marshal.GetFunctionPointerForDelegate(OnFrameReadyProc), m_hBoard);
            OnFrameLostProc = new IKapCallBackProc(OnFrameLostFunc);
            IKAPBaoardResult = IKapRegisterCallback(m_hBoard, BOARD_EVT_FRAME_LOST, Marshal.GetFunctionPointerForDelegate(OnFrameLostProc), m_hBoard);
            OnTimeoutProc = new IKapCallBackProc(OnTimeoutFunc);
            IKAPBaoardResult = IKapRegisterCallback(m_hBoard, BOARD_EVT_TIMEOUT, Marshal.GetFunctionPointerForDelegate(OnTimeoutProc), m_hBoard);
            OnGrabStopProc = new IKapCallBackProc(OnGrabStopFunc);
            IKAPBaoardResult = IKapRegisterCallback(m_hBoard, BOARD_EVT_GRAB_STOP, Marshal.GetFunctionPointerForDelegate(OnGrabStopProc), m_hBoard);

            // Get image size and image type
            IKapGetInfo(m_hBoard, BOARD_IMAGE_WIDTH, ref _imageWidth);
            // Size and image type are read after any configuration file has been loaded, so they
            // reflect the board's final settings. These reads are not routed through
            // IKAPBaoardResult.
            IKapGetInfo(m_hBoard, BOARD_IMAGE_HEIGHT, ref _imageHeight);
            int _imageType_Int = 0;
            IKapGetInfo(m_hBoard, BOARD_IMAGE_TYPE, ref _imageType_Int);
            // Only type 0 counts as gray. _imageType is kept so color frames can be interleaved as
            // BGR or RGB later.
            _isGrayImage = _imageType_Int == IMAGE_TYPE_MONO;
            _imageType = (ImageType)_imageType_Int; 
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"{Name}图像宽度{_imageWidth}，图像高度{_imageHeight}，图片类型{_imageType.ToString()}");
        }

        /// <summary>
        /// 配置数据采集卡帧触发功能
        /// </summary>
        private void SetCXPFrameTrigger()
        {
            // When frame triggering is enabled, Line3 selects the board's Line3 source and every
            // other TriggerSource value selects software. When it is disabled, only the enable
            // flag is cleared.
            if (IIConfig.IsEnableFrameTrigger)
            {
                IKAPBaoardResult = IKapSetInfo(m_hBoard, BOARD_TRIGGER_FRAME_ENABLE, IKAP_TRUE);
                if (IIConfig.TriggerSource == IKAPTriggerSource.Line3)
                {
                    IKAPBaoardResult = IKapSetInfo(m_hBoard, BOARD_TRIGGER_FRAME_SOURCE, CXP_TRIGGER_SOURCE_LINE3);
                }
                else
                {
                    IKAPBaoardResult = IKapSetInfo(m_hBoard, BOARD_TRIGGER_FRAME_SOURCE, CXP_TRIGGER_SOURCE_SOFTWARE);
                }
            }
            else
            {
                IKAPBaoardResult = IKapSetInfo(m_hBoard, BOARD_TRIGGER_FRAME_ENABLE, IKAP_FALSE);
            }
        }
        /// <summary>
        /// 配置数据采集卡外触发功能
        /// </summary>
        private void SetCXPLineTrigger()
        {
            // Writes the camera's TriggerMode feature without selecting a trigger first, so it
            // applies to whatever selector the camera currently has. The board line trigger source
            // is switched to match.
            if (IIConfig.IsEnableLineTrigger)
            {
                SetFeatureEnum("TriggerMode", "On");
                IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_TRIGGER_LINE_SOURCE,
                CXP_TRIGGER_SOURCE_LINE5);
            }
            else
            {
                SetFeatureEnum("TriggerMode", "Off");
                IKAPBaoardResult = IKapSetInfo(m_hBoard,
                BOARD_TRIGGER_LINE_SOURCE,
                CXP_LINE_TRIGGER_SOURCE_DEFAULT);
            }
        }
        /// <summary>
        /// 图像开始采集事件回调函数
        /// </summary>
        /// <param name="pParam"></param>
        public void OnGrabStartFunc(nint pParam)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, Name + "开始图像采集");
        }
        public void OnFrameLostFunc(nint pParam)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, Name + "图像采集丢帧");
        }
        public void OnTimeoutFunc(nint pParam)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, Name + "图像采集超时");
        }
        public void OnFrameReadyFunc(nint pParam)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, "获取帧结束，图片回调触发2");
            // pParam is the board handle registered in ConfigureFrameGrabber.
            nint hBoard = pParam;
            nint pData_Buff = 0;
            int nChannelId = 0;
            IKAPBUFFERSTATUS pBufferStatusBeforeGrab = new IKAPBUFFERSTATUS();
            // The index is read once so that the status query and the buffer address refer to the
            // same frame.
            var frameIndex = m_nCurFrameIndex;
            IKapGetBufferStatus(hBoard, frameIndex, ref pBufferStatusBeforeGrab);

            // uFull equal to 1 marks a complete buffer. Anything else is logged with every status
            // field and is output only when incomplete frames are allowed.
            if (pBufferStatusBeforeGrab.uFull != 1u)
            {
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}图片输出状态{GetBufferStatusDesc(pBufferStatusBeforeGrab)}，{(IIConfig.IsInCompleteFrameOutput ? "" : "不做图片输出")}");
            }

            // Check if image is complete or incomplete frames are allowed
            if (IIConfig.IsInCompleteFrameOutput || pBufferStatusBeforeGrab.uFull == 1)
            {
                IKapGetInfo(hBoard, BOARD_ACTUAL_CHANNEL_ID, ref nChannelId);
                // Get buffer pointer to display image
                IKapGetBufferAddress(hBoard, frameIndex, ref pData_Buff);
                if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)
                {
                    var initialSet = new ImageSet();
                    NewImageSet(initialSet, true, IIConfig.ImageSaveOption);
                }
                var imageSet = new ImageSet();
                nint pixelPtr = 0;
                ImageSaveOption saveOption = null;
                if (_imageSaveOptionQueue.Count <= 0 || !_imageSaveOptionQueue.TryDequeue(out saveOption))
                {
                    saveOption = IIConfig.ImageSaveOption;
                }
                bool useHImage = OpMode == EnumHelper.CameraOpMode.SingleSnapShot && !_snapWithoutImageSetFlag;
                NewImageSet(imageSet, useHImage, saveOption);
                try
                {
                    HImage hImage = null;
                    if (useHImage)
                    {
                        hImage = new HImage();
                        if (_isGrayImage)
                        {
                            hImage.GenImage1("byte", _imageWidth, _imageHeight, pData_Buff);
                        }
                        else
                        {
                            // BGR data uses "bgr" interleaving and any other color type uses
                            // "rgb", for both the HImage here and the generated image below.
                            if ((int)_imageType == IMAGE_TYPE_BGR)
                            {
                                hImage.GenImageInterleaved(pData_Buff, "bgr", _imageWidth, _imageHeight, 0, "byte", _imageWidth, _imageHeight, 0, 0, -1, 0);
                            }
                            else
                            {
                                hImage.GenImageInterleaved(pData_Buff, "rgb", _imageWidth, _imageHeight, 0, "byte", _imageWidth, _imageHeight, 0, 0, -1, 0);
                            }
                        }
                        imageSet.HImage = hImage;
                        _snapHandle.Set();
                    }

                    // raise callback
                    OnImageSetOutput?.Invoke(this, imageSet);

                    if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)
                    {
                        lock (ImageQueueLock)
                        {
                            ImageSetQueue.Remove(imageSet);
                        }
                        this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"{Name}图片被动输出，缓存数量{ImageSetQueue.Count}");
                    }
                    _snapWithoutImageSetFlag = false;

                    if (_isGrayImage)
                    {
                        Generate8GrayImageByPointer(_imageWidth, _imageHeight, pData_Buff, imageSet);
                    }
                    else
                    {
                        if ((int)_imageType == IMAGE_TYPE_BGR)
                        {
                            // Wait blocks the callback until the color image has been built from
                            // the board buffer, so the callback does not return earlier.
                            GenerateBGRImageByPointer(_imageWidth, _imageHeight, pData_Buff, imageSet).Wait();
                        }
                        else
                        {
                            GenerateRGBImageByPointer(_imageWidth, _imageHeight, pData_Buff, imageSet).Wait();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, Name + "取像异常：" + ExceptionHelper.GetExceptionMessage(ex));
                }

            }
            // Wraps at m_nTotalFrameCount, the board frame count set in ConfigureFrameGrabber.
            // Init sets it to the same value as the GigE buffer count.
            m_nCurFrameIndex++;
            m_nCurFrameIndex %= m_nTotalFrameCount;
        }
        /// <summary>
        /// 获取Buffer状态描述
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        string GetBufferStatusDesc(IKAPBUFFERSTATUS status)
        {
            // Formats every field of the buffer status for the incomplete-frame log message.
            return $"uFull:{status.uFull} uEmpty:{status.uEmpty} uTransfer:{status.uTransfer} uOverflow:{status.uOverflow} uLineNum:{status.uLineNum}";
        }
        /// <summary>
        /// 图像结束采集事件回调函数
        /// </summary>
        /// <param name="pParam"></param>
        public void OnGrabStopFunc(nint pParam)
        {
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, Name + "结束图像采集");
        }
        /// <summary>
        /// 注销相机回调
        /// </summary>
        private void UnRegisterCXPCallback()
        {
            // Each call goes through IKAPBaoardResult, so the first failure throws and leaves
            // later events registered. Stop's catch then logs the error and skips CloseCXPDevice.
            IKAPBaoardResult = IKapUnRegisterCallback(m_hBoard, BOARD_EVT_GRAB_START);
            IKAPBaoardResult = IKapUnRegisterCallback(m_hBoard, BOARD_EVT_FRAME_READY);
            IKAPBaoardResult = IKapUnRegisterCallback(m_hBoard, BOARD_EVT_FRAME_LOST);
            IKAPBaoardResult = IKapUnRegisterCallback(m_hBoard, BOARD_EVT_TIMEOUT);
            IKAPBaoardResult = IKapUnRegisterCallback(m_hBoard, BOARD_EVT_GRAB_STOP);

        }
        /// <summary>
        /// 关闭IKAP CXP相机
        /// </summary>
        private void CloseCXPDevice()
        {
            // Close board
            if (m_hBoard != -1)
            {
                // The board is closed before the camera, and each handle is reset to -1 so
                // repeated calls skip it.
                IKAPBaoardResult = IKapClose(m_hBoard);
                m_hBoard = -1;
            }
            // Close camera connection
            if (m_hCamera != -1)
            {
                IKapCLib.ItkDevClose(m_hCamera);
                m_hCamera = -1;
            }
        }
        #endregion
        #region IKAP设备属性函数
        /// <summary>
        /// Feature helpers share one pattern: allocate a handle for the named feature, get or set
        /// the value, then free the handle. Each status goes through IKAPResult, so the first
        /// failing step throws.
        /// </summary>
        private void SetFeatureInt32(string featureName, int nValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureSetInt32(hFeature, nValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        /// <summary>
        /// Reads into the caller's variable through ref, which keeps its prior value if the
        /// allocation throws first.
        /// </summary>
        private void GetFeatureInt32(string featureName, ref int pValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureGetInt32(hFeature, ref pValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        private void SetFeatureInt64(string featureName, long nValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureSetInt64(hFeature, nValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        private void GetFeatureInt64(string featureName, ref long pValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureGetInt64(hFeature, ref pValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        private void SetFeatureDouble(string featureName, double fValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureSetDouble(hFeature, fValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        private void GetFeatureDouble(string featureName, ref double pValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureGetDouble(hFeature, ref pValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        private void SetFeatureBool(string featureName, bool bValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureSetBool(hFeature, bValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        private void GetFeatureBool(string featureName, ref bool pValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureGetBool(hFeature, ref pValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        /// <summary>
        /// Writes the value by feature name directly on the device, without allocating a feature
        /// handle. The camera parses the string into whatever type the feature has.
        /// </summary>
        private void SetFeatureStr(string featureName, string strValue)
        {
            uint ret = 0;
            ret = IKapCLib.ItkDevFromString(m_hCamera, featureName, strValue);
            IKAPResult = ret;
        }
        private void GetFeatureStr(string featureName, StringBuilder strValue, ref uint pValueLen)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureToString(hFeature, strValue, ref pValueLen);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        /// <summary>
        /// Sets an enum feature from its entry name through a feature handle. UserSetSelector and
        /// the CXP TriggerMode both go through here.
        /// </summary>
        private void SetFeatureEnum(string featureName, string strValue)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureFromString(hFeature, strValue);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        /// <summary>
        /// Before reading the current value, writes every enum entry of the feature to the console.
        /// enumStrLen is reset to 128 on each pass because each call updates it through ref.
        /// </summary>
        private void GetFeatureEnum(string featureName, StringBuilder strValue, ref uint pValueLen)
        {
            uint ret = 0;
            nint hFeature = new nint();
            StringBuilder enumString = new StringBuilder(0);
            uint enumStrLen = 128;
            uint enumCount = 0;

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;

            // Retrieve the total value count of enum type property
            ret = IKapCLib.ItkFeatureGetEnumCount(hFeature, ref enumCount);
            IKAPResult = ret;

            // enumerate enum value of enum property by iterating enum index (from 0 to enumCount - 1)
            for (uint j = 0; j < enumCount; j++)
            {
                enumStrLen = 128;
                ret = IKapCLib.ItkFeatureGetEnumString(hFeature, j, enumString, ref enumStrLen);
                IKAPResult = ret;
                Console.WriteLine("Enum string {0} value {1}", j, enumString);
            }
            ret = IKapCLib.ItkFeatureToString(hFeature, strValue, ref pValueLen);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        /// <summary>
        /// Executes a command feature such as TriggerSoftware or UserSetLoad. A failed execute
        /// throws before the handle is freed.
        /// </summary>
        private void SetFeatureCommand(string featureName)
        {
            uint ret = 0;
            nint hFeature = new nint();

            ret = IKapCLib.ItkDevAllocFeature(m_hCamera, featureName, ref hFeature);
            IKAPResult = ret;
            ret = IKapCLib.ItkFeatureExecuteCommand(hFeature);
            IKAPResult = ret;

            ret = IKapCLib.ItkDevFreeFeature(hFeature);
            IKAPResult = ret;
        }
        #endregion
    }
}
