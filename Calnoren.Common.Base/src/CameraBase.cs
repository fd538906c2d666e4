/*
 * Provides the shared acquisition plumbing for camera drivers. A derived driver, inside its frame
 * callback, calls NewImageSet to stamp an image set with this camera's id and a save option, and
 * optionally parks the set in ImageSetQueue. It then calls one of the Generate*Image methods to
 * copy raw pixels into a Bitmap, which flows through SaveOriginImage: that method publishes the
 * image via OnShowImageOutput, signals ImageShowedHandle and optionally writes it to disk. RunWrap
 * routes an operation through Snapshot(config), whose base version only queues the save option and
 * returns null. ImageSetQueue is touched in the shown code only under ImageQueueLock; Start
 * empties it and Stop releases waiters on both handles.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 相机基类
    /// 驱动在图像回调中用 NewImageSet 登记图片集合（需要输出时加入 ImageSetQueue），用 Generate*Image 把像素数据
    /// 转为显示位图；主动取图时 Snapshot(config) 从 ImageSetQueue 取出图片集合。
    /// </summary>
    public abstract class CameraBase : DeviceBase
    {
        /// <summary>
        /// 相机初始配置
        /// </summary>
        public CameraInitialConfigBase IConfig => InitialConfig as CameraInitialConfigBase;

        /// <summary>
        /// Starts as SingleSnapShot, so assigning that same mode before any other change never
        /// reaches CameraOpModeChanged.
        /// </summary>
        private EnumHelper.CameraOpMode opMode = EnumHelper.CameraOpMode.SingleSnapShot;
        /// <summary>
        /// 相机操作模式，变化时调用 CameraOpModeChanged
        /// </summary>
        public EnumHelper.CameraOpMode OpMode
        {
            get => opMode;
            set
            {
                // Only a real change invokes the hook, so repeating the current value leaves the
                // camera settings untouched. The field is written before the hook runs, so an
                // override reading OpMode already sees the new mode.
                if (opMode != value)
                {
                    opMode = value;
                    CameraOpModeChanged(value);
                }
            }
        }

        /// <summary>
        /// 等待主动取图的图片集合
        /// </summary>
        public List<IImageSet> ImageSetQueue { get; set; } = new List<IImageSet>();

        /// <summary>
        /// ImageSetQueue 的锁
        /// </summary>
        public object ImageQueueLock { get; } = new object();

        /// <summary>
        /// 每次拍照的图片保存配置，图像回调依次取用
        /// </summary>
        protected ConcurrentQueue<ImageSaveOption> _imageSaveOptionQueue = new ConcurrentQueue<ImageSaveOption>();

        /// <summary>
        /// 主动取图等待句柄，图像回调得到图片集合后置位
        /// </summary>
        protected ManualResetEvent _snapHandle = new ManualResetEvent(false);

        /// <summary>
        /// 无参数拍照（仅显示）时为 true，下一帧图像不生成图片集合
        /// </summary>
        protected bool _snapWithoutImageSetFlag = false;

        /// <summary>
        /// 图像显示完成句柄，每输出一张显示图片置位一次
        /// </summary>
        public AutoResetEvent ImageShowedHandle { get; } = new AutoResetEvent(false);

        /// <summary>
        /// 图片集合输出（由驱动在图像回调中调用）
        /// </summary>
        public Action<IDevice, IImageSet> OnImageSetOutput { get; set; }

        /// <summary>
        /// 显示图片输出，图片在 IImageSet.ShowImage 中
        /// </summary>
        public event Action<IDevice, IImageSet> OnShowImageOutput;

        /// <summary>
        /// 操作模式变化时的相机设置
        /// </summary>
        public virtual void CameraOpModeChanged(EnumHelper.CameraOpMode opMode)
        {
        }

        /// <summary>
        /// 拍照（仅显示，不生成图片集合）
        /// </summary>
        public abstract void Snapshot();

        /// <summary>
        /// 主动取图。基类登记本次拍照的图片保存配置，驱动在其后触发拍照并取出图片集合。
        /// </summary>
        public virtual IImageSet Snapshot(IOperationConfig config)
        {
            // Only camera operation configs contribute a save option; any other config, or null,
            // adds nothing. ConcurrentQueue hands queued options out first in, first out.
            if (config is CameraOperationConfigBase cameraConfig)
            {
                _imageSaveOptionQueue.Enqueue(cameraConfig.ImageSaveOption);
            }
            // Returning null makes RunWrap report failure, so a working driver has to override
            // this and supply the image set.
            return null;
        }

        /// <summary>
        /// 执行操作配置：如 Snapshot(config) 主动取图，响应带图片集合；没有图片时失败
        /// </summary>
        protected override ResponseMessage RunWrap(IOperationConfig config)
        {
            IImageSet imageSet = Snapshot(config);
            // A null image set becomes a failed response carrying the device name; otherwise the
            // set travels as DataObj of a default response.
            return imageSet == null ? new ResponseMessage(false, $"{Name}未取到图片") : new ResponseMessage { DataObj = imageSet };
        }

        /// <summary>
        /// 从相机读取当前的操作配置（曝光、增益等）
        /// </summary>
        public abstract IOperationConfig GetOperationConfigFromDevice();

        /// <summary>
        /// 把操作配置（曝光、增益等）写入相机
        /// </summary>
        public abstract void UploadOperationConfig(IOperationConfig config);

        /// <summary>
        /// 相机输出线设置，没有输出线的相机只记录日志
        /// </summary>
        public virtual void SetOutput(int channel, bool status, int elapsedTime, bool isWaiting)
        {
            // The base logs a warning instead of throwing, so a caller on a camera without output
            // lines sees no exception.
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}不支持输出设置");
        }

        /// <summary>
        /// 清空等待取图的图片集合和未取用的保存配置
        /// </summary>
        public virtual void ClearImageBufferQueue()
        {
            // The list is guarded by ImageQueueLock because NewImageSet adds to it under the same
            // lock.
            lock (ImageQueueLock)
            {
                ImageSetQueue.Clear();
            }
            // Dequeuing until TryDequeue reports empty discards every pending save option; an
            // option enqueued after the loop finishes stays.
            while (_imageSaveOptionQueue.TryDequeue(out _)) { }
        }

        protected override void Start()
        {
            // Emptying both queues on start keeps image sets and save options from an earlier run
            // from being paired with new frames.
            ClearImageBufferQueue();
        }

        /// <summary>
        /// 释放等待中的取图和显示
        /// </summary>
        protected override void Stop()
        {
            // Setting both handles wakes threads blocked waiting for a snapshot or a displayed
            // image. _snapHandle is a ManualResetEvent, so it stays signalled until something
            // resets it, while ImageShowedHandle releases one waiter and clears itself.
            _snapHandle.Set();
            ImageShowedHandle.Set();
        }

        /// <summary>
        /// 登记新的图片集合：设置相机标识和保存配置，需要输出时加入 ImageSetQueue
        /// </summary>
        protected void NewImageSet(IImageSet imageSet, bool isImageSetOutput, ImageSaveOption saveOption)
        {
            // Id and save option are stamped even when the set is not queued, so a display-only
            // set still carries what SaveOriginImage reads later.
            imageSet.CameraId = Id;
            imageSet.ImageSaveOption = saveOption;
            // Sets added here stay in ImageSetQueue until a consumer removes them or
            // ClearImageBufferQueue runs.
            if (isImageSetOutput)
            {
                lock (ImageQueueLock)
                {
                    ImageSetQueue.Add(imageSet);
                }
            }
        }

        /// <summary>
        /// 输出显示图片，保存配置要求保存原图时保存到图片目录下的 日期\子目录
        /// </summary>
        protected void SaveOriginImage(Bitmap image, IImageSet imageSet)
        {
            // The image is attached and the display announced before any disk work, so viewers are
            // not held up by saving.
            imageSet.ShowImage = image;
            OnShowImageOutput?.Invoke(this, imageSet);
            // Signalled once per displayed image; as an AutoResetEvent it releases a single
            // waiting thread.
            ImageShowedHandle.Set();
            // Saving needs both an option asking for the original and a non-blank image directory;
            // a null option counts as no.
            if (imageSet.ImageSaveOption?.IsSaveOriginImage == true && !string.IsNullOrWhiteSpace(IConfig.ImgDirectory))
            {
                // The path is the image directory, then the set's InitialTime formatted yyyyMMdd,
                // then the optional subdirectory; a null subdirectory becomes an empty segment,
                // which Path.Combine skips, so the file lands directly in the day folder.
                string dir = Path.Combine(IConfig.ImgDirectory, imageSet.InitialTime.ToString("yyyyMMdd"), imageSet.ImageSaveOption.ImageSaveSubDirectory ?? "");
                // CreateDirectory does nothing when the folder already exists, so every frame can
                // call it.
                Directory.CreateDirectory(dir);
                // Saves of the same image set are serialised on its SaveLock.
                lock (imageSet.SaveLock)
                {
                    imageSet.SaveImage(dir, image);
                }
            }
        }

        /// <summary>
        /// 由8位灰度数据生成显示图片。像素在调用时拷贝，之后缓冲区可被复用。
        /// </summary>
        protected Task Generate8GrayImageByPointer(int width, int height, IntPtr pData, IImageSet imageSet)
        {
            // Pixels are copied synchronously into a new Bitmap before the task starts, so the
            // driver may reuse pData as soon as this returns; only display and saving run on the
            // thread pool.
            var image = GenerateBitmap(width, height, pData, 1, false);
            // The returned Task completes after display and any save; an exception thrown in
            // SaveOriginImage surfaces only through this Task.
            return Task.Run(() => SaveOriginImage(image, imageSet));
        }

        /// <summary>
        /// 由RGB数据生成显示图片
        /// </summary>
        protected Task GenerateRGBImageByPointer(int width, int height, IntPtr pData, IImageSet imageSet)
        {
            // Data in R,G,B order is passed with isRGB so GenerateBitmap swaps R and B into the
            // bitmap's byte layout.
            var image = GenerateBitmap(width, height, pData, 3, true);
            return Task.Run(() => SaveOriginImage(image, imageSet));
        }

        /// <summary>
        /// 由BGR数据生成显示图片
        /// </summary>
        protected Task GenerateBGRImageByPointer(int width, int height, IntPtr pData, IImageSet imageSet)
        {
            // B,G,R already matches the in-memory order of 24-bit bitmap pixels, so no swap is
            // requested.
            var image = GenerateBitmap(width, height, pData, 3, false);
            return Task.Run(() => SaveOriginImage(image, imageSet));
        }

        /// <summary>
        /// 由BGR数组生成显示图片（同步完成）
        /// </summary>
        protected void GenerateBGRImageByArray(int width, int height, byte[] data, IImageSet imageSet)
        {
            // The array is pinned so its address stays fixed while GenerateBitmap copies from it;
            // the finally frees the pin even if the copy throws.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Bitmap image;
            try
            {
                image = GenerateBitmap(width, height, handle.AddrOfPinnedObject(), 3, false);
            }
            finally
            {
                handle.Free();
            }
            // Unlike the pointer variants, display and saving run on the calling thread before
            // this method returns.
            SaveOriginImage(image, imageSet);
        }

        /// <summary>
        /// 按行拷贝像素生成位图（1通道为灰度，3通道为BGR，isRGB 时交换R、B）
        /// </summary>
        private static Bitmap GenerateBitmap(int width, int height, IntPtr pData, int channels, bool isRGB)
        {
            // One channel maps to 8-bit indexed; any other channel count is treated as 24-bit.
            var bitmap = new Bitmap(width, height, channels == 1 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
            if (channels == 1)
            {
                // An indexed bitmap needs a palette, and entry i is set to grey (i, i, i) so each
                // byte shows as its own grey level. The Palette getter returns a copy, so the
                // edited palette must be assigned back.
                var palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            var bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // The source is read as tightly packed rows of width times channels bytes, while
            // destination rows lie Stride bytes apart and may be padded, so copying row by row
            // through this buffer bridges the two. For example, width 1001 with 3 channels gives
            // 3003-byte source rows but a 3004-byte stride, since GDI+ rounds stride up to four
            // bytes.
            byte[] row = new byte[width * channels];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(pData + y * row.Length, row, 0, row.Length);
                if (isRGB)
                {
                    // Swaps bytes 0 and 2 of each pixel, turning R,G,B into the B,G,R order that
                    // 24-bit bitmaps store.
                    for (int x = 0; x < row.Length; x += 3)
                    {
                        (row[x], row[x + 2]) = (row[x + 2], row[x]);
                    }
                }
                Marshal.Copy(row, 0, bmpData.Scan0 + y * bmpData.Stride, row.Length);
            }
            // UnlockBits commits the written pixels to the bitmap.
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }
    }

    /// <summary>
    /// Editable settings for a camera device. DriverType is overridden only to attach
    /// DeviceTypeSelectorConverter over CameraBase while keeping the base storage, and SerialNum
    /// takes its choices from HalconSerialNumConverter.
    /// </summary>
    public class CameraInitialConfigBase : InitialConfigBase
    {
        [ResCategory("驱动类型")]
        [ResDescription("驱动类型")]
        [ResDisplayName("驱动类型")]
        [Browsable(true)]
        [TypeConverter(typeof(DeviceTypeSelectorConverter<CameraBase>))]
        public override string DriverType { get => base.DriverType; set => base.DriverType = value; }

        [ResCategory("相机设置")]
        [ResDescription("相机序列号")]
        [ResDisplayName("序列号")]
        [TypeConverter(typeof(HalconSerialNumConverter))]
        public virtual string SerialNum { get; set; }

        [ResCategory("相机设置")]
        [ResDescription("相机IP地址")]
        [ResDisplayName("相机IP地址")]
        public virtual string CameraIP { get; set; }

        [ResCategory("拍摄设置")]
        [ResDescription("默认曝光值，相机开启后就设置该曝光值")]
        [ResDisplayName("默认曝光值")]
        public float DefaultExposure { get; set; }

        [ResCategory("采图模式")]
        [ResDescription("采图超时时间设置，仅适用于主动取像模式，单位ms")]
        [ResDisplayName("采图超时")]
        public int GrapImageTimeout { get; set; } = 1000;

        [ResCategory("采图模式")]
        [ResDescription("主动模式：阻塞式主动取像 被动模式：回调式被动取像")]
        [ResDisplayName("取像模式")]
        [TypeConverter(typeof(EnumDescriptionConverter<AcquisitionMode>))]
        public AcquisitionMode AcquisitionMode { get; set; } = AcquisitionMode.ActiveMode;

        [ResCategory("采图模式")]
        [ResDescription("针对主动取图模式，true：先进先出 取最先拍照一张图像 false：先进后出 取当前最后拍照一张")]
        [ResDisplayName("主动取图先进先出")]
        public bool IsFIFO { get; set; } = true;

        /// <summary>
        /// The default is a relative path, so it resolves against the process working directory;
        /// SaveOriginImage skips saving when this is blank.
        /// </summary>
        [ResCategory("保存设置")]
        [ResDescription("图片保存目录")]
        [ResDisplayName("图片保存目录")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        public string ImgDirectory { get; set; } = @"../Images";

        [ResCategory("保存设置")]
        [ResDescription("图片保存天数")]
        [ResDisplayName("图片保存天数")]
        public int SaveImageDayLimit { get; set; } = 0;

        /// <summary>
        /// A fresh instance is created per config, so each camera config edits its own default
        /// option object.
        /// </summary>
        [ResCategory("保存设置")]
        [ResDescription("图片保存默认配置，主要用于硬触发等没有明确操作配置说明的图片保存")]
        [ResDisplayName("图片保存默认配置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public ImageSaveOption ImageSaveOption { get; set; } = new ImageSaveOption();
    }
    /// <summary>
    /// Builds the serial-number choice list by querying GigEVision frame grabbers through HALCON's
    /// InfoFramegrabber.
    /// </summary>
    public class HalconSerialNumConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            HTuple deviceList = null;

            // The query runs on a pool thread while the caller waits at most 100 ms; if the query
            // has not finished by then, deviceList is still null and an empty table is returned.
            System.Threading.AutoResetEvent autoReset = new AutoResetEvent(false);

            Task.Run(() =>
            {
                // The information output is discarded; only the device list is used.
                HOperatorSet.InfoFramegrabber("GigEVision", "info_boards", out HTuple information, out deviceList);
                autoReset.Set();
            });
            autoReset.WaitOne(100);

            if (deviceList != null)
            {
                for (int i = 0; i < deviceList.Length; i++)
                {
                    // Each entry is split on ':' and '|' with empty pieces dropped. The second
                    // piece becomes the key, and the fourth piece followed by "--" and the key
                    // becomes the value, so every entry needs at least four pieces.
                    string[] infos = deviceList[i].S.Split(new char[] { ':', '|' }, StringSplitOptions.RemoveEmptyEntries);
                    // Indexer assignment means a repeated key keeps the last entry instead of
                    // throwing.
                    table[infos[1].Trim()] = infos[3].Trim() + "--" + infos[1].Trim();
                }
            }

            return table;
        }
    }

    /// <summary>
    /// Binds the generic initial-config editor to the camera config type.
    /// </summary>
    public class CameraInitialConfigEditor : DeviceInitialConfigEditor<CameraInitialConfigBase>
    {
    }

    public class CameraDeviceConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            IProcessConfig processConfig = null;

            // IProcessConfig is resolved from the application container inside a lifetime scope
            // that is disposed once the table is built.
            using (var scope = GlobalVar.Container.BeginLifetimeScope())
            {
                processConfig = scope.Resolve<IProcessConfig>();
                processConfig.CameraConfigCollection.ForEach(camera =>
                {
                    // Maps each camera Id to its Name; a repeated Id keeps the last name.
                    table[camera.Id] = camera.Name;
                });
            }

            return table;
        }
    }
}
