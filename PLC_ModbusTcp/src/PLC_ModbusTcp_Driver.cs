/*
 * Drives a PLC over Modbus TCP. GetMonitorValues polls a block of addresses, ReadItem and
 * WriteItem read and write configured items, and ReadString and WriteString pack ASCII text two
 * bytes per 16-bit register on top of them. Init must run before Start because the endpoint it
 * builds is used by every connect, and the scan and separate op connections are reopened on use if
 * they have dropped. With IsSeperatedConnection true, item requests use their own opClient, gated
 * by opClientHandle so only one request is in flight; otherwise every request shares scanStream
 * under _opLock. Replies are collected by ReadFrame and parsed by ModbusFrame_Receive_TCP.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PLC_ModbusTcp
{
    [DeviceAttribute("PLC_ModbusTcp", "Modbus通讯PLC", EnumHelper.DeviceAttributeType.Device)]
    public class PLC_ModbusTcp_Driver : PLCBase
    {
        #region 变量

        /// <summary>
        /// Built once in Init from the configured IP and port; every connect in InitialTcpClient
        /// uses it, so Init must run first.
        /// </summary>
        private IPEndPoint plcEP;
        /// <summary>
        /// 与PLC读取相关的tcpclient等链接变量
        /// </summary>
        private TcpClient scanClient = new TcpClient();

        /// <summary>
        /// Carries GetMonitorValues traffic, and in shared-connection mode every ReadItem and
        /// WriteItem request as well.
        /// </summary>
        private NetworkStream scanStream = null;
        /// <summary>
        /// Per driver instance; it only guards the check-and-reset of
        /// opClientHandle.
        /// </summary>
        private readonly object opClientLock = new object();
        /// <summary>
        /// Acts as a gate on opStream: a caller waits until it is signaled and then resets it, so
        /// the next caller blocks until the reply is read or an exception calls Set; it starts
        /// signaled so the first request goes through.
        /// </summary>
        private readonly ManualResetEvent opClientHandle = new ManualResetEvent(true);//初始状态为未终止

        /// <summary>
        /// 与PLC写入相关的tcpclient等链接变量
        /// </summary>
        private TcpClient opClient = new TcpClient();

        private NetworkStream opStream = null;
        /// <summary>
        /// Keeps each write-then-read pair on scanStream together when the connection is shared, so
        /// a monitor poll and an item request cannot interleave their frames and replies.
        /// </summary>
        private object _opLock = new object();
        /// <summary>
        /// Reused by every GetMonitorValues call; ReadItem and WriteItem allocate their own buffers
        /// instead.
        /// </summary>
        private readonly byte[] scanBuffer = new byte[2048];//读取缓存区

        /// <summary>
        /// 下位机配置
        /// </summary>
        public PLC_ModbusTcpInitialConfig IConfig => InitialConfig as PLC_ModbusTcpInitialConfig;

        #endregion 变量

        #region 本机方法

        private void InitialScanClient()
        {
            InitialTcpClient(ref scanClient, ref scanStream);
        }

        private void InitialOpClient()
        {
            // In shared mode no op client is opened; ReadItem and WriteItem then go through
            // scanStream.
            if (IConfig.IsSeperatedConnection)
            {
                InitialTcpClient(ref opClient, ref opStream);
            }
        }

        private void InitialTcpClient(ref TcpClient client, ref NetworkStream stream)
        {
            // A live socket is kept as it is; only a missing or dropped client is replaced, so
            // repeated calls cost nothing while connected.
            if (client != null && client.Connected && client.Client.Connected)
            {
            }
            else
            {
                client = new TcpClient();
                client.NoDelay = true; //禁用延迟发送数据
                client.Client.NoDelay = true; //禁用延迟发送数据

                //这句话很有必要，不然某些网络会造成阻塞，发送反馈异步IO卡死的问题
                //当socket.Blocking的属性设置为true的时候，只有当发送完一条打包好的数据的时候才允许发送下一条数据。
                //而我们的应用的socket是异步的，而且在没有收到反馈数据之前，我们有可能已经把多台设备的心跳包发送出去了
                //这里的意思是所有数据必须一次全部发送完成，而不是打包之后用户只能发送一次，这里Block的意思的防止被打包的数据粘包
                client.Client.Blocking = true; //设置为阻塞模式，防止发送和反馈交叉发送

                // Connects synchronously; a refused or unreachable endpoint throws to the caller,
                // and the ref field is then left holding the new unconnected client.
                client.Connect(plcEP);

                stream = client.GetStream();
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}和远程{plcEP.ToString()}建立连接，本地地址{client.Client.LocalEndPoint.ToString()}");
            }
        }

        /// <summary>
        /// Reads until the whole reply given by the MBAP length has arrived, even when it is split
        /// across TCP segments.
        /// </summary>
        public override List<int> GetMonitorValues(int startAddress, int length)
        {
            //1  初始化客户端
            InitialScanClient();

            //2  报送监听值
            ModbusOrder order_Type = ModbusOrder.Read_HoldingRegister;
            // The register code picks the Modbus read function; any other code keeps the
            // holding-register default set above.
            switch (IConfig.RegisterCode)
            {
                case "0":
                    order_Type = ModbusOrder.Read_Coil;
                    break;

                case "1":
                    order_Type = ModbusOrder.Read_Input;
                    break;

                case "3":
                    order_Type = ModbusOrder.Read_InputRegister;
                    break;

                case "4":
                    order_Type = ModbusOrder.Read_HoldingRegister;
                    break;
            }
            var monitorFrame = new ModbusFrame_Send_TCP(order_Type, startAddress, length, new List<int>(), 1, IConfig.PLCUnitNum);

            int count = 0;
            // With separate connections only this method uses scanStream, so no lock is taken; in
            // shared mode _opLock keeps the write and its reply together against ReadItem and
            // WriteItem.
            if (IConfig.IsSeperatedConnection)
            {
                scanStream.Write(monitorFrame.Frame, 0, monitorFrame.Frame.Length);

                count = ReadFrame(scanStream, scanBuffer);
            }
            else
            {
                lock (_opLock)
                {
                    scanStream.Write(monitorFrame.Frame, 0, monitorFrame.Frame.Length);

                    count = ReadFrame(scanStream, scanBuffer);
                }
            }
            //3  解析返回值
            if (count > 0)
            {
                // Only the bytes received in this call are parsed, since scanBuffer can still hold
                // data from earlier polls beyond count.
                ModbusFrame_Receive_TCP recieveFrame = new ModbusFrame_Receive_TCP(scanBuffer.Take(count).ToArray());
                return recieveFrame.BodyFrame.OpValue;
            }
            return new List<int>();//PLC返回数据为空
        }

        /// <summary>
        /// Reads one Modbus TCP reply: first the 6-byte MBAP header, whose bytes 4 and 5 give the
        /// big-endian count of bytes that follow, then until 6 plus that count have arrived, capped
        /// at the buffer size. E.g. a reply to reading two holding registers has length 7 (unit,
        /// function, byte count, four data bytes), so total becomes 13. A closed stream (Read
        /// returns 0) ends the loop early and the partial count is returned.
        /// </summary>
        private static int ReadFrame(NetworkStream stream, byte[] buffer)
        {
            int count = 0;
            int total = 6;
            while (count < total)
            {
                int n = stream.Read(buffer, count, buffer.Length - count);
                if (n <= 0)
                    break;
                count += n;
                if (count >= 6)
                    total = Math.Min(6 + ((buffer[4] << 8) | buffer[5]), buffer.Length);
            }
            return count;
        }

        #endregion 本机方法

        #region 父类实现

        /// <summary>
        /// Clears the item's values first, so on any failure it comes back empty; a blank
        /// RegisterCode is filled in from the config and stays on the item.
        /// </summary>
        public override bool ReadItem(PLCItem item, out string error)
        {
            error = "";
            item.ItemValues.Clear();
            if (string.IsNullOrWhiteSpace(item.RegisterCode))
            {
                item.RegisterCode = IConfig.RegisterCode;
            }
            //1 初始化客户端
            InitialOpClient();

            //2 读取数据
            var requestFrame = new ModbusFrame_Send_TCP(item, EnumHelper.PLCOpType.Read, IConfig.PLCUnitNum, 1);

            byte[] buffer = new byte[2048];
            int count = 0;
            try
            {
                if (IConfig.IsSeperatedConnection)
                {
                    // Waiting and resetting happen as one step under opClientLock, so two callers
                    // cannot both see the gate open; the Set after the reply or in the catch
                    // reopens it.
                    lock (opClientLock)
                    {
                        opClientHandle.WaitOne();
                        opClientHandle.Reset();
                    }
                    opStream.Write(requestFrame.Frame, 0, requestFrame.Frame.Length);
                    count = ReadFrame(opStream, buffer);
                    opClientHandle.Set();
                }
                else
                {
                    lock (_opLock)
                    {
                        scanStream.Write(requestFrame.Frame, 0, requestFrame.Frame.Length);
                        count = ReadFrame(scanStream, buffer);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reopens the gate so a failed request does not leave later ReadItem and WriteItem
                // calls waiting forever.
                opClientHandle.Set();
                error = "读取异常，" + ExceptionHelper.GetExceptionMessage(ex);
            }
            if (count > 0)
            {
                ModbusFrame_Receive_TCP recieveFrame = new ModbusFrame_Receive_TCP(buffer.Take(count).ToArray());
                if (string.IsNullOrWhiteSpace(recieveFrame.Error))
                {
                    item.OpTimeStamp = DateTime.Now;
                    // 线圈和离散输入按整字节回复，只取读取项的长度
                    var values = recieveFrame.BodyFrame.OpValue;
                    // E.g. when reading 10 coils, values after the tenth are dropped; register
                    // reads keep every value.
                    item.ItemValues = (item.RegisterCode == "0" || item.RegisterCode == "1" ? values.Take(item.ItemLength) : values).ToList();
                    return true;
                }
                // Error replies and empty replies both reach the error log below; only success
                // skips logging.
                error = recieveFrame.Error;
            }
            else
            {
                error = "读取反馈数据为空";
            }
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, error);

            return false;
        }

        /// <summary>
        /// Rejects an empty value list before touching the connection; otherwise it makes up to 10
        /// attempts, returns true on the first reply without an error, and logs the last error once
        /// all attempts fail.
        /// </summary>
        public override bool WriteItem(PLCItem item, out string error)
        {
            error = "";
            if (item.ItemValues.Count == 0)
            {
                error = $"{Name}写入{item.GetDisplayText()}值不能为空";
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, error);
                return false;
            }

            if (string.IsNullOrWhiteSpace(item.RegisterCode))
            {
                item.RegisterCode = IConfig.RegisterCode;
            }
            // Read codes are mapped to the matching writable area on a copy, so the item keeps its
            // code: coils ("0") and discrete inputs ("1") become "1"; input ("3") and holding ("4")
            // registers become "4".
            PLCItem writeItem = new PLCItem() { Address = item.Address, ItemLength = item.ItemLength, ItemValues = item.ItemValues, RegisterCode = item.RegisterCode };
            // Any code other than these four is passed through to the copy unchanged.
            switch (item.RegisterCode)
            {
                case "0":
                case "1":
                    writeItem.RegisterCode = "1";
                    break;

                case "3":
                case "4":
                    writeItem.RegisterCode = "4";
                    break;
            }
            //1 初始化客户端
            InitialOpClient();

            //2 写入数据
            int retry = 10;//重试次数
            // The frame is built once and resent unchanged on each retry.
            var requestFrame = new ModbusFrame_Send_TCP(writeItem, EnumHelper.PLCOpType.Write, IConfig.PLCUnitNum, 1);
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, "WriteItem：" + item.GetDisplayText());
            if (IConfig.IsSeperatedConnection)
            {
                do
                {
                    try
                    {
                        // This is the same gate as in ReadItem; ReceiveWriteResult opens it again
                        // once the reply has been read.
                        lock (opClientLock)
                        {
                            opClientHandle.WaitOne();
                            opClientHandle.Reset();
                        }
                        opStream.Write(requestFrame.Frame, 0, requestFrame.Frame.Length);
                        if (ReceiveWriteResult(out error))
                        {
                            item.OpTimeStamp = DateTime.Now;
                            return true;
                        }
                        // A reply with an error, or an empty reply, uses up one attempt; the
                        // connection is kept.
                        retry--;//读取失败，重试
                    }
                    catch (Exception ex)
                    {
                        opClientHandle.Set();
                        error = "发送异常：" + ExceptionHelper.GetExceptionMessage(ex);
                        if (retry > 0)
                        {
                            retry--;
                            // After an exception the op connection is dropped and rebuilt before
                            // the next attempt; if the reconnect itself throws, that exception
                            // leaves WriteItem.
                            opClient?.Close();
                            opClient = null;
                            InitialOpClient();
                        }
                    }
                } while (retry > 0);
            }
            else
            {
                do
                {
                    try
                    {
                        byte[] buffer = new byte[1024];
                        int count = 0;
                        lock (_opLock)
                        {
                            scanStream.Write(requestFrame.Frame, 0, requestFrame.Frame.Length);
                            count = ReadFrame(scanStream, buffer);
                        }
                        if (count > 0)
                        {
                            ModbusFrame_Receive_TCP recieveFrame = new ModbusFrame_Receive_TCP(buffer.Take(count).ToArray());
                            error = recieveFrame.Error;
                            if (string.IsNullOrWhiteSpace(error))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            error = $"{Name}写入反馈数据为空";
                        }
                    }
                    catch (Exception ex)
                    {
                        error = "发送异常：" + ExceptionHelper.GetExceptionMessage(ex);
                        // Waits 100 ms before retrying; the shared connection is not rebuilt here.
                        Task.Delay(100).Wait();
                    }
                    retry--;
                } while (retry > 0);
            }
            this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, error);
            return false;
        }

        /// <summary>
        /// Reads the reply to a write already sent on opStream. It opens the gate as soon as the
        /// read returns or throws, before parsing, so the next request can proceed. It returns true
        /// only for a non-empty reply without an error.
        /// </summary>
        private bool ReceiveWriteResult(out string error)
        {
            error = "";
            try
            {
                byte[] buffer = new byte[1024];
                var count = ReadFrame(opStream, buffer);
                opClientHandle.Set();
                if (count > 0)
                {
                    ModbusFrame_Receive_TCP recieveFrame = new ModbusFrame_Receive_TCP(buffer.Take(count).ToArray());
                    error = recieveFrame.Error;
                    return string.IsNullOrWhiteSpace(error);
                }
                else
                {
                    error = $"{Name}写入反馈数据为空";
                }
            }
            catch (Exception ex)
            {
                opClientHandle.Set();
                error = Name + "写入反馈异常：" + ExceptionHelper.GetExceptionMessage(ex);
            }
            return false;
        }

        /// <summary>
        /// Reads readLength bytes of text from holding registers, two bytes per register:
        /// readLength 5 reads 3 registers, and the len countdown stops after the fifth byte. With
        /// IsStringEncodingHighToLow, register 0x4142 gives "AB"; otherwise it gives "BA". Each
        /// byte becomes one char directly, and the result is trimmed, so leading and trailing
        /// spaces are lost.
        /// </summary>
        public override bool ReadString(int startAddress, int readLength, out string result)
        {
            result = "";
            PLCItem item = new PLCItem()
            {
                Address = startAddress,
                ItemLength = readLength / 2 + (readLength % 2),
                RegisterCode = "4",
            };
            // The error text from ReadItem is dropped here; ReadItem has already logged it.
            if (!ReadItem(item, out string error))
            {
                return false;
            }
            string temp = "";
            var len = readLength;
            if (IConfig.IsStringEncodingHighToLow)
            {
                item.ItemValues.ForEach(i =>
                {
                    if (--len >= 0)
                        temp += ((char)((byte)(i >> 8))).ToString();
                    if (--len >= 0)
                        temp += ((char)((byte)(i & 0xFF))).ToString();
                });
            }
            else
            {
                item.ItemValues.ForEach(i =>
                {
                    if (--len >= 0)
                        temp += ((char)((byte)(i & 0xFF))).ToString();
                    if (--len >= 0)
                        temp += ((char)((byte)(i >> 8))).ToString();
                });
            }
            result = temp.Trim();
            return true;
        }

        /// <summary>
        /// Packs two ASCII chars per register and writes them through WriteItem, padding an odd
        /// length with a space: "ABC" in high-to-low order gives 0x4142 and 0x4320. A null or empty
        /// string becomes two spaces, one register of 0x2020, so WriteItem's empty-list check is
        /// never hit.
        /// </summary>
        public override bool WriteString(int startAddress, string data, out string error)
        {
            error = "";
            PLCItem item = new PLCItem()
            {
                Address = startAddress,
            };

            if (string.IsNullOrEmpty(data))
            {
                data = $"  ";
            }
            for (int i = 0; i < data.Length; i += 2)
            {
                string nextChar = " ";
                if (i + 1 < data.Length)
                {
                    nextChar = data[i + 1].ToString();
                }

                if (IConfig.IsStringEncodingHighToLow)
                {
                    item.ItemValues.Add((ASCIIEncoding.ASCII.GetBytes(data[i].ToString())[0] << 8) + ASCIIEncoding.ASCII.GetBytes(nextChar)[0]);
                }
                else
                {
                    item.ItemValues.Add((ASCIIEncoding.ASCII.GetBytes(nextChar)[0] << 8) + ASCIIEncoding.ASCII.GetBytes(data[i].ToString())[0]);
                }
            }

            item.ItemLength = item.ItemValues.Count;//会自动转换为16位数据

            return WriteItem(item, out error);
        }

        #endregion 父类实现

        #region 重写父类方法

        /// <summary>
        /// IPAddress.Parse throws if PLCIpAddress is not an IP literal; host names are not
        /// resolved.
        /// </summary>
        protected override void Init()
        {
            //1  初始化监听IP和PORT
            plcEP = new IPEndPoint(IPAddress.Parse(IConfig.PLCIpAddress), IConfig.PLCPort);
        }

        /// <summary>
        /// The connections are opened before base.Start, so a connect failure throws before
        /// base.Start runs.
        /// </summary>
        protected override void Start()
        {
            if (IConfig.IsSeperatedConnection)
            {
                InitialOpClient();
            }
            InitialScanClient();
            base.Start();
        }

        /// <summary>
        /// Closes both connections and nulls the clients, so the next InitialTcpClient treats them
        /// as missing and reconnects. An exception while closing is logged, not rethrown, and the
        /// remaining closes are skipped.
        /// </summary>
        protected override void Stop()
        {
            try
            {
                scanStream?.Close();
                scanStream?.Dispose();
                scanClient?.Close();//会自动释放
                opStream?.Close();
                opStream?.Dispose();
                opClient?.Close();
                scanClient = null;
                opClient = null;
            }
            catch (Exception ex)
            {
                this.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, "关闭异常：" + ExceptionHelper.GetExceptionMessage(ex));
            }
        }

        #endregion 重写父类方法
    }
}
