/*
 * Listens on a configured local endpoint and serves any number of TCP clients, each keyed by its
 * remote endpoint string in the form ip:port. Accepting and reading run as chains of asynchronous
 * callbacks that queue the next step only while the device state is DSOpen or DSPause. Each
 * accepted client gets a TcpDataBind holding its buffer, decoder and partial message, plus a lock
 * object, a reply AutoResetEvent and a last-message slot in dictionaries shared with WriteAndRead.
 * A read shorter than the buffer ends a message, which is raised through OnDataReceived, stored,
 * signalled to waiters and checked against the enabled monitor sets. WriteAndRead sends to one,
 * several or all clients and can wait for each to answer, while Stop closes the clients, releases
 * waiters and stops the listener.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    /// TCP服务端基类
    /// 服务端是多客户端连接
    /// </summary>
    [DeviceAttribute("TcpListenerWrap", "TCP服务端基类", EnumHelper.DeviceAttributeType.Device)]//用于自动加载配置
    public class TcpListenerWrap : DeviceBase, IMonitor
    {
        /// <summary>
        /// 监听TCP连接请求的服务端
        /// </summary>
        private TcpListener _listener;

        /// <summary>
        /// 当前连接设备配置参数
        /// </summary>
        private TcpCommInitialConfigBase IConfig => InitialConfig as TcpCommInitialConfigBase;

        /// <summary>
        /// 连接IP地址锁对象
        /// </summary>
        private static object _connectIpLock = new object();

        /// <summary>
        /// 连接客户端字典
        /// </summary>
        public ConcurrentDictionary<string, TcpClient> ConnectClients = new ConcurrentDictionary<string, TcpClient>();

        /// <summary>
        /// 远程连接客户端锁
        /// </summary>
        private ConcurrentDictionary<string, object> _connectClinetLock = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// 客户端数据处理句柄
        /// </summary>
        private ConcurrentDictionary<string, AutoResetEvent> _clientDataHandles = new ConcurrentDictionary<string, AutoResetEvent>();

        /// <summary>
        /// 记录当前客户端接收数据
        /// </summary>
        private ConcurrentDictionary<string, string> _curReceiveData = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 接收到新数据
        /// </summary>
        public event Action<TcpClient, string> OnDataReceived;

        /// <summary>
        /// 连接IP地址更新变化
        /// </summary>
        public event Action<string, bool> OnClientConnectChanged;

        /// <summary>
        /// 初始化完成连接准备
        /// </summary>
        /// <returns></returns>
        private bool Initial(out string msg)
        {
            msg = "";
            // A blank address or a port of 0 fails with a message instead of throwing; Start turns
            // that message into ProcessException.
            if (string.IsNullOrWhiteSpace(IConfig.LocalIpAddress) || IConfig.LocalPort == 0)
            {
                msg = $"需要设置正确的监听IP地址和端口";
                return false;
            }
            // IPAddress.Parse accepts only a literal address, and a bind error is thrown by Start.
            // Either exception propagates out of Start instead of producing a false result.
            _listener = new TcpListener(IPAddress.Parse(IConfig.LocalIpAddress), IConfig.LocalPort);
            _listener.Start();
            // Only one accept is pending at a time, and each callback queues the next one in its
            // finally block.
            _listener.BeginAcceptTcpClient(OnAcceptTcpClient, null);
            return true;
        }

        /// <summary>
        /// 开始接收远程TCP连接
        /// </summary>
        /// <param name="ar"></param>
        private void OnAcceptTcpClient(IAsyncResult ar)
        {
            // Accepting goes on while the device is paused. After Stop no new accept is queued,
            // and the pending callback ends here without taking the client.
            if (!(CurrentState == EnumHelper.DeviceState.DSOpen || CurrentState == EnumHelper.DeviceState.DSPause)) return;
            try
            {
                // Throws once the listener has been stopped. The catch logs the error, and the
                // finally block queues no new accept unless the state is still open or paused.
                var client = _listener.EndAcceptTcpClient(ar);
                TcpDataBind bind;
                string remoteKey;
                // _connectIpLock is static, so registrations and removals are serialized across
                // every instance of this class, not only within this listener.
                lock (_connectIpLock)
                {
                    remoteKey = client.Client.RemoteEndPoint.ToString();
                    // The indexers overwrite any entry with the same key, so a client that
                    // reconnects from the same ip:port replaces the old client, lock and handle.
                    ConnectClients[remoteKey] = client;
                    _connectClinetLock[remoteKey] = new object();
                    _clientDataHandles[remoteKey] = new AutoResetEvent(false);
                    // The event runs while the lock is held. Its handlers therefore finish before
                    // the client's first read is queued, and they hold up other registrations and
                    // removals until they return.
                    OnClientConnectChanged?.Invoke(remoteKey, true);
                }
                bind = new TcpDataBind
                {
                    Client = client,
                    DataBuffer = new byte[IConfig.BufferLimit]
                };
                // The bind is the async state, so OnTcpReadData gets the client, buffer, decoder
                // and partial message without a lookup.
                client.GetStream().BeginRead(bind.DataBuffer, 0, IConfig.BufferLimit, OnTcpReadData, bind);
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}监听到{client.Client.RemoteEndPoint.ToString()}已连接，准备读取信息");
            }
            catch (Exception ex)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, ExceptionHelper.GetExceptionMessage(ex) ?? "");
            }
            finally
            {
                if (CurrentState == EnumHelper.DeviceState.DSOpen || CurrentState == EnumHelper.DeviceState.DSPause)
                {
                    _listener.BeginAcceptTcpClient(OnAcceptTcpClient, null);
                }
            }
        }

        private void OnTcpReadData(IAsyncResult ar)
        {
            // Reading goes on while the device is paused, so it still runs after Resume. Once the
            // device is closed, this returns without EndRead and without queueing another read,
            // so reading for that client stops.
            if (!(CurrentState == EnumHelper.DeviceState.DSOpen || CurrentState == EnumHelper.DeviceState.DSPause)) return;
            var state = ar.AsyncState;
            // Any other state object ends the callback at once.
            if (!(state is TcpDataBind bind)) return;
            int count = 0;
            // The endpoint string is the same key used at accept time, so it finds this client's
            // handle, lock and last message.
            var remoteDesc = bind.Client.Client.RemoteEndPoint.ToString() ?? "";
            try
            {
                var stream = bind.Client.GetStream();
                // EndRead returns 0 when the peer closes the connection. That result and an
                // EndRead exception both leave count at 0, which the finally block treats as a
                // disconnect.
                count = stream.EndRead(ar);
                if (count > 0)
                {
                    //接收到数据
                    // The client's decoder keeps a character split at the buffer's end for the next
                    // read, and flushes when a read ends the message.
                    var chars = new char[bind.DataDecoder.GetCharCount(bind.DataBuffer, 0, count, count < IConfig.BufferLimit)];
                    var currentData = new string(chars, 0, bind.DataDecoder.GetChars(bind.DataBuffer, 0, count, chars, 0, count < IConfig.BufferLimit));
                    // Each chunk is logged as it arrives, before the message is known to be
                    // complete.
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Detail, $"从远程{remoteDesc}接收数据，长度：{count} 数据信息：{currentData}");
                    bind.DataStrBuffer += currentData;
                    // Chunks are joined in DataStrBuffer until a read shorter than BufferLimit
                    // arrives. With BufferLimit 1024, reads of 1024 and 200 bytes give one
                    // 1224-byte message, while a message of exactly 1024 bytes waits for the next
                    // read.
                    if (count < IConfig.BufferLimit)
                    {
                        //完整数据
                        string recStr = bind.DataStrBuffer;
                        // Subscribers get the message before the buffer is cleared. The call runs
                        // inside the read callback, so a slow handler delays this client's next
                        // read.
                        OnDataReceived?.Invoke(bind.Client, recStr);
                        bind.DataStrBuffer = "";//清空数据缓存
                        // The message is stored before the handle is set, so a WriteAndRead woken
                        // by the handle finds it in _curReceiveData.
                        _curReceiveData[remoteDesc] = recStr;
                        // If the client's entries were removed meanwhile, for example by Stop,
                        // this indexer throws KeyNotFoundException, and the catch below logs it.
                        _clientDataHandles[remoteDesc].Set();
                        //检查并触发监控
                        if (IConfig.IsEnableMonitor)
                        {
                            IConfig.MonitorSetCollection.ForEach(ms =>
                            {
                                // Only enabled TcpMonitorSet entries are checked, with the same
                                // rules as the TCP client: a blank trigger matches every message,
                                // plain mode needs exact equality, and regular mode needs a regex
                                // match anywhere.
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
                                            if (tcpMs.TriggerStr == recStr)
                                            {
                                                isTrigger = true;
                                            }
                                        }
                                        else
                                        {
                                            isTrigger = Regex.IsMatch(recStr, tcpMs.TriggerStr);
                                        }
                                    }
                                    if (isTrigger)
                                    {
                                        // The message and the client's endpoint are recorded on
                                        // the set's operation config, which is created if missing,
                                        // before the monitor action runs.
                                        tcpMs.OpConfig ??= new OperationConfigBase();
                                        tcpMs.OpConfig.TriggerStr = recStr;
                                        tcpMs.OpConfig.TriggerSource = remoteDesc;
                                        (this as IMonitor).ExecuteMonitorInvoke(DateTime.Now, tcpMs.ExecuteDevice, this, tcpMs).ContinueWith(t =>
                                        {
                                            //判断是否要对远程反馈
                                            if (tcpMs.Response.IsReply)
                                            {
                                                // Runs after the monitor task finishes, whether it
                                                // succeeded or failed. It replies to the client
                                                // whose message triggered it; if that client has
                                                // closed, the write throws and the error is only
                                                // logged.
                                                try
                                                {
                                                    var replyBuffer = Encoding.UTF8.GetBytes(tcpMs.Response.DataStr);
                                                    bind.Client.GetStream().Write(replyBuffer, 0, replyBuffer.Length);
                                                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{Name}已向连接{remoteDesc}发送信息{tcpMs.Response.DataStr}");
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
                }
            }
            catch (Exception ex)
            {
                CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"接收远程{remoteDesc}数据异常，" + ExceptionHelper.GetExceptionMessage(ex));
            }
            finally
            {
                if (CurrentState == EnumHelper.DeviceState.DSOpen || CurrentState == EnumHelper.DeviceState.DSPause)
                {
                    //如果客户端连接存在，则继续接收数据；否则将客户端移除
                    try
                    {
                        // A read that returned data queues the next read on the same bind, even if
                        // processing that data threw.
                        if (count > 0)
                        {
                            bind.Client.GetStream().BeginRead(bind.DataBuffer, 0, bind.DataBuffer.Length, OnTcpReadData, bind);
                        }
                        else
                        {
                            // A count of 0 means the peer closed or EndRead failed, so all of the
                            // client's entries are dropped under the shared lock.
                            lock (_connectIpLock)
                            {
                                // The key check makes a second removal for the same endpoint do
                                // nothing.
                                if (ConnectClients.ContainsKey(remoteDesc))
                                {
                                    ConnectClients.TryRemove(remoteDesc, out _);
                                    _connectClinetLock.TryRemove(remoteDesc, out _);
                                    // The data goes first; setting the handle before removing it
                                    // wakes any WaitForReply still blocked on this client, so it
                                    // reports the removal without waiting until timeout.
                                    _curReceiveData.TryRemove(remoteDesc, out string _);
                                    _clientDataHandles[remoteDesc].Set();
                                    _clientDataHandles.TryRemove(remoteDesc, out _);
                                    // Subscribers are told of the disconnect with false while the
                                    // lock is still held.
                                    OnClientConnectChanged?.Invoke(remoteDesc, false);
                                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{Name}连接列表中移除{remoteDesc}");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // When BeginRead throws, no further read is queued for this client, and
                        // its dictionary entries stay as they are.
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"开始接收远程{remoteDesc}数据异常，{ExceptionHelper.GetExceptionMessage(ex)}");
                    }
                }
            }
        }

        /// <summary>
        /// 向指定(所有如果未指定IP地址)的TCP连接写入数据，并返回各TCP连接写读反馈
        /// </summary>
        /// <param name="writeData"></param>
        /// <param name="msg"></param>
        /// <param name="readData"></param>
        /// <param name="isWaitForReply"></param>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool WriteAndRead(string writeData, out string msg, out Dictionary<string, string> readData, bool isWaitForReply = false, string ipAddress = "", int port = 0)
        {
            // Returns true once every selected client has been written to and, when waiting is
            // requested, has answered within ReadTimeout. readData is filled only when waiting.
            bool flag = true;
            readData = new Dictionary<string, string>();
            msg = "";
            List<TcpClient> clients = new List<TcpClient>();
            List<string> ipList = new List<string>();
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                // With no address given, the data goes to every connected client; one snapshot
                // pairs each client with its key in the same order.
                ConnectClients.ToList().ForEach(u =>
                {
                    clients.Add(u.Value);
                    ipList.Add(u.Key);
                });
            }
            else
            {
                // With port 0 every connection from that address matches through the ip: prefix,
                // so a host with two open connections receives the data twice, once per
                // connection. With a port such as 5000, only the key ending in :5000 matches.
                if (port == 0)
                {
                    ConnectClients.ToList().ForEach(u =>
                    {
                        if (u.Key.StartsWith($"{ipAddress}:"))
                        {
                            clients.Add(u.Value);
                            ipList.Add(u.Key);
                        }
                    });
                }
                else
                {
                    ConnectClients.ToList().ForEach(u =>
                    {
                        if (u.Key == $"{ipAddress}:{port}")
                        {
                            clients.Add(u.Value);
                            ipList.Add(u.Key);
                        }
                    });
                }
            }
            // No match, including an empty dictionary, fails without writing. When no address was
            // given, msg shows only :0.
            if (clients.Count == 0)
            {
                msg = $"未能获取远程地址{ipAddress}:{port}的在线连接";
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, msg);
                flag = false;
            }
            else
            {
                try
                {
                    // The data is encoded once, and the same bytes go to every selected client.
                    byte[] writeBuffer = Encoding.UTF8.GetBytes(writeData);
                    //向多个连接写入数据
                    clients.ForEach(u =>
                    {
                        // An exception from any client, such as a closed socket or a key already
                        // gone from the lock dictionary, ends the loop. Later clients in the list
                        // get nothing, and the method returns false.
                        var remoteKey = u.Client.RemoteEndPoint.ToString();
                        // The per-client lock keeps two callers from interleaving their reset and
                        // write on the same client.
                        lock (_connectClinetLock[remoteKey])
                        {
                            // The reply handle is reset before the write, so an earlier message
                            // does not count as the reply to this one.
                            _clientDataHandles[remoteKey].Reset();
                            u.GetStream().Write(writeBuffer, 0, writeBuffer.Length);
                            LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{Name}已向连接{remoteKey}发送信息{writeData}");
                        }
                    });
                }
                catch (Exception ex)
                {
                    msg = ExceptionHelper.GetExceptionMessage(ex);
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"{Name}发送信息{writeData}异常，{msg}");
                    return false;
                }
                //如果不需要接收反馈数据，则直接返回
                if (isWaitForReply)
                {
                    //需要接收反馈数据，则等待，直到所有数据都接收反馈再返回
                    List<Task<string>> taskList = ipList.ConvertAll(u => WaitForReply(u));
                    // The waits run in parallel on pool threads, so the total time is about the
                    // longest single wait, at most ReadTimeout, not the sum of the waits.
                    Task.WaitAll(taskList.ToArray());
                    // Only non-empty results count as errors. They are joined with a full-width
                    // semicolon, and any one of them fails the whole call even if other clients
                    // answered.
                    msg = string.Join("；", taskList.Select(u => u.Result).Where(u => u != ""));
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{Name}读写反馈失败，" + msg);
                        return false;
                    }
                    // Replies come from _curReceiveData for the selected keys, so each value is
                    // that client's latest complete message.
                    readData = _curReceiveData.Where(u => ipList.Contains(u.Key)).ToDictionary(u => u.Key, u => u.Value);
                }
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Yields an empty string on a reply and an error text otherwise. The blocking wait runs on
        /// a pool thread so that several clients can be waited on together.
        /// </summary>
        private Task<string> WaitForReply(string remoteIp)
        {
            return Task.Run<string>(() =>
            {
                // A key that is already gone, for example after a disconnect before the wait
                // starts, fails at once without waiting.
                if (_clientDataHandles.ContainsKey(remoteIp))
                {
                    // An AutoResetEvent lets one wait through for each Set. Because the handle was
                    // reset before the write, only a message completed after that reset, or a
                    // removal, wakes this wait.
                    if (_clientDataHandles[remoteIp].WaitOne(IConfig.ReadTimeout))
                    {
                        // A client removed while this waits wakes it too, with no reply.
                        return _curReceiveData.ContainsKey(remoteIp) ? "" : $"远程连接{remoteIp}已被移除";
                    }
                    else
                    {
                        return $"远程连接{remoteIp}读取数据超时";
                    }
                }
                else
                {
                    return $"远程连接{remoteIp}已被移除";
                }
            });
        }

        /// <summary>
        /// Clears clients, reply handles and last messages before a start; the per-client lock
        /// dictionary is cleared by Stop instead.
        /// </summary>
        protected override void Init()
        {
            ConnectClients.Clear();
            _clientDataHandles.Clear();
            _curReceiveData.Clear();
        }

        /// <summary>
        /// Left empty, and the accept and read callbacks accept DSPause, so while paused clients
        /// keep connecting and messages keep triggering monitors.
        /// </summary>
        protected override void Pause()
        {

        }

        protected override void Resume()
        {

        }

        protected override void Start()
        {
            // A false result becomes ProcessException carrying the message from Initial.
            if (!Initial(out string msg))
            {
                throw new ProcessException($"{Name}连接初始化异常，{msg}", null);
            }
        }

        protected override void Stop()
        {
            // Clients are closed from a snapshot of the values, and each close ends that client's
            // pending read callback.
            ConnectClients.Values.ToList().ForEach(u => u.Close());
            ConnectClients.Clear();
            _connectClinetLock.Clear();
            // Waiting callers are released before the handles are removed. The data is cleared
            // first, so they report the removal rather than success.
            _curReceiveData.Clear();
            _clientDataHandles.Values.ToList().ForEach(u => u.Set());
            _clientDataHandles.Clear();
            // The listener is stopped last; any pending accept callback then sees the non-Run
            // state or fails inside its try block. It is null when Start failed before creating it.
            _listener?.Stop();
        }

        /// <summary>
        /// Monitor, ResetAlarm and OnMethodInvoked are empty in this class; the monitor checks run
        /// in the read callback instead.
        /// </summary>
        public void Monitor()
        {

        }

        public void ResetAlarm()
        {

        }


        public void OnMethodInvoked(IMonitorSet monitorSet)
        {
        }

    }
}
