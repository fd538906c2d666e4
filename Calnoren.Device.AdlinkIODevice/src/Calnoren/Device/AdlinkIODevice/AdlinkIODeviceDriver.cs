/*
 * Drives a DASK-registered digital I/O card by keeping the card handle in m_dev, which Init sets
 * and every later hardware call uses, so Init has to succeed first. Monitor polls while the device
 * is open: it turns port 0's input bits, and optionally its output bits, into IOItems, then hands
 * the new and previous snapshots to MonitorCheckAndInvoke. WriteOutput sets one output line,
 * honouring the reversal setting, and can schedule an automatic flip back on a pool thread. Stop
 * releases the card and only logs a failure, while Init throws on one.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Device.AdlinkIODevice
{
    [DeviceAttribute("AdlinkIO", "凌华IO板卡", EnumHelper.DeviceAttributeType.Device)]
    public class AdlinkIODeviceDriver : IODeviceBase
    {
        /// <summary>
        /// Holds the card handle that Register_Card returns (negative: an error code); Stop
        /// overwrites it with the release result.
        /// </summary>
        private int m_dev = 0;
        /// <summary>
        /// Uses "as", so this is null when IConfig holds a config of another type.
        /// </summary>
        private AdlinkIODeviceInitialConfig IIConfig => IConfig as AdlinkIODeviceInitialConfig;
        /// <summary>
        /// Serializes appends to the daily alarm CSV when several SaveAlarmCSVAsync tasks run at
        /// once.
        /// </summary>
        private object _alarmLock = new object();

        #region 初始化
        protected override void Init()
        {
            // A negative result is an error code, which is cast to AdlinkErrors to get readable
            // text.
            m_dev = DASK.Register_Card((ushort)IIConfig.AdLinkIOCardType, (ushort)IIConfig.CardNum);
            if (m_dev < 0)
            {
                string msg = ((AdlinkErrors)m_dev).ToString();
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}初始化失败，{msg}");
                throw new ProcessException(msg);
            }
        }
        #endregion

        #region 运行
        protected override void Start()
        {
            base.Start();
        }
        protected override void Pause()
        {
        }
        protected override void Resume()
        {
        }
        protected override void Stop()
        {
            // After this, m_dev holds the release result rather than a handle; any non-zero result
            // is logged but not thrown.
            m_dev = DASK.Release_Card((ushort)m_dev);
            if (m_dev != 0)
            {
                string msg = ((AdlinkErrors)m_dev).ToString();
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}关闭失败，{msg}");
            }
        }
        #endregion

        #region 监听IO，信号输入输出
        private List<IOItem> GetMonitorValues()
        {
            List<IOItem> items = new List<IOItem>();
            try
            {
                ushort inPort = 0;
                uint diStateValue;
                // The whole port comes back as a bitmask where bit i is input i; for example,
                // 0b101 with InputNums 3 gives inputs 0 and 2 TRUE and input 1 FALSE.
                DASK.DI_ReadPort((ushort)m_dev, inPort, out diStateValue);
                for (int i = 0; i < IConfig.InputNums; i++)
                {
                    items.Add(new IOItem()
                    {
                        IOIndex = i,
                        IOType = EnumHelper.IOType.INPUT,
                        IOValue = ((diStateValue >> i) & 1u) == 1u ? EnumHelper.IOValue.TRUE : EnumHelper.IOValue.FALSE
                    });
                }

                if (IConfig.IsMonitorOutput)
                {
                    ushort outPort = 0;
                    uint doStateValue;
                    DASK.DO_ReadPort((ushort)m_dev, outPort, out doStateValue);
                    for (int i = 0; i < IConfig.OutputNums; i++)
                    {
                        items.Add(new IOItem()
                        {
                            IOIndex = i,
                            IOType = EnumHelper.IOType.OUTPUT,
                            // Read back under the same reversal that WriteOutput applies.
                            IOValue = (((doStateValue >> i) & 1u) == 1u) != IIConfig.IsOutputReversed ? EnumHelper.IOValue.TRUE : EnumHelper.IOValue.FALSE
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The list filled so far is still returned, so a failed read yields fewer items
                // instead of ending the polling loop.
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}监听异常，{ExceptionHelper.GetExceptionMessage(ex)}");
            }

            return items;
        }

        public override void Monitor()
        {
            while (this.CurrentState == EnumHelper.DeviceState.DSOpen)
            {
                // Disabling monitoring returns from Monitor entirely rather than skipping a pass.
                if (!IConfig.IsEnableMonitor) return;

                List<IOItem> items = GetMonitorValues();

                MonitorCheckAndInvoke(new List<IOItem>(items), new List<IOItem>(CurrentIOs));
                // This snapshot becomes the baseline that the next pass compares against.
                CurrentIOs = new List<IOItem>(items);

                // An interval of zero or less polls with no pause.
                if (IConfig.MonitorInterval > 0)
                    Thread.Sleep(IConfig.MonitorInterval);
            }
        }
        #endregion

        #region 写入 重置
        public override void ResetAlarm()
        {
        }
        #region 存储
        /// <summary>
        /// Appends one row per call to Alarm_{Name}_{yyyyMMdd}.csv under LogPath on a pool thread,
        /// so each device and day gets its own file.
        /// </summary>
        private async void SaveAlarmCSVAsync(DateTime now, string deviceName, IOWarningSet ws)
        {
            await Task.Run(() =>
            {
                lock (_alarmLock)
                {
                    // 按天保存报警文件报警
                    DirectoryInfo dirInfo = new DirectoryInfo(IConfig.LogPath);
                    if (!dirInfo.Exists)
                        dirInfo.Create();
                    string fileRoot = IConfig.LogPath;
                    string newFile = Path.Combine(fileRoot, $"Alarm_{Name}_{now.ToString("yyyyMMdd")}.csv");
                    // This check runs before the writer opens the file, because append mode
                    // creates a missing file and the header must go only into a new one.
                    bool isFileExist = File.Exists(newFile);
                    using (StreamWriter sw = new StreamWriter(newFile, true, Encoding.UTF8))
                    {
                        if (!isFileExist)
                            sw.WriteLine("Time,Source,AlarmCode,AlarmDescription,AlarmStatus");
                        sw.WriteLine($"{now.ToString("HH:mm:ss.fff")},{deviceName},{ws.WarningCode},{ws.WarningDescription},{(ws.CurrentStatus ? "报警" : "停止")}");
                        sw.Flush(); sw.Close();
                    }
                }
            });
        }
        #endregion

        public override ResponseMessage WriteOutput(int index, bool isOpen, int elaspedTime = -1)
        {
            // Example: with reversal on, isOpen true writes 0 and isOpen false writes 1.
            ushort writeValue = (ushort)(IIConfig.IsOutputReversed ? (isOpen ? 0 : 1) : (isOpen ? 1 : 0));
            DASK.DO_WriteLine((ushort)m_dev, 0, (ushort)index, writeValue);

            // The restore runs off the caller's thread, so WriteOutput returns at once and reports
            // success whatever the hardware did.
            Task.Run(() =>
            {
                // A negative value leaves the output as set, zero falls back to SignalElasped, and
                // a positive value is a delay in milliseconds before the line is inverted.
                if (elaspedTime > -1)
                {
                    if (elaspedTime == 0)
                    {
                        elaspedTime = IConfig.SignalElasped;
                    }
                    Thread.Sleep(elaspedTime);
                    // This writes the inverse of the value written above, without reading the
                    // line's current state.
                    DASK.DO_WriteLine((ushort)m_dev, 0, (ushort)index, (ushort)(writeValue == 0 ? 1 : 0));
                }
            });

            return new ResponseMessage(true);
        }
        #endregion
    }
}
