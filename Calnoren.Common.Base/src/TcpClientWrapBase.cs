/*
 * Connects as a TCP client to one configured remote endpoint and turns the incoming bytes into
 * UTF-8 text messages. Start builds a TcpClient and begins an asynchronous connect. Its callback,
 * OnConnected, opens the stream and starts the OnDataRead loop, where each read queues the next
 * until the peer closes or a read fails. A read shorter than the buffer ends a message: the
 * message is raised through OnDataReceived, checked against the enabled TCP monitor sets, and
 * releases a WriteAndRead caller waiting for a reply. Client, Stream, _dataStr and the reply
 * handle are shared by the callbacks, WriteAndRead and Stop, and each callback carries the client
 * it was started for so callbacks of a replaced client stop early.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// TCP客户端基类
    /// </summary>
    [DeviceAttribute("TcpClientWrap", "TCP客户端基类", EnumHelper.DeviceAttributeType.Device)]//用于自动加载配置
    public class TcpClientWrapBase : DeviceBase, IMonitor
    {
        /// <summary>
        /// TCP客户端
        /// </summary>
        protected TcpClient Client;

        /// <summary>
        /// 网络流
        /// </summary>
        protected NetworkStream Stream;

        /// <summary>
        /// 写入和读取数据的等待句柄
        /// </summary>
        private ManualResetEvent _writeReplayHandle = new ManualResetEvent(false);

        /// <summary>
        /// 当前连接设备配置参数
        /// </summary>
        private TcpClientInitialConfig IConfig => InitialConfig as TcpClientInitialConfig;

        /// <summary>
        /// 数据缓存
        /// </summary>
        private byte[] _dataBuffer;

        /// <summary>
        /// 处理用网络流接收数据的字符串
        /// </summary>
        private string _dataStr = "";

        /// <summary>
        /// The last read ended a message
        /// </summary>
        private bool _isDataComplete = true;

        /// <summary>
        /// Keeps the bytes of a character split between two reads until the next read completes it
        /// </summary>
        private readonly Decoder _dataDecoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// 有新的数据接收
        /// </summary>
        public event Action<string> OnDataReceived;

        /// <summary>
        /// 重载设备恢复方法
        /// </summary>
        protected override void Resume()
        {

        }

        /// <summary>
        /// 重载设备暂停方法
        /// </summary>
        protected override void Pause()
        {

        }

        /// <summary>
        /// Runs before Start. It rejects a blank remote address or a zero port by logging and
        /// throwing ProcessException. Otherwise it sizes the receive buffer to BufferLimit, the
        /// same length that later decides where a message ends.
        /// </summary>
        protected override void Init()
        {
            //判断远程IP地址和端口是否设置正确
            if (string.IsNullOrWhiteSpace(IConfig.RemoteIpAddress) || IConfig.RemotePort == 0)
            {
                string errInfo = $"{Name}客户端未指定远程IP地址或端口";
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, errInfo);
                throw new ProcessException(errInfo, null);
            }
            _dataBuffer = new byte[IConfig.BufferLimit];
        }
        protected override void Start()
        {
            InitialClient();
            // IPAddress.Parse accepts only a literal address, so a host name here throws
            // FormatException out of Start. The client itself is the async state, so OnConnected
            // can tell whether it still belongs to the current Client.
            Client.BeginConnect(IPAddress.Parse(IConfig.RemoteIpAddress), IConfig.RemotePort, OnConnected, Client);
            LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}开始连接远程{IConfig.RemoteIpAddress}:{IConfig.RemotePort}");
        }

        /// <summary>
        /// 初始化用于连接远程服务端的TcpClient实例
        /// </summary>
        private void InitialClient()
        {
            //判断是否需要固定本地连接IP地址及端口
            if (!string.IsNullOrWhiteSpace(IConfig.LocalIpAddress) && IConfig.LocalPort > 0)
            {
                // A fixed local endpoint is bound only when the local address is set and the port
                // is positive; otherwise the system chooses them when connecting.
                Client = new TcpClient(new IPEndPoint(IPAddress.Parse(IConfig.LocalIpAddress), IConfig.LocalPort));
            }
            else
            {
                Client = new TcpClient();
            }
            // Disabling Nagle's algorithm sends each small write at once instead of holding it to
            // be combined with later data.
            Client.NoDelay = true;
            //TcpClient和Socket均禁用延迟发送
            Client.Client.NoDelay = true;
        }

        /// <summary>
        /// 连接远程端口的回调
        /// </summary>
        /// <param name="ar"></param>
        private void OnConnected(IAsyncResult ar)
        {
            //监控到设备停机时，不再监听远程连接状态
            if (CurrentState == EnumHelper.DeviceState.DSClose) return;
            // The connect of a client that a later start has replaced ends here.
            if (ar.AsyncState != Client) return;
            string remoteDesc = $"{IConfig.RemoteIpAddress}:{IConfig.RemotePort}";
            // Connected is true only after a successful connect, so EndConnect is called on the
            // success path alone and a failed attempt goes to the else branch.
            if (Client?.Connected ?? false)
            {
                Client.EndConnect(ar);
                Stream = Client.GetStream();
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}连接远程{remoteDesc}成功");
                //开始读取数据
                Stream.BeginRead(_dataBuffer, 0, _dataBuffer.Length, OnDataRead, Client);
                // The state becomes DSOpen only after the first read has been queued.
                CurrentState = EnumHelper.DeviceState.DSOpen;
            }
            else
            {
                //监控到设备停机时，不再监听远程连接状态
                if (CurrentState == EnumHelper.DeviceState.DSClose) return;
                //客户端没有连接成功
                CurrentState = EnumHelper.DeviceState.DSExcept;
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}连接远程{remoteDesc}失败{(IConfig.IsKeepAlive ? "，稍后再尝试" : "")}");
                if (IConfig.IsKeepAlive)
                {
                    // Blocks this callback thread for 3000 ms before retrying. An unreachable
                    // server is therefore retried about every three seconds plus the time of each
                    // attempt, until a connect succeeds or the device is closed.
                    Task.Delay(3000).Wait();
                    // Checked again because the device may have been closed during the wait.
                    if (CurrentState == EnumHelper.DeviceState.DSClose) return;
                    // A socket whose connect failed cannot connect again, so the retry builds a new
                    // client, as the reconnect after a dropped link does.
                    InitialClient();
                    Client.BeginConnect(IPAddress.Parse(IConfig.RemoteIpAddress), IConfig.RemotePort, OnConnected, Client);
                }
            }
        }

        /// <summary>
        /// 读取远程端口发送的数据
        /// </summary>
        /// <param name="ar"></param>
        private void OnDataRead(IAsyncResult ar)
        {
            // A read of a client that a later start has replaced ends here, and Stop closes it.
            if (ar.AsyncState != Client) return;
            string remoteDesc = $"{IConfig.RemoteIpAddress}:{IConfig.RemotePort}";

            int count = 0;
            // A failing EndRead leaves count at 0, so after logging it is handled like the peer
            // closing the link. In the closed state it returns without logging.
            try
            {
                count = Stream.EndRead(ar);
            }
            catch (Exception e)
            {
                if (CurrentState == EnumHelper.DeviceState.DSClose) return;
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}接收远程{remoteDesc}数据时异常，{ExceptionHelper.GetExceptionMessage(e)}");
            }

            if (count == 0)
            {
                // The stream is dropped before the closed-state check, so WriteAndRead and the
                // reply code see a null Stream and report the link as broken.
                Stream?.Dispose();
                Stream = null;
                if (CurrentState == EnumHelper.DeviceState.DSClose) return;
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}和远程{remoteDesc}连接中断");
                CurrentState = EnumHelper.DeviceState.DSExcept;
                //判断是否需要重新连接远程
                if (IConfig.IsKeepAlive)
                {
                    // A dropped link is reconnected at once with a fresh client, without the
                    // three-second delay. Later failures of that connect go through OnConnected's
                    // delayed retry.
                    InitialClient();
                    Client.BeginConnect(IPAddress.Parse(IConfig.RemoteIpAddress), IConfig.RemotePort, OnConnected, Client);
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}再次开始连接远程{remoteDesc}");
                }
            }
            else
            {
                // Copies only the bytes this read filled, for example 300 bytes of a 1024-byte
                // buffer.
                byte[] currentBuffer = _dataBuffer.Take(count).ToArray();
                // The decoder keeps a character split at the buffer's end for the next read, and
                // flushes when a read ends the message.
                var chars = new char[_dataDecoder.GetCharCount(currentBuffer, 0, count, count < IConfig.BufferLimit)];
                string currentData = new string(chars, 0, _dataDecoder.GetChars(currentBuffer, 0, count, chars, 0, count < IConfig.BufferLimit));
                // A read shorter than the buffer is taken as the end of a message, and the read
                // after it starts a new one. For example, with BufferLimit 1024, reads of 1024
                // and then 300 bytes make one 1324-byte string. A message of exactly 1024 bytes
                // waits for the next read.
                if (_isDataComplete)
                {
                    //完整的数据
                    _dataStr = "";
                }
                _dataStr += currentData;
                // Remembers whether this read ended the message, so the next read knows whether to
                // start a new string.
                _isDataComplete = count < IConfig.BufferLimit;
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{Name}从远程{remoteDesc}获取数据长度{count}，数据信息：{currentData}");
                if (count<IConfig.BufferLimit)
                {
                    // Wakes a WriteAndRead waiting for a reply, which then takes _dataStr, the
                    // whole message just completed.
                    _writeReplayHandle.Set();
                    //检查并触发监控
                    OnDataReceived?.Invoke(_dataStr);
                    if (IConfig.IsEnableMonitor)
                    {
                        IConfig.MonitorSetCollection.ForEach(ms =>
                        {
                            // Only TcpMonitorSet entries with IsEnable set are checked; other
                            // monitor sets are skipped.
                            if (ms is TcpMonitorSet tcpMs && tcpMs.IsEnable)
                            {
                                bool isTrigger = false;
                                //如果没有设置触发时，每次从远程接收完成数据后触发
                                if (string.IsNullOrWhiteSpace(tcpMs.TriggerStr))
                                {
                                    isTrigger = true;
                                }
                                else
                                {
                                    if (!tcpMs.IsRegularMode)
                                    {
                                        // An exact, case-sensitive comparison with the whole
                                        // message.
                                        if (tcpMs.TriggerStr == _dataStr)
                                        {
                                            isTrigger = true;
                                        }
                                    }
                                    else
                                    {
                                        // Regex.IsMatch succeeds when the pattern matches anywhere
                                        // in the message, unless the pattern itself is anchored.
                                        isTrigger = Regex.IsMatch(_dataStr, tcpMs.TriggerStr);
                                    }
                                }
                                if (isTrigger)
                                {
                                    // The message and the remote endpoint are stored on the set's
                                    // operation config, which is created if missing, before the
                                    // monitor action runs.
                                    tcpMs.OpConfig ??= new OperationConfigBase();
                                    tcpMs.OpConfig.TriggerStr = _dataStr;
                                    tcpMs.OpConfig.TriggerSource = remoteDesc;
                                    (this as IMonitor).ExecuteMonitorInvoke(DateTime.Now, tcpMs.ExecuteDevice, this, tcpMs).ContinueWith(t =>
                                      {
                                          //判断是否要对远程反馈
                                          if (tcpMs.Response.IsReply)
                                          {
                                              // The continuation runs once the monitor task
                                              // finishes, whether it succeeded or failed. It
                                              // writes the configured reply as UTF-8 to whatever
                                              // Stream holds at that moment, which after a
                                              // reconnect is the new connection's stream.
                                              try
                                              {
                                                  if (Stream == null)
                                                  {
                                                      LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}和远程{remoteDesc}连接已中断");
                                                  }
                                                  else
                                                  {
                                                      var replyBuffer = Encoding.UTF8.GetBytes(tcpMs.Response.DataStr);
                                                      Stream.Write(replyBuffer, 0, replyBuffer.Length);
                                                  }
                                              }
                                              catch (Exception ex)
                                              {
                                                  LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{remoteDesc}执行后反馈信息异常：{ExceptionHelper.GetExceptionMessage(ex)}");
                                              }
                                          }
                                      });
                                }
                            }
                        });
                    }
                }
                // Queues the next read with the same buffer and client state. The buffer can be
                // reused because its bytes were already copied and decoded above.
                if (Stream == null)
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}和远程{remoteDesc}连接中断，无法继续监听");
                }
                else
                {
                    Stream.BeginRead(_dataBuffer, 0, _dataBuffer.Length, OnDataRead, Client);
                }
            }
        }

        /// <summary>
        /// 向远程服务端发送数据并获取反馈
        /// </summary>
        /// <param name="data">待发送数据</param>
        /// <param name="error">错误信息</param>
        /// <param name="reply">反馈信息</param>
        /// <param name="isWaitForReply">是否需要接收反馈信息</param>
        /// <returns></returns>
        public bool WriteAndRead(string data, out string error, out string reply, bool isWaitForReply = false)
        {
            error = "";
            reply = "";
            string remoteDesc = $"{IConfig.RemoteIpAddress}:{IConfig.RemotePort}";
            // A null Stream means no connection has opened yet or the last one dropped, so the
            // call fails without writing.
            if (Stream == null)
            {
                error = $"{Name}和远程{remoteDesc}连接已中断";
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, error);
                return false;
            }
            try
            {
                // Reset before the write, so a message that completed earlier cannot pass for the
                // reply.
                _writeReplayHandle.Reset();
                var writeBuffer = Encoding.UTF8.GetBytes(data);
                Stream.Write(writeBuffer, 0, writeBuffer.Length);
                // Logs the bytes as comma-separated hex; for example "AB" is logged as 41,42.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{Name}向远程{remoteDesc}写入{data}，数据字节{string.Join(",", writeBuffer.Select(u => u.ToString("X2")))}");
                if (!isWaitForReply)
                {
                    return true;
                }
                else
                {
                    // Blocks the caller for up to ReadTimeout. Any message that completes in that
                    // time counts as the reply, including one the remote sent on its own.
                    if (_writeReplayHandle.WaitOne(IConfig.ReadTimeout))
                    {
                        reply = _dataStr;
                        return true;
                    }
                    else
                    {
                        error = $"{Name}从远程{remoteDesc}获取反馈超时";
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, error);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any write exception, such as one on a closed stream, becomes a false result with
                // its text in error.
                error = $"{Name}向远程{remoteDesc}执行写读发生异常：{ExceptionHelper.GetExceptionMessage(ex)}";
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, error);
                return false;
            }
        }

        /// <summary>
        /// Returns at once, and a pool task does the closing after 200 ms.
        /// </summary>
        protected override void Stop()
        {
            // The stream and client of this run are taken now, so a start within the delay
            // keeps the client and stream it creates.
            var stream = Stream;
            var client = Client;
            Task.Run(() =>
            {
                Task.Delay(200).Wait();
                // Closing the stream ends the pending read. If the device is closed by then, its
                // callback stops at the client check or at a DSClose check, without reconnecting.
                stream?.Close();
                client?.Close();
                Interlocked.CompareExchange(ref Client, null, client);
            });
        }


        public void Monitor()
        {

        }

        /// <summary>
        /// Virtual and empty, so a derived device can supply its own alarm reset.
        /// </summary>
        public virtual void ResetAlarm()
        {
        }

        public void OnMethodInvoked(IMonitorSet monitorSet)
        {

        }
    }
}
