/*
 * Runs a camera through the InsCHVS SDK as a CameraBase device. Init starts the SDK and sets the
 * buffer counts. Start finds the configured camera by serial number or IP, opens it, pushes
 * trigger, fusion, flip, packet and exposure settings, registers five native callbacks and starts
 * the stream. Each frame arrives in FrameReadyCallBack, which wraps the native pixel pointers in
 * HImage objects, publishes one set per enabled fusion channel, passes a MultiImageSet to
 * NewImageSet and then signals _snapHandle. Snapshot(config) takes a set from ImageSetQueue under
 * ImageQueueLock and waits on _snapHandle when none is ready. Start must run before any method
 * that uses CamHandle.
 */
using System.ComponentModel;
using System.Diagnostics;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using InsCHVSControl;
using HalconDotNet;
using OpenCvSharp;
using Cv = OpenCvSharp.Cv2;
using System.Runtime.InteropServices;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static Calnoren.Device.InsCamera.InsCameraDriver;
using System.Linq;
using Calnoren.Common.Base;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calnoren.Device.InsCamera
{
    [Device("InsCamera", "苏映视相机", EnumHelper.DeviceAttributeType.Device)]
    public class InsCameraDriver : CameraBase //  工业相机设备基类
    {
        /// <summary>
        /// Filled by InsCHVS_Cmd_Open_NET in Start and passed to every later SDK call. Until Start
        /// reaches the open step it stays IntPtr.Zero.
        /// </summary>
        private IntPtr CamHandle = IntPtr.Zero;
        /// <summary>
        /// Set to true only after InsCHVS_Cmd_Start_NET in Start returns INS_OK.
        /// </summary>
        private bool _isStreamStarted = false;
        private bool _isGrayImage = true;

        /// <summary>
        /// Goes up by one at the end of every FrameReadyCallBack that gets past the size check, and
        /// wraps modulo m_nBufferCountOfStream. With 4 buffers it runs 0, 1, 2, 3, 0, and so on.
        /// </summary>
        int m_nCurFrameIndex = 0;		//用于统计图像数据流当前帧数

        /// <summary>
        /// Init overwrites this with IIConfig.ImageBufferCount. It is used as the modulo divisor,
        /// so that setting must be at least 1.
        /// </summary>
        int m_nBufferCountOfStream = 1;		//分配图像数据流缓存数

        /// <summary>
        /// Init also copies IIConfig.ImageBufferCount into this field.
        /// </summary>
        public int m_nTotalFrameCount = 1;	//定义取图总张数

        IntPtr m_bufferData = (IntPtr)(-1);

        /// <summary>
        /// Start fills both sizes from the SDK's ROI parameters. When ROI is enabled on the camera,
        /// the width is the ROI pixel span instead.
        /// </summary>
        private int _imageWidth = 0;
        private int _imageHeight = 0;

        private object _imageBufferLock = new();
        private byte[] _imageBuffer = null;
        private IntPtr _imageBufferPtr = IntPtr.Zero;

        private object _continuesTaskLock = new();
        private Task _continuesTask = null;



        /// <summary>
        /// Static, so it is shared by every driver instance. Each call to Start replaces it with a
        /// new list of ImageBufferCount single-channel 8-bit Mats sized _imageHeight by
        /// _imageWidth.
        /// </summary>
        public static List<Mat> matBufferImageVector;

        /// <summary>
        /// These handles keep the five callback delegates reachable while the SDK holds pointers to
        /// them. RegisterCallBack allocates them and Stop frees them.
        /// </summary>
        GCHandle processStartCallBackHandle;
        GCHandle processFrameReadyCallBackHandle;
        GCHandle processStopCallBackHandle;
        GCHandle processFrameLostCallBackHandle;
        GCHandle processTimeOutCallBackHandle;
        /// <summary>
        /// Start fills this from InsCHVS_Get_DevInfo_NET right after the device opens.
        /// </summary>
        InsCHVS_DeviceInfo stDevInfo = new InsCHVS_DeviceInfo();


        public static Mat matBufferImage;

        /// <summary>
        /// Static, so every instance shares it. It is overwritten by each device search in Start,
        /// and Start reads the match index from it.
        /// </summary>
        static InsCHVS_DeviceInfoList m_pDeviceList = new InsCHVS_DeviceInfoList();
        /// <summary>
        /// Returns a new InsCameraOperationConfig. Exposure is set to the value from
        /// InsCHVS_Get_TimeLine_Max_NET only when that call returns INS_OK; otherwise Exposure
        /// keeps the default of InsCameraOperationConfig.
        /// </summary>
        public override IOperationConfig GetOperationConfigFromDevice()
        {
            var opConfig = new InsCameraOperationConfig();

            InsResult ret;
            float val;
            ret = InsCHVSCamera.InsCHVS_Get_TimeLine_Max_NET(CamHandle, out val,IIConfig.Timeout);

            if (ret == InsResult.INS_OK)
            {
                opConfig.Exposure = val;
            }
            return opConfig;
        }

        /// <summary>
        /// 将配置上传到设备
        /// </summary>
        public override void UploadOperationConfig(IOperationConfig config)
        {
            //没有打开
            if (this.CurrentState != Calnoren.Common.Helper.EnumHelper.DeviceState.DSOpen)
                return;
           //首先检查数据合法性
            if(config is not CameraOperationConfigBase iOperationConfig)
            {
                return;
            }

        }

        /// <summary>
        /// Runs before Start. ImageSetQueue is created before the SDK is started, so the queue
        /// exists even if starting fails.
        /// </summary>
        protected override void Init()
        {
            ImageSetQueue = new List<IImageSet>();
            InsResult ret = InsGlobal.Initial();
            if (ret != InsResult.INS_OK)
            {
                // On failure Init logs and returns without throwing, and both buffer counts keep
                // their initial value of 1.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"初始化采集卡失败：{InsResultToString(ret)}");
                return;
            }
            m_nBufferCountOfStream = IIConfig.ImageBufferCount;
            m_nTotalFrameCount = IIConfig.ImageBufferCount;

        }
        protected override void Pause()
        {
        }
        protected override void Resume()
        {

        }

        protected override void Start()
        {
            // The base class starts first, before any SDK call in this method.
            base.Start();

            //各种神仙判错，几乎无视返回值都能正常工作

            InsResult ret;

            //寻找设备
            ret = InsCHVSCamera.InsCHVS_FindDevice_NET(out m_pDeviceList);
            // Only the device count decides failure; the SDK result is used only in the message
            // text. An empty list is fatal because no camera can be matched.
            if (m_pDeviceList.DeviceCount == 0)
            {
                throw new ProcessException($"未能获取苏映视相机设备信息：{InsResultToString(ret)}", null, ExceptionLevel.Fatal);
            }
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"搜索获取{m_pDeviceList.DeviceCount}台相机在线");

            //打开的设备索引号，非用户可配置，需要通过系列号或IP匹配获取
            int devIndex = -1;
            // The first matching entry wins. For Gige the match is on serial number or IP against
            // any entry in GigeInfo. For CameraLink only the serial number counts. Blank config
            // values are skipped, so a Gige camera with both values blank, or a CameraLink camera
            // with a blank serial, never matches.
            for (int i = 0; i < m_pDeviceList.DeviceInfo.Length; i++)
            {
                var info = m_pDeviceList.DeviceInfo[i];
                if (IIConfig.InsCameraType == InsCameraType.Gige &&
                    ((!string.IsNullOrWhiteSpace(IIConfig.SerialNum) && info.SpecialInfo.GigeInfo.Any(x => x.SN == IIConfig.SerialNum)) ||
                    (!string.IsNullOrWhiteSpace(IIConfig.CameraIP) && info.SpecialInfo.GigeInfo.Any(x => x.Ip == IIConfig.CameraIP))))
                {
                    devIndex = i;
                    break;
                }
                else if (IIConfig.InsCameraType == InsCameraType.CameraLink &&
                    (!string.IsNullOrWhiteSpace(IIConfig.SerialNum) && info.SpecialInfo.CamLInfo.Any(x => x.SN == IIConfig.SerialNum)))
                {
                    devIndex = i;
                    break;
                }
            }

            // The index is found from the camera's identity, not taken from config, so its
            // position in the SDK list can change between runs.
            if (devIndex < 0)
            {
                throw new ProcessException($"{this.Name}-IP：{IIConfig.CameraIP}-序列号：{IIConfig.SerialNum}相机未能找到", null, ExceptionLevel.Fatal);
            }

            // 打开设备
            ret = InsCHVSCamera.InsCHVS_Cmd_Open_NET(ref CamHandle, devIndex);

            // From this point CamHandle refers to an open device, so a later failure in Start
            // leaves the device open until Stop closes it.
            if (ret != InsResult.INS_OK)
            {
                throw new ProcessException("打开设备失败：" + InsResultToString(ret), null, ExceptionLevel.Fatal);
            }
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "打开设备成功");

            // The result of this call is not checked; stDevInfo keeps whatever the SDK wrote into
            // it.
            InsCHVSCamera.InsCHVS_Get_DevInfo_NET(CamHandle, out stDevInfo);//获取相机信息
                                                                                                                        

            // Like most setup calls in Start, this one assigns ret without checking it. Only the
            // flip, exposure, fusion-parameter and stream-start steps stop Start on failure.
            ret = InsCHVSCamera.InsCHVS_Set_Img_TransHeight_NET(CamHandle, IIConfig.Lines, IIConfig.Timeout);//设置图像高度


            // 元数据为采集帧序列信息，需要相机固件支持
            ret = InsCHVSCamera.InsCHVS_Set_MetaData_State_NET(CamHandle, InsCHVS_FuncEnable.INS_DISABLE, IIConfig.Timeout);//禁用元数据

            // Trigger sources and fusion are set up before flip, ROI reads and callback
            // registration. SetFusion throws if the fusion parameters are rejected while fusion is
            // on.
            ret = SetTriggerSource();//设置触发源
            ret = SetFusion();//设置是否融合
            // If flipping fails, Start logs and returns early. The device stays open, but no
            // callbacks are registered and the stream is never started.
            if (IIConfig.IsFlipHorizontal) // 图像水平翻转
            {
                ret = InsCHVSCamera.InsCHVS_Set_DevPrm_NET(CamHandle, InsCHVSCamera.INS_PRM_BUFFER_FLIP, InsCHVSCamera.INS_VAL_BUFFER_FLIP_HORIZONTAL);
                if (ret != InsResult.INS_OK)
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"镜像水平翻转失败：{InsResultToString(ret)}");
                    return;
                }
            }

            InsCHVS_Buffer buf = new InsCHVS_Buffer();
            buf.p_data = IntPtr.Zero;

            // These IntPtr values only carry integers. The SDK writes the number into each one,
            // and it is read back with ToInt32.
            IntPtr ptrHeight = IntPtr.Zero;
            IntPtr ptrWidth = IntPtr.Zero;
            IntPtr ptrImageWidth = IntPtr.Zero;
            //获取图像高度，非用户可配置
            InsCHVSCamera.InsCHVS_Get_DevPrm_NET(CamHandle, InsCHVSCamera.INS_PRM_BUFFER_ROI_HEIGHT, ref ptrHeight);
            //获取图像宽度，非用户可配置
            InsCHVSCamera.InsCHVS_Get_DevPrm_NET(CamHandle, InsCHVSCamera.INS_PRM_BUFFER_ROI_WIDTH, ref ptrWidth);
            //获取图像缓存的宽度，用户配置ROI后会变化
            InsCHVSCamera.InsCHVS_Get_DevPrm_NET(CamHandle, InsCHVSCamera.INS_PRM_BUFFER_ROI_IMG_WIDTH, ref ptrImageWidth);


            int startLine = 0;
            int endLine = 0;
            InsCHVS_FuncEnable ROIEnable = InsCHVS_FuncEnable.INS_DISABLE;
            // With ROI enabled, the buffer width becomes endLine - startLine + 1. For example,
            // start 100 and end 1099 give a width of 1000. With ROI disabled, the SDK's ROI image
            // width is used.
            ret = InsCHVSCamera.InsCHVS_Get_ROI_Rangle_NET(CamHandle, ref startLine, ref endLine, IIConfig.Timeout);//获取相机ROI像素范围
            ret = InsCHVSCamera.InsCHVS_Get_ROI_Enable_NET(CamHandle, ref ROIEnable, IIConfig.Timeout);//获取相机ROI功能启动状态
            if (ROIEnable == InsCHVS_FuncEnable.INS_ENABLE)
                ptrImageWidth = new IntPtr(endLine - startLine + 1);

            _imageWidth = ptrImageWidth.ToInt32();
            _imageHeight = ptrHeight.ToInt32();

            //构造Buffer矩阵队列
            matBufferImageVector = new List<Mat>();
            // One Mat is made per configured buffer, using the sizes just read. Zero buffers give
            // an empty list.
            for (int i = 0; i < IIConfig.ImageBufferCount; i++)
            {
                Mat matBufferImage = new Mat(_imageHeight, _imageWidth, MatType.CV_8UC1);
                matBufferImageVector.Add(matBufferImage);
            }
            // This logs the full ROI width value, not the ROI-adjusted width stored in
            // _imageWidth.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图像宽度{ptrWidth}，图像高度{ptrHeight}");





            ret = InsCHVSCamera.InsCHVS_Set_Acq_TransMode_NET(CamHandle, InsCHVS_AcquisitionTransMode.INS_NORM_DCB);//用广播的方式传输采集数据，还有之前废弃单播模式
//表示图像流控制接口中设置接收的最大数据包大小，此选项提供让用户手动调节角色下载过程中数据包的大小。
//由于不同的网卡对应的巨帧也不一致，因此，这个接口的设置需要参考当前所使用的网卡。例如笔记本的套卡或 USB 网卡，
//叠加接头等等，都是有可能导致实际的巨帧不支持 8k 等情形发生，需要相互匹配。
//MTU=1500：默认最大数据分包值，适应大部分网卡使用
//MTU=9014：此角色要求巨帧支持，这个值为巨帧最大支持的值，减去包头信息使用的14个字的结果，巨帧的最大值9038
            ret = InsCHVSCamera.InsCHVS_Set_MaxSizeOfPacking_NET(CamHandle, IIConfig.PacketSize);//设置最大数据包大小，数据流分包尺寸
            // Metadata is switched off a second time here, after the transfer mode and packet size
            // are set.
            ret = InsCHVSCamera.InsCHVS_Set_MetaData_State_NET(CamHandle, InsCHVS_FuncEnable.INS_DISABLE, IIConfig.Timeout);




            // 一、回调注册方式，采集到图像后回调函数会被调用，函数体处理显示图像，函数接口固定如下所示
            RegisterCallBack();


            // Exposure and LED mode are set after the callbacks are registered. This call throws
            // when the exposure call fails, so the stream never starts with a rejected exposure.
            ret = SetTriggerModeAndExposureTime();

            // The control parameters are saved to the device again after exposure has been set.
            ret = InsCHVSCamera.InsCHVS_Save_DeviceControl_Param_NET(CamHandle, IIConfig.Timeout);



            // A failed stream start is logged and thrown as a plain Exception, not a
            // ProcessException.
            ret = InsCHVSCamera.InsCHVS_Cmd_Start_NET(CamHandle);//开始获取流

            if (ret != InsResult.INS_OK)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, "开始取流失败：" + InsResultToString(ret));
                throw new Exception("开始取流失败：" + InsResultToString(ret));
            }
            else
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, "开始取流成功：" + InsResultToString(ret));
            }

            // The flag is set only after a successful stream start.
            _isStreamStarted = true;

            // The handler is removed before it is added, so repeated Start calls leave exactly one
            // subscription.
            IIConfig.PropertyChanged -= IIConfig_PropertyChanged;
            IIConfig.PropertyChanged += IIConfig_PropertyChanged;

        }
        /// <summary>
        /// When TriggerSource changes, this only stops and restarts the stream; it does not call
        /// SetTriggerSource. Exceptions thrown here reach the code that changed the property.
        /// </summary>
        private void IIConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IIConfig.TriggerSource)) // triggerSource 发生变化，需要重启设备
            {
                var ret = InsCHVSCamera.InsCHVS_Cmd_Stop_NET(CamHandle);
                if (ret != InsResult.INS_OK)
                {
                    throw new Exception("Stop grabbing failed: " + InsResultToString(ret));
                }

                ret = InsCHVSCamera.InsCHVS_Cmd_Start_NET(CamHandle);
                if (ret != InsResult.INS_OK)
                {
                    throw new Exception("Start grabbing failed: " + InsResultToString(ret));
                }
            }
        }

        /// <summary>
        /// Errors are never passed to the caller. Any exception is logged, including the close
        /// failure thrown below.
        /// </summary>
        protected override void Stop()
        {

            try
            {                
                //请按顺序进行关闭操作
                var ret = InsCHVSCamera.InsCHVS_Cmd_Stop_NET(CamHandle);// 关闭相机
                //上一步关闭相机后相机对接的采集端设备自动会关闭缓存，不在额外关闭缓存
                //重复关闭会引发错误


                ret = InsCHVSCamera.InsCHVS_Cmd_Close_NET(CamHandle);//注销设备

                // The config listener is removed before base.Stop, so a TriggerSource change
                // cannot restart a closed stream.
                IIConfig.PropertyChanged -= IIConfig_PropertyChanged;
                base.Stop();

                // A handle still at IntPtr.Zero means Start never opened the device, so the
                // callback handles were never allocated and must not be freed.
                if (CamHandle == IntPtr.Zero)
                { return; }

                // The handles are freed only after Close, so the SDK has let go of the device
                // before the delegates can be collected.
                processStartCallBackHandle.Free();
                processFrameReadyCallBackHandle.Free();
                processStopCallBackHandle.Free();
                processFrameLostCallBackHandle.Free();
                processTimeOutCallBackHandle.Free();


                // The close result is checked after the handles are freed, so a failed close still
                // releases them before the exception is logged.
                if (ret != InsResult.INS_OK)
                {
                    throw new Exception("Close device failed: " + InsResultToString(ret));
                }
            }
            catch (Exception ex)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"{ex}");
            }
        }

        public override void Snapshot()
        {
            // Snapshot switches to single snapshot mode, then flags that the next frame is read
            // without being stored as an image set, and soft-triggers that frame.
            if (OpMode != EnumHelper.CameraOpMode.SingleSnapShot)
                OpMode = EnumHelper.CameraOpMode.SingleSnapShot;


            // 不将回调的图像存储到ImageSetQueue中
            _snapWithoutImageSetFlag = true; //_snapWithoutImageSetFlag回调中使用，true不存入Image数组中
            // Only a Software trigger source fires a frame here. With a hardware source, the flag
            // stays set until the next externally triggered frame.
            if (IIConfig.TriggerSource == InsTriggerSource.Software)
                InsCHVSCamera.InsCHVS_Cmd_Start_NET(CamHandle);//软触发取图

        }

        /// <summary>
        /// 重连设备
        /// </summary>
        public void Restart()
        {

            // 关闭设备
            Stop();

            //打开设备
            Start();
            // This runs whenever Start returns without throwing, including its early return after
            // a failed flip. Errors from Stop are logged there and do not block the reconnect.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "ins相机已重连");
        }

        /// <summary>
        /// Returns one image set and may block up to GrapImageTimeout milliseconds. A set already
        /// in the queue is returned at once; otherwise the method waits for FrameReadyCallBack to
        /// signal _snapHandle.
        /// </summary>
        public override IImageSet Snapshot(IOperationConfig config)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            if (this.IIConfig.TriggerSource == InsTriggerSource.Software)
            {

                // The queue is emptied before a software trigger, so the set returned comes from
                // the frame triggered by this call.
                ClearImageBufferQueue();
                base.Snapshot(config);
                // The handle is reset before the trigger is sent, so the signal from the new frame
                // cannot be wiped out by a later reset.
                _snapHandle.Reset();
                InsCHVSCamera.InsCHVS_Cmd_Start_NET(CamHandle);//触发取图
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}相机软触发取图");
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Action, $"{Name}图片软触发完成");
            }

            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}开始主动取图，当前缓存数量{ImageSetQueue.Count}");

            // The handle is reset before the queue is checked (before the soft trigger, whose frame
            // may come first), so only a frame arriving after this point can release the wait below.
            if (this.IIConfig.TriggerSource != InsTriggerSource.Software)
                _snapHandle.Reset();//触碰主动取图动作

            // This first look does not remove anything. It only decides whether to wait. IsFIFO
            // picks the oldest set; otherwise the newest set is picked.
            IImageSet iSet = null;
            lock (ImageQueueLock) // 阻塞相机取图
            {
                if (ImageSetQueue.Count > 0)
                {
                    if (this.IIConfig.IsFIFO)
                    {
                        iSet = ImageSetQueue[0];

                    }
                    else {
                        iSet = ImageSetQueue[ImageSetQueue.Count - 1];
                    }
                }
            }

            // The method waits only when the queue is empty or the chosen set has no HImage. A
            // timeout is logged as Error and thrown.
            if (iSet == null || iSet.HImage == null)
            {
                var ret = _snapHandle.WaitOne(this.IIConfig.GrapImageTimeout);//主动取图限时，等待相机主动取图
                if (!ret)
                {
                    string msg = Name + "主动取像动作超时";
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, msg);
                    throw new Exception(msg);
                }
            }

            stopwatch.Stop();

            // The second look runs after any wait and removes the chosen set. If the queue is
            // still empty, iSet keeps the null from the first look, and null is returned.
            lock (ImageQueueLock) // 阻塞相机取图
            {
                if (ImageSetQueue.Count > 0)
                {
                    if (this.IIConfig.IsFIFO)
                    {
                        iSet = ImageSetQueue[0];
                    }
                    else {
                        iSet = ImageSetQueue[ImageSetQueue.Count - 1];
                    }
                    ImageSetQueue.Remove(iSet);

                }
            }

            // The device counters are cleared after every call, with a 3000 ms timeout. A failure
            // here is only logged and does not affect the returned set.
            var ret1 = InsCHVSCamera.InsCHVS_Cmd_Clear_ImageCounters_NET(CamHandle, 3000);//清除缓存
            if (ret1 != InsResult.INS_OK)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片输出，缓存数量{ImageSetQueue.Count}，耗时{stopwatch.ElapsedMilliseconds}ms,缓存清除结果NG,{InsResultToString(ret1)}");
            }
            else
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片输出，缓存数量{ImageSetQueue.Count}，耗时{stopwatch.ElapsedMilliseconds}ms,缓存清除结果OK");
            }

            return iSet;
        }


        /// <summary>
        /// Does nothing unless the device is open. Otherwise it stops the stream, re-applies
        /// IIConfig.TriggerMode and restarts the stream. Only the stop and start results can throw.
        /// </summary>
        public override void CameraOpModeChanged(EnumHelper.CameraOpMode opMode)
        {
            // 设备在线
            if (this.CurrentState != Calnoren.Common.Helper.EnumHelper.DeviceState.DSOpen
               )
                return;


            // 重启设备
            var ret = InsCHVSCamera.InsCHVS_Cmd_Stop_NET(CamHandle);
            if (ret != InsResult.INS_OK)
            {
                throw new Exception("Stop grabbing failed: " + InsResultToString(ret));
            }

            // The LED trigger mode must be set while the stream is stopped. Its result is not
            // checked.
            ret = InsCHVSCamera.InsCHVS_Set_LED_TriggerMode_NET(CamHandle, this.IIConfig.TriggerMode, this.IIConfig.Timeout);//设置光源模式，图像输出数量和图像含义



            ret = InsCHVSCamera.InsCHVS_Cmd_Start_NET(CamHandle);
            if (ret != InsResult.INS_OK)
            {
                throw new Exception("Start grabbing failed: " + InsResultToString(ret));
            }


        }


        /// <summary>
        /// Null when InitialConfig is not an InsCameraInitialConfig. Nearly every method here reads
        /// it without a null check.
        /// </summary>
        public InsCameraInitialConfig IIConfig => InitialConfig as InsCameraInitialConfig;

        /// <summary>
        /// 存储图片
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="image"></param>
        public static void SaveImage(string filename, OpenCvSharp.Mat image)
        {
            //参数修改
            int[] param = new int[2];
            // The compression level of 0 applies only when ImWrite writes PNG, which it picks from
            // the file extension. Level 0 gives the largest files and the fastest writes.
            param[0] = (int)ImwriteFlags.PngCompression;
            param[1] = 0;//不压缩

            Cv.ImWrite(filename, image, param);
        }
        #region 委托回调
        /// <summary>
        /// Called by the SDK for each finished frame. pInfo and pBuffer point to native structures
        /// that are copied into managed structs. The frame becomes a MultiImageSet whose pixel
        /// sources depend on the trigger mode and the fusion flag.
        /// </summary>
        public void FrameReadyCallBack(IntPtr handle, IntPtr pInfo, IntPtr pBuffer, IntPtr pUser)
        {
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "获取帧结束，图片回调触发");
            InsCHVS_ProcessInfo stProcessInfo = (InsCHVS_ProcessInfo)Marshal.PtrToStructure(pInfo, typeof(InsCHVS_ProcessInfo));
            InsCHVS_Buffer stProcessBuf = (InsCHVS_Buffer)Marshal.PtrToStructure(pBuffer, typeof(InsCHVS_Buffer));
            var iWidth = stProcessBuf.width;
            var iHeight = stProcessBuf.height;
            var step = stProcessBuf.step;
            if (OpMode == EnumHelper.CameraOpMode.ContinuousMode)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片回调触发，宽：{iWidth},高：{iHeight}");
            }
            // A zero-sized frame returns before _snapHandle is set and before the frame index
            // moves, so a waiting Snapshot(config) keeps waiting until its timeout.
            if (iWidth <= 0 || iHeight <= 0)
            {
                return;
            }
            try
            {
                Calnoren.Common.Interface.ImageSaveOption saveOption = null;

                //使用回调注册图象的方式
                if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)
                {
                    ImageSet iSet = new ImageSet();
                    NewImageSet(iSet, true, this.IIConfig.ImageSaveOption);

                }

                /*
                 buf.image_type(byte)：图像类型 
                0：单通道8位图
                1：双通道16位图
                2：3通道24位图（本参数暂不使用）
                3：分时频闪自动分图模式下，图像的行数（本参数暂不使用）
                4：保留
                buf.isFusion(byte)：融合判断位 
                0：非融合算法的相机，或者使能光度立体触发效果的相机) 1 ：融合算法的相机 
                buf.time_stamp_hi(int)：时间戳_高位 
                buf.time_stamp_lo(int)：时间戳_低位 
                buf.chunk_valid(byte)：如果magic number有效的话，附加信息有效 非0：有效 0：无效 
                buf.p_data(IntPtr)：原始图像地址

                 */
                if (_imageSaveOptionQueue.Count <= 0 || !_imageSaveOptionQueue.TryDequeue(out saveOption))
                {
                    // The config's save option is used when no per-call option is queued, or when
                    // the dequeue finds the queue already emptied.
                    saveOption = this.IIConfig.ImageSaveOption;
                }

                // Frames are only passed on as output in single snapshot mode and when no bare
                // snapshot is pending; otherwise the buffer is still read but the set is created
                // with output switched off.
                bool needOutput = OpMode == EnumHelper.CameraOpMode.SingleSnapShot && !_snapWithoutImageSetFlag;


                //原始数据告知图象参数
                MultiImageSet multiImageSet = new MultiImageSet();//初始化返回的成像

                IntPtr intPtr = IntPtr.Zero;
                //type=0,表示原始采集
                if (stProcessBuf.image_type == 0)
                {

                    // Only raw frames (image_type 0) are wrapped here. These three modes read
                    // p_data. TripleIndependentBrightness is handled separately and reads only
                    // p_data2.
                    if (IIConfig.TriggerMode == TriggerMode.SimultaneousDualBrightness || IIConfig.TriggerMode == TriggerMode.BacklightOnly ||
                        (IIConfig.TriggerMode == TriggerMode.SeparateTimedFlashingBrightness)
                        )
                    {

                        // With fusion on, only the first half of the rows is wrapped. A 2000-row
                        // buffer gives a 1000-row image of iWidth columns from p_data.
                        if (stProcessBuf.isFusion)
                        {
                            HalconDotNet.HImage img = new HImage();
                            img.GenImage1("byte", (int)iWidth, (int)iHeight / 2, stProcessBuf.p_data);


                            multiImageSet.HImage = img;
                            Generate8GrayImageByPointer((int)iWidth, (int)iHeight / 2, stProcessBuf.p_data, multiImageSet);//将第i个相机采集到的图像数据添加到图像队列中
                        }
                        else
                        {

                            var img = new HImage();
                            img.GenImage1("byte", (int)iWidth, (int)iHeight, stProcessBuf.p_data);
                            multiImageSet.HImage = img;

                            Generate8GrayImageByPointer((int)iWidth, (int)iHeight, stProcessBuf.p_data, multiImageSet);//将第i个相机采集到的图像数据添加到图像队列中
                        }
                    }


                    // In this mode only the p_data2 buffer is wrapped, into HImage_2. HImage is
                    // left unset because the branch above excludes this mode.
                    if (IIConfig.TriggerMode == TriggerMode.TripleIndependentBrightness)
                    {

                        HImage img2 = new HImage();
                        img2.GenImage1("byte", (int)iWidth, (int)iHeight, stProcessBuf.p_data2);
                        multiImageSet.HImage_2 = img2;
                        Generate8GrayImageByPointer((int)iWidth, (int)iHeight, stProcessBuf.p_data2, multiImageSet);//将第i个相机采集到的图像数据添加到图像队列中

                    }

                }

                // Channel index i maps to albedo, derivative, absolute derivative, normal X, Y, Z,
                // normal mix and height map, for 0 to 7. A disabled channel adds a null entry, so
                // FusionImages[i] still matches channel i. Indices of 8 and above are always
                // treated as enabled.
                if (stProcessBuf.isFusion)
                {
                    for (int i = 0; i < stProcessBuf.PMSFusionImagesData.Length; i++)
                    {
                        //使能判断：反射率/表面导数值/表面导数绝对值/法线方向矢量分量X/轴/Y轴/轴/Z轴/法线强度综合评价/深度值
                        if (i == 0 && !IIConfig.InsFusionParam.IfOutAlbedo || i == 1 && !IIConfig.InsFusionParam.IfOutDerivate ||
                            i == 2 && !IIConfig.InsFusionParam.IfOutDerivateAbs || i == 3 && !IIConfig.InsFusionParam.IfOutNormalX ||
                            i == 4 && !IIConfig.InsFusionParam.IfOutNormalY || i == 5 && !IIConfig.InsFusionParam.IfOutNormalZ ||
                            i == 6 && !IIConfig.InsFusionParam.IfOutNormalMix || i == 7 && !IIConfig.InsFusionParam.IfOutHeightMap
                            )
                        {
                            multiImageSet.FusionImages.Add(null);
                            continue;
                        }
                        MultiImageSet innerImage = new MultiImageSet();


                        //添加相机采集图像数据到图象队列中
                        HImage img3 = new HImage();
                        img3.GenImage1("byte", (int)stProcessBuf.PMSFusionWidth, (int)stProcessBuf.PMSFusionHeight, stProcessBuf.PMSFusionImagesData[i]);

                        innerImage.HImage = img3;
                        // Each channel set gets the parent Id plus the channel index, for example
                        // the parent Id followed by "_3" for normal X.
                        innerImage.Id = $"{multiImageSet.Id}_{i}";
                        if(saveOption != null)
                            StaticHelper.DataFrom(innerImage.ImageSaveOption, saveOption, null);

                        Generate8GrayImageByPointer((int)stProcessBuf.PMSFusionWidth, (int)stProcessBuf.PMSFusionHeight, stProcessBuf.PMSFusionImagesData[i], innerImage);//将第i个相机采集到的图像数据添加到图像队列中
                        multiImageSet.FusionImages.Add(img3);
                        // Each enabled channel is published right away through OnImageSetOutput,
                        // before the parent set goes to NewImageSet.
                        OnImageSetOutput?.Invoke(this, innerImage);
                    }
                }
                // The parent set is handed over before _snapHandle is set, so a waiting
                // Snapshot(config) wakes only after NewImageSet has run.
                NewImageSet(multiImageSet, needOutput,saveOption);

                _snapHandle.Set();
                // The flag is cleared after the first frame that gets this far, so a bare Snapshot
                // suppresses output for exactly one frame.
                _snapWithoutImageSetFlag = false;
                // The device's grab buffer is cleared after every frame that reaches this point.
                InsCHVSCamera.InsCHVS_Set_DevPrm_NET(CamHandle, InsCHVSCamera.INS_PRM_CLEAR_BUFFER, 1); //清除取图缓存

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not passed to the native caller. When this happens,
                // _snapHandle is not set, so a waiting Snapshot(config) ends by timeout.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, Name + "取像异常：" + ExceptionHelper.GetExceptionMessage(ex));
            }
            // The index moves on even after a caught exception, but not after the early return for
            // a zero-sized frame.
            m_nCurFrameIndex++;                //无论采集的第几张照片，全部按照线性排列为0到总采样数量 
            m_nCurFrameIndex %= m_nBufferCountOfStream;

        }
        #endregion

        #region 相机的委托回调属性
        /// <summary>
        /// 开始采集时的回调
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pInfo"></param>
        /// <param name="pBuffer"></param>
        /// <param name="pUser"></param>
        public void StartCallBack(IntPtr handle, IntPtr pInfo, IntPtr pBuffer, IntPtr pUser)
        {
            // Registered for INS_Event_GrabStart; it only writes a log entry.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "开始获取流");
        }
        /// <summary>
        /// 停止采集时的回调
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pInfo"></param>
        /// <param name="pBuffer"></param>
        /// <param name="pUser"></param>
        public void StopCallBack(IntPtr handle, IntPtr pInfo, IntPtr pBuffer, IntPtr pUser)
        {
            // Registered for INS_Event_GrabStop; it only writes a log entry.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "获取流结束");
        }
        /// <summary>
        /// 丢帧回调
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pInfo"></param>
        /// <param name="pBuffer"></param>
        /// <param name="pUser"></param>
        public void FrameLostCallBack(IntPtr handle, IntPtr pInfo, IntPtr pBuffer, IntPtr pUser)
        {

        }
        /// <summary>
        /// 超时回调
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pInfo"></param>
        /// <param name="pBuffer"></param>
        /// <param name="pUser"></param>
        public void TimeOutCallBack(IntPtr handle, IntPtr pInfo, IntPtr pBuffer, IntPtr pUser)
        {
            // Registered for INS_Event_TimeOut. It only logs a warning and does not set
            // _snapHandle.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, "获取帧超时");
        }

        /// <summary>
        /// Turns the config's fusion options into the SDK struct. Boolean output and illumination
        /// flags become 1 or 0. Numeric and partition settings pass through unchanged. A null
        /// InsFusionParam gives a default PMSFusionParam.
        /// </summary>
        private PMSFusionParam GetPMSFusionParam()
        {
            InsFusionParam insFusionParam = IIConfig.InsFusionParam;
            if (insFusionParam == null)
            {
                return new PMSFusionParam();
            }
            return new PMSFusionParam
            {
                IfOutAlbedo = insFusionParam.IfOutAlbedo ? 1 : 0,
                IfOutDerivate = insFusionParam.IfOutDerivate ? 1 : 0,
                IfOutDerivateAbs = insFusionParam.IfOutDerivateAbs ? 1 : 0,
                IfOutNormalX = insFusionParam.IfOutNormalX ? 1 : 0,
                IfOutNormalY = insFusionParam.IfOutNormalY ? 1 : 0,
                IfOutNormalZ = insFusionParam.IfOutNormalZ ? 1 : 0,
                IfOutNormalMix = insFusionParam.IfOutNormalMix ? 1 : 0,
                IfOutHeightMap = insFusionParam.IfOutHeightMap ? 1 : 0,
                SmoothKernalSize = insFusionParam.SmoothKernalSize,
                SamplingRate = insFusionParam.SamplingRate,
                MaxIteration = insFusionParam.MaxIteration,
                BaseGrayval_albedo = insFusionParam.BaseGrayval_albedo,
                EmphasizeCoeff_albedo = insFusionParam.EmphasizeCoeff_albedo,
                BaseGrayval_derivate = insFusionParam.BaseGrayval_derivate,
                EmphasizeCoeff_derivate = insFusionParam.EmphasizeCoeff_derivate,
                BaseGrayval_derivateabs = insFusionParam.BaseGrayval_derivateabs,
                EmphasizeCoeff_derivateabs = insFusionParam.EmphasizeCoeff_derivateabs,
                BaseGrayval_normalx = insFusionParam.BaseGrayval_normalx,
                EmphasizeCoeff_normalx = insFusionParam.EmphasizeCoeff_normalx,
                BaseGrayval_normaly = insFusionParam.BaseGrayval_normaly,
                EmphasizeCoeff_normaly = insFusionParam.EmphasizeCoeff_normaly,
                BaseGrayval_normalz = insFusionParam.BaseGrayval_normalz,
                EmphasizeCoeff_normalz = insFusionParam.EmphasizeCoeff_normalz,
                BaseGrayval_normalmix = insFusionParam.BaseGrayval_normalmix,
                EmphasizeCoeff_normalmix = insFusionParam.EmphasizeCoeff_normalmix,
                BaseGrayval_heightmap = insFusionParam.BaseGrayval_heightmap,
                EmphasizeCoeff_heightmap = insFusionParam.EmphasizeCoeff_heightmap,
                enablePartRows = insFusionParam.EnablePartRows,
                partRows = insFusionParam.PartRows,
                enablePartCols = insFusionParam.EnablePartCols,
                partCols = insFusionParam.PartCols,
                enableQuickMode = insFusionParam.EnableQuickMode,
                IfOpenIlluminationCorrector = insFusionParam.IfOpenIlluminationCorrector ? 1 : 0,
                enableCUDA = insFusionParam.EnableCUDA
            };
        }


        #endregion

        /// <summary>
        /// Looks up a readable text for an SDK result. Any code missing from the table gets a fixed
        /// fallback text.
        /// </summary>
        private static string InsResultToString(InsResult ret)
        {
            if (resultToString.TryGetValue(ret, out string text))
            {
                return text;
            }
            return "Returned value not found";
        }

        /// <summary>
        /// Static lookup used by InsResultToString for log and exception messages. It holds one
        /// entry per listed InsResult.
        /// </summary>
        private static Dictionary<InsResult, string> resultToString = new Dictionary<InsResult, string>()
        {
            {InsResult.INS_OK,"INS_OK, 操作成功"},
            {InsResult.INS_GENERIC_FAILED,"INS_GENERIC_FAILED, 操作失败（通用），对于不便于分类的操作返回错误，归类为基本错误"},
            {InsResult.INS_TIMEOUT,"INS_TIMEOUT, 操作超时，主要是对设备进行操作时的超时，比如明校正、暗矫正和像素精准校正"},
            {InsResult.INS_CANCEL,"INS_CANCEL, 操作取消，人为打断进行中的操作（当前没有用到）"},
            {InsResult.INS_ABORTED,"INS_ABORTED, 操作中断，依据设备运行状态打断进行中的操作（当前没有用到）"},
            {InsResult.INS_NO_LISENCE,"INS_NO_LISENCE, 上位机SDK没有可用的Lisence"},
            {InsResult.INS_NO_DEVICE,"INS_NO_DEVICE, 操作失败，没有可用的设备对象"},
            {InsResult.INS_STREAM_ERR,"INS_STREAM_ERR, 操作图像流对象时，出现错误 "},
            {InsResult.INS_FRAME_LOST,"INS_FRAME_LOST, 图像数据传输异常，有丢帧现象"},
            {InsResult.INS_PARAM_IMPROPER,"INS_PARAM_IMPROPER, 从设备加载参数时出现异常，数据不匹配（可能是版本未对齐导致）"},
            {InsResult.INS_PARAM_ERR,"INS_PARAM_ERR, 传参错误"},
            {InsResult.INS_RUNNING_FORBIDDEN,"INS_RUNNING_FORBIDDEN, 设备正在取像过程中，禁止修改取像相关的参数"},
            {InsResult.INS_NOT_RUNNING_FORBIDDEN,"INS_NOT_RUNNING_FORBIDDEN, 设备未启动取像过程，禁止操作"},
            {InsResult.INS_FILE_OPEN_ERR,"INS_FILE_OPEN_ERR, 保存参数配置文件时，文件打开异常（文件路径异常或者文件无效）"},
            {InsResult.INS_FILE_SAVE_ERR,"INS_FILE_SAVE_ERR, 加载参数配置文件时，文件保存异常（文件路径异常或者文件无效）"},
            {InsResult.INS_FILE_DEVICE_TYPE_ERR,"INS_FILE_DEVICE_TYPE_ERR, 加载参数配置文件时，配置文件类型和相机类型不匹配"},
            {InsResult.INS_FILE_INVALID,"INS_FILE_INVALID, 加载/保存参数配置文件时，文件路径异常或者文件无效"},
            {InsResult.INS_ACQ_NO_SOURCE_ACTIVE,"INS_ACQ_NO_SOURCE_ACTIVE, 启动采集图像过程前，未配置采集信号源的报错"},
            {InsResult.INS_ACQ_SOURCE_INVALID,"INS_ACQ_SOURCE_INVALID, 启动采集图像过程前，采集信号源无法是被的报错（几乎不会触发）"},
            {InsResult.INS_DEVICE_NOT_FOUND,"INS_DEVICE_NOT_FOUND, 设备扫描失败，无设备连接"},
            {InsResult.INS_DEVICE_CONNECTED,"INS_DEVICE_CONNECTED, 设备已连接"},
            {InsResult.INS_DEVICE_NO_MATCHING,"INS_DEVICE_NO_MATCHING, 连接设备失败，没有IP匹配的设备对象"},
            {InsResult.INS_DEVICE_CONNECT_ERR,"INS_DEVICE_CONNECT_ERR, 连接设备过程中错误导致的连接失败"},
            {InsResult.INS_DEVICE_ID_ERR,"INS_DEVICE_ID_ERR, 连接的设备对象ID不合法"},
            {InsResult.INS_SERIAL_TIMEOUT,"INS_SERIAL_TIMEOUT, 串口读写超时"},
            {InsResult.INS_SERIAL_NOT_OPEN,"INS_SERIAL_NOT_OPEN, 操作串口时串口未打开"},
            {InsResult.INS_DISCONNECTED,"INS_DISCONNECTED, 设备失去连接"},
            {InsResult.INS_SERIAL_COMM_ERR,"INS_SERIAL_COMM_ERR, 串口通讯通用报错故障（当前没有用到）"},
            {InsResult.INS_SERIAL_VERIFY_ERR,"INS_SERIAL_VERIFY_ERR, 串口通讯协议校验错误"},
            {InsResult.INS_SERIAL_SENSOR_ERR,"INS_SERIAL_SENSOR_ERR, 串口通信操作设备的传感器时出现故障"},
            {InsResult.INS_IPORT_TIMEOUT,"INS_IPORT_TIMEOUT, 直接操作iport时，操作超时"},
            {InsResult.INS_IPORT_INVALID_PARAM,"INS_IPORT_INVALID_PARAM, 直接操作iport时，输入的参数无效"},
            {InsResult.INS_CALIBRATE_DEFAULT_ERR,"INS_CALIBRATE_DEFAULT_ERR, 相机校正失败"},
            {InsResult.INS_CALIBRATE_WARNING,"INS_CALIBRATE_WARNING, 光源或反光板差异性较大警告，效果可能不合适"},
            {InsResult.INS_LIGHT_ERR,"INS_LIGHT_ERR, 亮度无法达到"},
            {InsResult.INS_LIGHT_AUTOADJUST_ERR,"INS_LIGHT_AUTOADJUST_ERR, 亮度无法达到"},
            {InsResult.INS_CALLBACK_ERROR,"INS_CALLBACK_ERROR, 回调注册失败"},
            {InsResult.INS_NOT_DEVELOPED,"INS_NOT_DEVELOPED, 保留功能为实现"},
            {InsResult.INS_MEMORY_ERR,"INS_MEMORY_ERR, 内存空间不足，或内存出错"},
            {InsResult.INS_SIZE_ERROR,"INS_SIZE_ERROR, 容器数量错误"},
            {InsResult.INS_SET_INFO_ERROR,"INS_SET_INFO_ERROR, 设置参数失败"},
            {InsResult.INS_BOARD_INIT_EER,"INS_BOARD_INIT_EER, 采集卡初始化失败"},
            {InsResult.INS_BOARD_FRAME_COUNT_EER,"INS_BOARD_FRAME_COUNT_EER, 采集卡buffer数量设置失败"},
            {InsResult.INS_INSUFFICIENT_RESOURCES,"INS_INSUFFICIENT_RESOURCES, 未发现采集卡"},
            {InsResult.INS_BUFFER_HEIGHT_FORBIDDEN,"INS_BUFFER_HEIGHT_FORBIDDEN, 图像高度禁止此操作"},
            {InsResult.INS_PIXEL_ERROR,"INS_PIXEL_ERROR, MONO错误"},
            {InsResult.INS_CHAR_LENGTH_LESS,"INS_CHAR_LENGTH_LESS, 传参字符串长度过短"},
            {InsResult.INS_HEIGHT_TOO_SMALL,"INS_HEIGHT_TOO_SMALL, 高度不合法"},
            {InsResult.INS_HEIGHT_TOO_BIG,"INS_HEIGHT_TOO_BIG, 高度不合法"},
            {InsResult.INS_LED_TRIGGERMODE_FORBIDDEN,"INS_LED_TRIGGERMODE_FORBIDDEN, 当前光源模式不允许"},
            {InsResult.INS_STROBING_MULTIPLE,"INS_STROBING_MULTIPLE, 未开启此功能，分时频闪下自动分图"},
            {InsResult.INS_ROI_CONFLICT,"INS_ROI_CONFLICT, 和ROI功能冲突"},
            {InsResult.INS_META_CONFLICT,"INS_META_CONFLICT, 和META功能冲突"},
            {InsResult.INS_FUSION_CONFLICT,"INS_FUSION_CONFLICT, 和融合算法冲突"},
            {InsResult.INS_FLIP_CONFLICT,"INS_FLIP_CONFLICT, 和镜像冲突"},
            {InsResult.INS_ENOCDER_SETTING_ILLEGAL,"INS_ENOCDER_SETTING_ILLEGAL, 编码器模式设置不合法，请参照手册设置合理模式"},
            {InsResult.INS_FPGA_FIRMWARE_NOT_SUPPORTED,"INS_FPGA_FIRMWARE_NOT_SUPPORTED, fpga硬件不支持"},
            {InsResult.INS_CAMERALINK_NOT_SUPPORTED,"INS_CAMERALINK_NOT_SUPPORTED, CameeraLink相机不支持此功能"},
            {InsResult.INS_COMPUTER_FIRMWARE_NOT_SUPPORTED,"INS_COMPUTER_FIRMWARE_NOT_SUPPORTED,计算机未安装NVIDIA的显卡"},
            {InsResult.INS_LED_TDI_ERROR,"INS_LED_TDI_ERROR, //当前光源选择数量和光源模式不相等"},
            {InsResult.INS_RIGISTER_READ_TIMEOUT,"INS_RIGISTER_READ_TIMEOUT, 相机通信超时"},
            {InsResult.INS_RIGISTER_WRITE_TIMEOUT,"INS_RIGISTER_WRITE_TIMEOUT, 相机通信超时"},
            {InsResult.INS_RIGISTER_BLOCK_READ_TIMEOUT,"INS_RIGISTER_BLOCK_READ_TIMEOUT, 相机通信超时"},
            {InsResult.INS_RIGISTER_BLOCK_WRITE_TIMEOUT,"INS_RIGISTER_BLOCK_WRITE_TIMEOUT, 相机通信超时"},
            {InsResult.INS_GET_VALUE_ERROR,"INS_GET_VALUE_ERROR, 获取的值错误"}
        };
        /// <summary>
        /// The strobing split mode is set first and its result is discarded. When fusion is on, the
        /// parameters are pushed (a failure throws) and then read back into get_param. The enable
        /// switch is written either way, and only its result is returned, which Start ignores.
        /// </summary>
        private InsResult SetFusion()
        {
            var ret = InsCHVSCamera.InsCHVS_Set_DevPrm_NET(CamHandle, InsCHVSCamera.INS_PRM_BUFFER_STROBING_MODE, InsCHVSCamera.INS_VAL_BUFFER_STROBING_MULTIPLE);//图像的分图模式，如果频闪模式下，是否合并图像，当前只开放合并
            if (IIConfig.IsFusionEnable)
            {
                PMSFusionParam param = GetPMSFusionParam();
                ret = InsCHVSCamera.InsCHVS_Set_PMSFusion_Param_NET(CamHandle, param, IIConfig.Timeout);
                if (ret != InsResult.INS_OK)
                {
                    throw new Exception("融合参数(光度立体)使能状态设置失败：" + InsResultToString(ret));
                }

                PMSFusionParam get_param = new PMSFusionParam();
                ret = InsCHVSCamera.InsCHVS_Get_PMSFusion_Param_NET(CamHandle, ref get_param, IIConfig.Timeout);

            }
            var fus = IIConfig.IsFusionEnable ? InsCHVS_FuncEnable.INS_ENABLE : InsCHVS_FuncEnable.INS_DISABLE;
            ret = InsCHVSCamera.InsCHVS_Set_PMSFusion_Enable_NET(CamHandle, fus, IIConfig.Timeout);//融合使能开关
            return ret;
        }
        /// <summary>
        /// Sets the LED mode, then the exposure call that matches it. For the five named modes, the
        /// check below tests the exposure result; in the default case it tests the LED mode result.
        /// AlternativeBrightnessImagingSixBrightness passes TriggerPeriod1 with 0 for the other two
        /// periods.
        /// </summary>
        private InsResult SetTriggerModeAndExposureTime()//采集模式与曝光值设置
        {
            //精准帧同步时，由Acq模块统一控制，后面的四路光照曝光时间的设定非必须执行
            //光源模式不影响触发间隔TriggerPeriod和曝光时间TriggerPeriod1/2控制，取像触发脉冲由编码器、ACQ1/2等模块产生，光源同步开启

            //根据触发模式确认设置哪route的曝光控制
            InsResult ret = InsCHVSCamera.InsCHVS_Set_LED_TriggerMode_NET(CamHandle, IIConfig.TriggerMode, IIConfig.Timeout);//设置光源模式，图像输出数量和图像含义
            switch (IIConfig.TriggerMode)
            {
                case TriggerMode.SimultaneousDualBrightness:
                case TriggerMode.BacklightOnly://光度立体
                case TriggerMode.SeparateTimedFlashingBrightness:

                    ret = InsCHVSCamera.InsCHVS_Set_LED_ExposureTime1_NET(CamHandle, IIConfig.TriggerPeriod1, IIConfig.Timeout);
                    break;
                case TriggerMode.TripleIndependentBrightness:
                    ret = InsCHVSCamera.InsCHVS_Set_LED_ExposureTime2_NET(CamHandle, IIConfig.TriggerPeriod1, IIConfig.TriggerPeriod2, IIConfig.Timeout);
                    break;
                case TriggerMode.AlternativeBrightnessImagingSixBrightness:

                    ret = InsCHVSCamera.InsCHVS_Set_LED_ExposureTime3_NET(CamHandle, IIConfig.TriggerPeriod1, 0, 0, IIConfig.Timeout);
                    break;
                default:
                    break;
            }
            if (ret != InsResult.INS_OK)
            {
                throw new Exception("Exposure set failed:" + InsResultToString(ret));
            }
            // The result of this save is what gets returned. Start ignores it and then saves once
            // more.
            ret = InsCHVSCamera.InsCHVS_Save_DeviceControl_Param_NET(CamHandle, IIConfig.Timeout);//保存控制参数到采集卡，使得可以更新固定的流参数

            return ret;
        }
        /// <summary>
        /// Wraps each handler in a RunHookFnPtr and pins each delegate with a normal GCHandle, so
        /// the garbage collector cannot collect it while the SDK holds its pointer. Each Start call
        /// allocates a new set of handles, and Stop frees them.
        /// </summary>
        private void RegisterCallBack()
        {
            //设置回调函数
            var processStartCallBack = new RunHookFnPtr(StartCallBack);
            var processFrameReadyCallBack = new RunHookFnPtr(FrameReadyCallBack);
            var processStopCallBack = new RunHookFnPtr(StopCallBack);
            var processFrameLostCallBack = new RunHookFnPtr(FrameLostCallBack);
            var processTimeOutCallBack = new RunHookFnPtr(TimeOutCallBack);
            processStartCallBackHandle = GCHandle.Alloc(processStartCallBack);
            processFrameReadyCallBackHandle = GCHandle.Alloc(processFrameReadyCallBack);
            processStopCallBackHandle = GCHandle.Alloc(processStopCallBack);
            processFrameLostCallBackHandle = GCHandle.Alloc(processFrameLostCallBack);
            processTimeOutCallBackHandle = GCHandle.Alloc(processTimeOutCallBack);

            // Every callback is registered with a zero user pointer, and the registration results
            // are not checked.
            InsCHVSCamera.InsCHVS_RegisterCallback_NET(CamHandle, InsCHVSCamera.INS_Event_GrabStart, processStartCallBack, IntPtr.Zero);
            InsCHVSCamera.InsCHVS_RegisterCallback_NET(CamHandle, InsCHVSCamera.INS_Event_FrameReady, processFrameReadyCallBack, IntPtr.Zero);
            InsCHVSCamera.InsCHVS_RegisterCallback_NET(CamHandle, InsCHVSCamera.INS_Event_GrabStop, processStopCallBack, IntPtr.Zero);
            InsCHVSCamera.InsCHVS_RegisterCallback_NET(CamHandle, InsCHVSCamera.INS_Event_FrameLost, processFrameLostCallBack, IntPtr.Zero);
            InsCHVSCamera.InsCHVS_RegisterCallback_NET(CamHandle, InsCHVSCamera.INS_Event_TimeOut, processTimeOutCallBack, IntPtr.Zero);
        }
        /// <summary>
        /// Writes TriggerSource1 for ACQ and TriggerSource2 for ACQ2. Only the second call's result
        /// is returned, and Start does not check it.
        /// </summary>
        private InsResult SetTriggerSource()
        {

            //设置若无设置将采集ACQIN输入的TTL电平
            InsResult ret = InsCHVSCamera.InsCHVS_Set_Acq_TrigSource_NET(CamHandle, IIConfig.TriggerSource1, IIConfig.Timeout);
            ret = InsCHVSCamera.InsCHVS_Set_Acq2_TrigSource_NET(CamHandle, IIConfig.TriggerSource2, IIConfig.Timeout);
            return ret;
        }

 
    }
}
