/*
 * Wraps one loaded Paddle model as a pooled tool and moves every inference onto its own
 * long-running worker task. CreateNewTool picks a PaddleToolBase subclass from the network type,
 * sets its GPU and name, and calls Load, which loads the model and starts the worker. Each Run
 * overload turns its input into a packed byte buffer and ends in Run(byte[]), which under _runLock
 * stores the image in fields, wakes the worker through _runHandleBefore and blocks on
 * _runHandleAfter until the worker has written _result. Close clears IsCreated and wakes the
 * worker so its loop ends.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Helper;
using Microsoft.Win32.SafeHandles;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using HalconDotNet;

namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// Built by the driver and passed to ToolPool.Initial; CreateNewTool accepts only this type.
    /// CurrentGPUNum stays -1 unless the driver's multi-GPU branch sets an index.
    /// </summary>
    public class PaddleToolInitialParam
    {
        public PaddleNetDefinition NetDefinition { get;set; }
        public int CurrentGPUNum { get; set; } = -1;

    }

    public class PaddleToolWrap : IMLVisionTool, IComplexDisplay
    {
        #region 继承自接口

        private Task _runTask = null;
        /// <summary>
        /// _runHandleBefore resets on its own, so each Set releases the worker for one pass;
        /// _runHandleAfter is manual-reset, and Run resets it before every request.
        /// </summary>
        private AutoResetEvent _runHandleBefore = new AutoResetEvent(false);
        private ManualResetEvent _runHandleAfter = new ManualResetEvent(false);

        public event Action<IPoolTool> OnPriorityChanged;
        public event Action<IPoolTool> OnToolRunDone;
        /// <summary>
        /// Ends the worker loop, then releases the model once no Run is in flight.
        /// </summary>
        public void Close() { lock (_runLock) { IsCreated = false; _runHandleBefore.Set(); ToolBase.Close(); } }
        /// <summary>
        /// OnPriorityChanged fires only when the value really changes.
        /// </summary>
        public bool IsAvailable { get => isAvailable; set { if (isAvailable != value) { isAvailable = value; OnPriorityChanged?.Invoke(this); } } }
        public int ExecuteTimes { get; set; } = 1;
        public int RecycleTimes { get; set; }
        public int RecycleThreshold { get; set; }
        /// <summary>
        /// Negative when this tool has the lower ExecuteTimes, for example 3 against 5 gives -2;
        /// any tool ranks above null. ExecuteTimes starts at 1, and the driver raises it for the
        /// other tools on the same GPU.
        /// </summary>
        public int CompareTo(IPoolTool other)
        {
            if (other == null)
            {
                return 1;
            }
            else
            {
                return ExecuteTimes - other.ExecuteTimes;
            }
        }
        #endregion

        private bool isAvailable = true;//是不是可用的

        public PaddleToolBase ToolBase { get; set; }//分类/分割 共用工具
        #region 载入相关

        public int GPUNum => ToolBase.GPUNum;
        public bool IsCreated { get; set; }//是否已加载
        public string Id { get; set; }//工具唯一ID
        public string NetName => ToolBase.NetName;//网络名称

        public bool Load(PaddleToolInitialParam param, out string message)
        {
            message = "";
            // ToolBase.Load overwrites message; IsCreated mirrors its success and also keeps the
            // worker loop running.
            IsCreated = ToolBase.Load(param, out message);
            if (IsCreated)
            {
                if (_runHandleBefore == null)
                {
                    _runHandleBefore = new AutoResetEvent(false);
                }
                if (_runHandleAfter == null)
                {
                    _runHandleAfter = new ManualResetEvent(false);
                }
                // Checking _runTask means at most one worker is started per instance.
                if (_runTask == null)
                {
                    _runTask = Task.Factory.StartNew(() =>
                    {
                        while (IsCreated)//线程不退
                        {
                            // Waits for Run or Close; after Close IsCreated is false, so the check
                            // below skips inference and the while condition ends the loop.
                            _runHandleBefore.WaitOne();
                            if (IsCreated)//在WaitOne释放了后
                            {
                                // A failed inference gives a null result, like a failed native
                                // call, and the loop stays alive for the next Run.
                                try
                                {
                                    _result = ToolBase.Run(_runImage, _width, _height, _channel);
                                }
                                catch (Exception ex)
                                {
                                    _result = null;
                                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, $"{NetName} GPU:{GPUNum}推理异常，{ExceptionHelper.GetExceptionMessage(ex)}");
                                }
                                // Set after success and after a caught exception alike, so the Run
                                // waiting on it is released in both cases.
                                _runHandleAfter.Set();//检测推理完成
                            }
                        }
                    }, TaskCreationOptions.LongRunning);
                }
            }
            return IsCreated;
        }
        /// <summary>
        /// Uses no state of the instance it is called on. Returns null for any argument that is not
        /// a PaddleToolInitialParam and, after logging a warning, for a failed load; each new tool
        /// gets its own Id from UIDGenerator, keyed by the network name.
        /// </summary>
        public IPoolTool CreateNewTool(object obj)
        {
            if (obj is PaddleToolInitialParam param)
            {
                PaddleToolWrap tool = new PaddleToolWrap();
                tool.Id = UIDGenerator.Instance.GetUIDWithKey("Paddle", param.NetDefinition.Name, false);//产生唯一ID
                switch (param.NetDefinition.DetectionNetType)
                {
                    case NetType.paddlex:
                        tool.ToolBase = new PaddleTool_MaskCNN();
                        break;
                    case NetType.clas:
                        tool.ToolBase = new PaddleTool_Classification();
                        break;
                    case NetType.det:
                        tool.ToolBase = new PaddleTool_Detection();
                        break;
                    case NetType.seg:
                        tool.ToolBase = new PaddleTool_Segmentaion();
                        break;
                    default:
                        break;
                }
                tool.ToolBase.GPUNum = param.CurrentGPUNum;
                tool.ToolBase.NetName = param.NetDefinition.Name;
                if (!tool.Load(param, out string message)) //如果载入失败
                {
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"GPU {param.CurrentGPUNum}载入网络{param.NetDefinition.Name}失败。 {message}");
                    return null;
                }
                else
                {
                    return tool;
                }

            }
            return null;
        }
        #endregion

        public string GetDisplayText()
        {
            return $"{NetName} GPU:{GPUNum}";
        }

        /// <summary>
        /// One channel is copied as one byte per pixel; any other count is read as three planes and
        /// interleaved blue, green, red, so pixel i fills bytes 3i to 3i+2, giving 12 bytes for a
        /// 2x2 image. Each plane is read as width*height contiguous bytes.
        /// </summary>
        public unsafe NetResult Run(HImage hImage)
        {
            HTuple channelCount;
            HOperatorSet.CountChannels(hImage, out channelCount);
            bool isGray = channelCount.I == 1;
            HTuple redPtr, greenPtr, bluePtr, width, height, type;
            if (isGray)//单色图像
            {
                HOperatorSet.GetImagePointer1(hImage, out redPtr, out type, out width, out height);
                byte[] buffer = new byte[width.I * height.I];
                Marshal.Copy((IntPtr)redPtr, buffer, 0, buffer.Length);
                return this.Run(buffer, width.I, height.I, 1);
            }
            else//彩色图像
            {
                hImage.GetImagePointer3(out redPtr, out greenPtr, out bluePtr, out type, out width, out height);
                byte[] buffer = new byte[width.I * height.I * 3];
                byte* red = (byte*)redPtr.L;
                byte* blue = (byte*)bluePtr.L;
                byte* green1 = (byte*)greenPtr.L;
                Parallel.For(0, height.I * width.I, i =>
                {
                    buffer[i * 3] = blue[i];
                    buffer[i * 3 + 1] = green1[i];
                    buffer[i * 3 + 2] = red[i];
                });
                return this.Run(buffer, width.I, height.I, 3);
            }


        }
        /// <summary>
        /// channel is bits per pixel divided by 8: 8bpp gives 1, 24bpp gives 3, 32bpp gives 4;
        /// bytes keep the bitmap's own in-memory channel order.
        /// </summary>
        public NetResult Run(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            int pixelSize = Bitmap.GetPixelFormatSize(image.PixelFormat);
            int channel = pixelSize / 8;
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, image.PixelFormat);
            // Rows are copied without the stride padding, so the model gets width*channel bytes
            // per row.
            byte[] imageData = new byte[width * channel * height];
            for (int row = 0; row < height; row++)
                Marshal.Copy(bitmapData.Scan0 + row * bitmapData.Stride, imageData, row * width * channel, width * channel);
            image.UnlockBits(bitmapData);
            return this.Run(imageData, width, height, channel);

        }

        /// <summary>
        /// Loads the file into a Bitmap and uses the Bitmap overload.
        /// </summary>
        public NetResult Run(string imageFile)
        {
            Bitmap image = new Bitmap(imageFile);
            return Run(image);
        }

        #region 同步相关
        /// <summary>
        /// Hand-off slots shared with the worker: Run writes them only while holding _runLock, and
        /// the worker reads or writes them between the two event signals.
        /// </summary>
        private byte[] _runImage = null;
        private int _width = 0;
        private int _height = 0;
        private int _channel = 0;
        private NetResult _result = null;
        private Object _runLock = new object();
        public NetResult Run(byte[] imageData, int width, int height, int channel)
        {
            NetResult result = null;
            // Only one caller drives the worker at a time; concurrent callers wait here, and Close
            // takes the same lock.
            lock (_runLock)
            {
                // The empty NetResult is always replaced by the worker, either with the tool's
                // result or with null, before it signals.
                _result = new NetResult();
                _runImage = imageData;
                _width = width;
                _height = height;
                _channel = channel;
                // Reset must come before Set, or the signal left by the previous run would let
                // WaitOne return before the new result is written.
                _runHandleAfter.Reset();
                _runHandleBefore.Set();
                // This blocks until the worker finishes; a Run that throws on the worker gives null.
                _runHandleAfter.WaitOne();
                result = _result;
            }
            // Raised after the lock is released, so the next caller may already be running while
            // handlers execute.
            OnToolRunDone?.Invoke(this);//调用工具推理完成事件
            return result;
        }
        #endregion
    }
}
