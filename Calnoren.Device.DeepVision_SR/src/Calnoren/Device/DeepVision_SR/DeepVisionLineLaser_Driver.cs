/*
 * Drives a line laser sensor through SR7LinkFunc. Start opens the Ethernet link from the
 * configured IP, optionally switches to a default program number, registers BatchOneTimeCallBack
 * and starts callback-driven measurement. Each finished batch reaches the callback, which wraps
 * the height data (optionally composed with intensity) in a new DualImageSet, signals _snapHandle,
 * and renders a pseudo-color bitmap for the set. Snapshot(config) can software-trigger a batch and
 * then takes a set from ImageSetQueue under ImageQueueLock, waiting on _snapHandle when none is
 * ready. _curProgramNo records the active program so UploadOperationConfig switches only on
 * change.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;
using Newtonsoft.Json;
using Sszn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;


namespace Calnoren.Device.DeepVision_SR
{
    [Device("DeepVisionLineLaser", "深视线激光", EnumHelper.DeviceAttributeType.Device)]
    public class DeepVisionLineLaser_Driver : CameraBase
    {

        /// <summary>
        /// Held in a field so the garbage collector cannot reclaim the delegate while the native
        /// library still holds the function pointer registered in Start.
        /// </summary>
        SR7IF_BatchOneTimeCallBack batchOneTimeCallBack;
        /// <summary>
        /// Typed view of IConfig; because it uses "as", it yields null if the configuration is of
        /// another type.
        /// </summary>
        public DeepVisionLineLaser_InitialConfig IIConfig
        {
            get
            {
                return IConfig as DeepVisionLineLaser_InitialConfig;
            }
        }
        protected override void Init()
        {
        }

        protected override void Pause()
        {
        }

        protected override void Resume()
        {
        }
        
        /// <summary>
        /// The order matters: the link must be open before the program switch, and the handler is
        /// registered before measurement starts so that a finished batch always has a receiver.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            SR7IF_ETHERNET_CONFIG ethernetConfig;
            string[] IPAdress = IConfig.CameraIP.Split('.');
            if (IPAdress.Length != 4)
            {
                throw new ProcessException($"{Name}未设置正确的相机IP地址");
            }
            ethernetConfig.abyIpAddress = new[] { Convert.ToByte(IPAdress[0]), Convert.ToByte(IPAdress[1]), Convert.ToByte(IPAdress[2]), Convert.ToByte(IPAdress[3]) };

            int result = 0;
            result = SR7LinkFunc.SR7IF_EthernetOpen(IIConfig.DeviceId, ref ethernetConfig);
            if (result != 0)
            {
                throw new ProcessException($"{Name}传感头网络连接失败，失败码:{result}");
            }
            //设置默认程序号
            if (!String.IsNullOrWhiteSpace(IIConfig.DefaultJob))
            {
                // With DefaultJob "3", the code switches to program 3 and records it. With "-1" or
                // "abc", it records no program and only logs a warning.
                if (Int32.TryParse(IIConfig.DefaultJob, out _curProgramNo) && _curProgramNo>=0)
                {

                    int errorSwitchProgram = SR7LinkFunc.SR7IF_SwitchProgram(IIConfig.DeviceId, _curProgramNo);
                    if (errorSwitchProgram != 0)
                    {
                        string errMsg = $"{Name}设置初始程序号错误，" + IIConfig.DefaultJob;
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, errMsg);
                        throw new ProcessException(errMsg);
                    }
                }
                else
                {
                    // Needed because TryParse stores 0 on failure, which would otherwise claim
                    // program 0 is active and make UploadOperationConfig skip a real switch to 0.
                    _curProgramNo = -1;
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}设置初始程序号错误，" + IIConfig.DefaultJob);
                }
            }
            batchOneTimeCallBack = BatchOneTimeCallBack;
            result = SR7LinkFunc.SR7IF_SetBatchOneTimeDataHandler(IIConfig.DeviceId, batchOneTimeCallBack);
            if (result != 0)
            {
                throw new ProcessException($"{Name}回调方法注册失败，失败码:{result}");
            }
            result = SR7LinkFunc.SR7IF_StartMeasureWithCallback(IIConfig.DeviceId, 1);
            if (result != 0)
            {
                throw new ProcessException($"{Name}开始批处理失败，失败码:{result}");
            }

        }

        /// <summary>
        /// A failure to stop measuring is only logged, so the link close still runs. A close
        /// failure is logged and thrown.
        /// </summary>
        protected override void Stop()
        {
            StopSensor();
            int result = 0;
            result = SR7LinkFunc.SR7IF_CommClose(IIConfig.DeviceId);
            if (result != 0)
            {
                string errMsg = $"{Name}传感头网络断开失败，失败码:{result}";
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, errMsg);
                throw new ProcessException(errMsg);
            }
        }

        public override IOperationConfig GetOperationConfigFromDevice()
        {
            return null;
        }

        /// <summary>
        /// -1 means no program is known to be active, so any valid non-negative program number in
        /// UploadOperationConfig causes a switch.
        /// </summary>
        private int _curProgramNo = -1;
        /// <summary>
        /// Marks the next batch to be delivered without publishing its set: the callback then
        /// neither assigns HImage nor signals _snapHandle. A trigger is sent only for the Software
        /// source, and its return value is ignored.
        /// </summary>
        public override void Snapshot()
        {
            if (OpMode != EnumHelper.CameraOpMode.SingleSnapShot)
            {
                OpMode=EnumHelper.CameraOpMode.SingleSnapShot;
            }
            _snapWithoutImageSetFlag = true;
            if (IIConfig.TriggerSource == DVTriggerSource.Software)
            {
                SR7LinkFunc.SR7IF_TriggerOneBatch(IIConfig.DeviceId);
            }
        }
        /// <summary>
        /// A failed switch is logged, not thrown, and leaves _curProgramNo unchanged, so a later
        /// upload with the same JobName retries it. With program 2 active, JobName "2" does nothing
        /// and "5" switches and records 5.
        /// </summary>
        public override void UploadOperationConfig(IOperationConfig config)
        {
            if (config is DeepVisionLineLaser_OperationConfig operationConfig)
            {
                if (!String.IsNullOrWhiteSpace(operationConfig.JobName))
                {
                    int programNo;
                    if (Int32.TryParse(operationConfig.JobName, out programNo) && programNo >= 0)
                    {
                        if (programNo != _curProgramNo)
                        {

                            int errorSwitchProgram = SR7LinkFunc.SR7IF_SwitchProgram(IIConfig.DeviceId, programNo);
                            if (errorSwitchProgram != 0)
                            {
                                string errMsg = $"{Name}切换程序号{programNo}错误，返回值：{errorSwitchProgram}";
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, errMsg);
                            }
                            else
                            {
                                _curProgramNo = programNo;
                                LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}程序号已切换至{programNo}");

                            }
                        }
                    }
                    else
                    {
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}切换程序号{operationConfig.JobName}设置错误，请设置正整数");
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the software trigger fails or when the config is not a
        /// DeepVisionLineLaser_OperationConfig. It throws when waiting for an image times out.
        /// </summary>
        public override IImageSet Snapshot(IOperationConfig config)
        {
            IImageSet imgSet = null;
            OpMode = EnumHelper.CameraOpMode.SingleSnapShot;
            if (config is DeepVisionLineLaser_OperationConfig operationConfig)
            {
                //触发动作
                if (operationConfig.IsTriggerAction)
                {
                    if (IIConfig.TriggerSource == DVTriggerSource.Software)
                    {
                        this.ClearImageBufferQueue();
                        base.Snapshot(config);
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}相机软触发取图");

                        int result = SR7LinkFunc.SR7IF_TriggerOneBatch(IIConfig.DeviceId);
                        if (result != 0)
                        {
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}图片触发失败，{result}");
                            return null;
                        }
                    }
                }

                //主动取图动作
                if (operationConfig.IsSnapshotAction)
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}开始主动取图，当前缓存数量{this.ImageSetQueue.Count}");
                    // Reset comes before the queue is checked, so a Set from a callback that lands
                    // between the check and WaitOne is kept rather than erased.
                    _snapHandle.Reset();
                    if (true)
                    {
                        lock (ImageQueueLock)
                        {
                            if (ImageSetQueue.Count > 0)
                            {
                                // With IsFIFO the oldest set is taken, otherwise the newest; for a
                                // queue [A, B, C] that is A or C.
                                if (IIConfig.IsFIFO == true)
                                    imgSet = ImageSetQueue[0];
                                else
                                    imgSet = ImageSetQueue[ImageSetQueue.Count - 1];
                            }
                        }
                    }
                    // A queued set whose HImage is still null has not yet been filled by the
                    // callback, so it counts as not ready.
                    if (imgSet == null || imgSet.HImage == null)
                    {
                        bool waitSucceed = _snapHandle.WaitOne(IIConfig.GrapImageTimeout);


                        if (waitSucceed == false)
                        {
                            string error = $"{Name}主动取图动作超时";
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, error);
                            throw new Exception(error);
                        }
                    }

                    // The set is picked again under the lock and removed from the queue, so each
                    // set is handed out only once.
                    if (true)
                    {
                        lock (ImageQueueLock)
                        {
                            if (ImageSetQueue.Count > 0)
                            {
                                if (IIConfig.IsFIFO == true)
                                    imgSet = ImageSetQueue[0];
                                else
                                    imgSet = ImageSetQueue[ImageSetQueue.Count - 1];
                                ImageSetQueue.Remove(imgSet);
                            }
                        
                        }
                    }

                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片主动输出{imgSet?.Id}，缓存数量{this.ImageSetQueue.Count}");
                    return imgSet;
                }
            }
            return imgSet;
        }

        /// <summary>
        /// Runs the conversion on a thread-pool thread so the caller does not block on it.
        /// </summary>
        private async Task GeneratePesudoColorfulImageAsync(HImage hImage,IImageSet imgset)
        {
            await Task.Run(() =>
            {
                GeneratePesudoColorfulImage(hImage,imgset);
            });
        }

        /// <summary>
        /// Display limits that are not set default to 0. Conversion errors are logged rather than
        /// thrown, so the calling thread carries on. The method disposes the image it is given.
        /// </summary>
        private void GeneratePesudoColorfulImage(HImage hImage, IImageSet imgset)
        {
            try
            {
                int heightMax = 0;
                int heightMin = 0;
                if (IIConfig.DisplayHeight_Min != null)
                {
                    heightMin = IIConfig.DisplayHeight_Min.Value;
                }
                if (IIConfig.DisplayHeight_Max != null)
                {
                    heightMax = IIConfig.DisplayHeight_Max.Value;
                }
                Bitmap btmp = HalconHelper.ConvertGrayImageToPesudoColorfulImage(hImage, heightMax, heightMin);
                hImage?.Dispose();
                hImage = null;
                this.SaveOriginImage(btmp, imgset);
            }
            catch (Exception ex)
            {

                LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"{Name}转换伪彩图异常" + ExceptionHelper.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Failure is only logged, so Stop can still close the link.
        /// </summary>
        private void StopSensor()
        {
            int result = 0;
            result = SR7LinkFunc.SR7IF_StopMeasure(IIConfig.DeviceId);
            if (result != 0)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}停止测量失败，{result}"); ;
            }
        }
        /// <summary>
        /// A returnStatus of -100 drops the batch before any set is created and without signalling
        /// _snapHandle, so a waiting Snapshot runs to its timeout.
        /// </summary>
        private void BatchOneTimeCallBack(IntPtr info, IntPtr data)
        {
            SR7IF_STR_CALLBACK_INFO structInfo = new SR7IF_STR_CALLBACK_INFO();
            structInfo = (SR7IF_STR_CALLBACK_INFO)Marshal.PtrToStructure(info, typeof(SR7IF_STR_CALLBACK_INFO));

            if (OpMode == EnumHelper.CameraOpMode.SingleSnapShot)
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}回调触发");

            if (structInfo.returnStatus == -100)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}图像回调数据状态-100");
                return;
            }

            var pProfHeight = SR7LinkFunc.SR7IF_GetBatchProfilePoint(data, 0);

            if (pProfHeight == IntPtr.Zero)
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}图像回调未能获取高度数据");
                return;
            }
            // Read before the flag is cleared at the end of the callback, so only the one batch
            // following a parameterless Snapshot is affected.
            bool imagesetflag = OpMode == EnumHelper.CameraOpMode.SingleSnapShot && !_snapWithoutImageSetFlag;
            ImageSaveOption option = null;
            // A save option queued for a specific image is used once; otherwise the configured
            // default applies.
            if (this._imageSaveOptionQueue.Count > 0)
            {
                _imageSaveOptionQueue.TryDequeue(out option);
            }
            if (option == null)
            {
                option = IIConfig.ImageSaveOption;
            }
            IImageSet imageSet = new DualImageSet();
            (imageSet as DualImageSet).GrayLimits = new List<int>() { IIConfig.DisplayHeight_Max??-1, IIConfig.DisplayHeight_Min ?? -1 };
            // The set is registered while it has no image yet; Snapshot treats it as pending until
            // HImage is assigned below.
            NewImageSet(imageSet, true, option);

            int xPoints = (int)structInfo.xPoints;
            int batchPoints = (int)structInfo.BatchPoints;
            double xPixth = structInfo.xPixth;
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图像回调信息 宽{xPoints} 高{batchPoints} X向分辨率{xPixth}");
            HImage hImage = new HImage();
            HImage ho_ProfHeight = null;
            // The image is xPoints wide and batchPoints rows high, so a 3200-point profile over
            // 1000 batch lines gives a 3200 by 1000 image. Its pixels are int4 or real depending
            // on ConvertImageFormat.
            hImage.GenImage1(IIConfig.ConvertImageFormat == ConvertImageFormat.Int4 ? "int4" : "real", xPoints, batchPoints, pProfHeight);
            
            if (IIConfig.IsGrapIntensity)
            {
                HImage hIntensity = new HImage();
                IntPtr pProfIntensity = SR7LinkFunc.SR7IF_GetBatchIntensityPoint(data, 0);
                hIntensity.GenImage1("byte", xPoints, batchPoints, pProfIntensity);
                // The result is a two-channel image, with height as channel 1 and intensity as
                // channel 2.
                hImage = hImage.Compose2(hIntensity);
            }
            // A copy goes to the pseudo-color step because that step disposes its input, while the
            // original may still become the set's HImage.
            ho_ProfHeight = hImage.CopyImage();

            if (imagesetflag)
            {
                LaserScanParam laserScanParam = new LaserScanParam() { Resolution_X = xPixth };
                imageSet.ImageData = JsonConvert.SerializeObject(laserScanParam);
                // Snapshot takes a queued set as ready once its HImage is set, so that comes last.
                imageSet.HImage = hImage;
                _snapHandle.Set();
                // In passive mode the set is taken off the queue and pushed through
                // OnImageSetOutput, so Snapshot never returns it too. The logged count subtracts
                // one because the set is still queued when the log runs.
                if (IIConfig.AcquisitionMode == AcquisitionMode.PassiveMode)//被动取图需要主动输出
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}图片被动输出，缓存数量{this.ImageSetQueue.Count - 1}");
                    lock (ImageQueueLock)
                    {

                        this.ImageSetQueue.Remove(imageSet);
                    }
                    base.OnImageSetOutput?.Invoke(this, imageSet);
                }
            }
            // Clears the flag so that only one batch after a parameterless Snapshot skips
            // publication.
            _snapWithoutImageSetFlag = false;
            GeneratePesudoColorfulImage(ho_ProfHeight, imageSet);
        }
    }
    /// <summary>
    /// Selects the pixel type used when the height data is wrapped in an image: "int4" for Int4 and
    /// "real" otherwise.
    /// </summary>
    public enum ConvertImageFormat
    {
        Int4 = 0,
        Real = 1
    }
    /// <summary>
    /// Only Software makes the driver send SR7IF_TriggerOneBatch itself; with Hardware, batches
    /// arrive through the callback without a trigger from the driver.
    /// </summary>
    public enum DVTriggerSource
    {
        [Description("软件触发")]
        Software = 0,
        [Description("硬件IO触发")]
        Hardware = 1
    }
}
