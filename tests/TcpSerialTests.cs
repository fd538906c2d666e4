/*
 * Tests the TCP client, TCP server, serial port and motion card devices end to end over real
 * loopback sockets. NewProcess builds and initializes a station process from an IO card config
 * plus a TCP config. The tests then drive state changes and WriteAndRead calls, and check what the
 * peer socket sees. Monitor sets tie incoming text to an output operation on the IO card, whose
 * lines are checked through AdlinkIOTests.Line. Write pauses 100 ms after each send, and Read
 * returns whatever one socket read yields.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    public class TcpSerialTests
    {
        [Fact]
        public void TcpClientRetriesWritesReadsAndAnswersMonitorSetsThroughTheExecutingDevice()
        {
            int port = PlcServer.FreePort();
            var card = CardConfig();
            // BufferLimit 8 makes the later 13-byte message span more than one read, and
            // ReadTimeout 1000 bounds the unanswered wait for "x".
            var process = NewProcess(card, new TcpClientInitialConfig
            {
                RemoteIpAddress = "127.0.0.1", RemotePort = port, ReadTimeout = 1000, BufferLimit = 8, IsEnableMonitor = true, IsEnabled = true,
                MonitorSetCollection =
                {
                    new TcpMonitorSet { TriggerStr = "go", ExecuteDevice = card.Id, OpConfig = Output(1) },
                    new TcpMonitorSet { TriggerStr = @"^scan:\d+$", IsRegularMode = true, ExecuteDevice = card.Id, OpConfig = Output(2) },
                    new TcpMonitorSet { TriggerStr = "going", ExecuteDevice = card.Id, IsEnable = false, OpConfig = Output(3) },
                },
            });
            var client = process.DeviceCollection.OfType<TcpClientWrapBase>().Single();
            var received = new List<string>();
            // Received text is collected under a lock so the whole sequence can be compared later.
            client.OnDataReceived += s => { lock (received) received.Add(s); };

            // nobody listens yet: the connect fails and is tried again
            process.Open();
            // The listener is started only after DSExcept is seen, so reaching DSOpen afterwards
            // proves that the connect was retried.
            Assert.True(WaitFor(() => client.CurrentState == DeviceState.DSExcept));
            var peer = new TcpListener(IPAddress.Loopback, port);
            peer.Start();
            var remote = Accept(peer);
            Assert.True(WaitFor(() => client.CurrentState == DeviceState.DSOpen));

            // write only, then write and wait for the answer
            Assert.True(client.WriteAndRead("a", out _, out _));
            Assert.Equal("a", Read(remote));
            // The task is started before the call so that the reply "b" arrives while the client
            // is waiting.
            var answer = Task.Run(() => { Read(remote); Write(remote, "b"); });
            Assert.True(client.WriteAndRead("q", out _, out string reply, true));
            Assert.Equal("b", reply);
            // Nobody answers "x", so the wait ends after ReadTimeout with false and an error
            // containing 超时, yet the text still reached the peer.
            Assert.False(client.WriteAndRead("x", out string error, out _, true));
            Assert.Contains("超时", error);
            Assert.Equal("x", Read(remote));

            // exact and pattern triggers run their op config on the executing card (an output each) and send its answer
            Write(remote, "going");
            Write(remote, "scan:x");
            Write(remote, "go");
            // Read takes everything buffered after the three writes, so a single answer shows that
            // neither "going" (only the disabled set matches it) nor "scan:x" (fails the pattern)
            // produced one.
            Assert.Equal("1 | NA", Read(remote));
            var io = process.DeviceCollection.OfType<IODeviceBase>().Single();
            // The output set by the op config is looped back to the input of the same number, so
            // the line turning on shows the operation ran.
            Assert.True(WaitFor(() => AdlinkIOTests.Line(io, 1)));
            Assert.False(AdlinkIOTests.Line(io, 2));
            Write(remote, "scan:12");
            Assert.Equal("1 | NA", Read(remote));
            Assert.True(WaitFor(() => AdlinkIOTests.Line(io, 2)));
            Assert.False(AdlinkIOTests.Line(io, 3));
            // The reply "b" to WriteAndRead also raises OnDataReceived, while answers the client
            // sends are not recorded.
            Assert.Equal("b,going,scan:x,go,scan:12", string.Join(",", received));
            // a message longer than the buffer arrives whole, with a character split between reads
            Write(remote, "0123456中9AB");
            Assert.Equal("0123456中9AB", received.Last());

            // stopped and started again at once, the client keeps its new connection
            client.StateChange(DeviceState.DSClose);
            client.StateChange(DeviceState.DSInit);
            client.StateChange(DeviceState.DSOpen);
            var again = Accept(peer);
            Thread.Sleep(500);
            Assert.Equal(DeviceState.DSOpen, client.CurrentState);
            Assert.True(client.WriteAndRead("c", out _, out _));
            Assert.Equal("c", Read(again));

            // a dropped link is connected again
            again.Close();
            // Closing the accepted socket drops the link, and a second accept within 10 s proves
            // the client connected again.
            Accept(peer).Close();
            process.Close();
            peer.Stop();
        }

        [Fact]
        public void TcpServerTracksClientsAnswersTheSenderAndWaitsForFreshReplies()
        {
            int port = PlcServer.FreePort();
            var card = CardConfig();
            // A plain TcpCommInitialConfigBase resolves to TcpListenerWrap, as the table in the
            // third test asserts.
            var process = NewProcess(card, new TcpCommInitialConfigBase
            {
                LocalIpAddress = "127.0.0.1", LocalPort = port, ReadTimeout = 3000, BufferLimit = 8, IsEnableMonitor = true, IsEnabled = true,
                MonitorSetCollection = { new TcpMonitorSet { TriggerStr = "^ping", IsRegularMode = true, ExecuteDevice = card.Id, OpConfig = Output(1) } },
            });
            var server = process.DeviceCollection.OfType<TcpListenerWrap>().Single();
            var events = new List<string>();
            // Events are recorded as endpoint plus flag, for example the client's "ip:port"
            // followed by "True".
            server.OnClientConnectChanged += (key, on) => { lock (events) events.Add(key + on); };
            var received = new List<string>();
            server.OnDataReceived += (c, s) => { lock (received) received.Add(s); };
            process.Open();

            var c1 = new TcpClient("127.0.0.1", port);
            var c2 = new TcpClient("127.0.0.1", port);
            // The server keys clients and replies by the client's endpoint, which is the client's
            // own local endpoint.
            string k1 = c1.Client.LocalEndPoint.ToString(), k2 = c2.Client.LocalEndPoint.ToString();
            Assert.True(WaitFor(() => server.ConnectClients.Count == 2));

            // the answer goes to the sender only
            Write(c1, "ping1");
            // c2's next read returns "all", which shows it received no answer to c1's trigger.
            Assert.Equal("1 | NA", Read(c1));
            // With no client address the write goes to every connected client.
            Assert.True(server.WriteAndRead("all", out _, out _));
            Assert.Equal("all", Read(c1));
            Assert.Equal("all", Read(c2));

            // waiting for one client's reply takes its answer to this write, not its earlier message
            var answer = Task.Run(() => { Read(c1); Thread.Sleep(200); Write(c1, "me1"); });
            var c1Port = ((IPEndPoint)c1.Client.LocalEndPoint).Port;
            // The address and port select c1 alone as the target of the write and the wait.
            Assert.True(server.WriteAndRead("who", out _, out var replies, true, "127.0.0.1", c1Port));
            Assert.Equal("me1", replies[k1]);
            // Writes from the server add nothing, so the receive list holds only "ping1" and the
            // reply.
            Assert.Equal("ping1,me1", string.Join(",", received));
            // both clients answer in time: the call succeeds with each answer
            var answers = new[] { (c1, "r1"), (c2, "r2") }.Select(a => Task.Run(() => { Read(a.Item1); Write(a.Item1, a.Item2); })).ToList();
            Assert.True(server.WriteAndRead("all?", out _, out var both, true));
            // Replies come back as a dictionary keyed by each client's endpoint.
            Assert.Equal(("r1", "r2"), (both[k1], both[k2]));
            // a message longer than the buffer arrives whole, with a character split between reads
            Write(c2, "0123456中9AB");
            Assert.Equal("0123456中9AB", received.Last());

            // a client that leaves instead of answering fails the wait
            var leaving = Task.Run(() => { Read(c2); c2.Close(); });
            // c2 reads the write and then closes instead of answering.
            Assert.False(server.WriteAndRead("bye", out _, out _, true, "127.0.0.1", ((IPEndPoint)c2.Client.LocalEndPoint).Port));
            Assert.True(WaitFor(() => events.Contains(k2 + "False")));
            // Order matters: both connects come first, then c2 leaving, and c1 is never reported
            // as gone.
            Assert.Equal($"{k1}True,{k2}True,{k2}False", string.Join(",", events));

            // what comes while the server is paused is taken, and after resuming it still accepts and answers
            server.StateChange(DeviceState.DSPause);
            var c3 = new TcpClient("127.0.0.1", port);
            Write(c1, "paused");
            server.StateChange(DeviceState.DSOpen);
            var c4 = new TcpClient("127.0.0.1", port);
            // Three clients means c1, c3 (connected while paused) and c4, with c2 already gone.
            Assert.True(WaitFor(() => server.ConnectClients.Count == 3));
            Write(c1, "ping2");
            // "paused" matches no trigger, so the single answer belongs to "ping2".
            Assert.Equal("1 | NA", Read(c1));
            process.Close();
            c1.Close();
        }

        [Fact]
        public void ConcreteDevicesComeFromTheirConfigsAndASerialPortThatCannotOpenFails()
        {
            // Each row maps a config code to its initial config type, its device type and its
            // operation config type.
            foreach (var (code, device, initial, operation) in new[]
            {
                ("TcpClientWrap", typeof(TcpClientWrapBase), typeof(TcpClientInitialConfig), typeof(OperationConfigBase)),
                ("TcpListenerWrap", typeof(TcpListenerWrap), typeof(TcpCommInitialConfigBase), typeof(OperationConfigBase)),
                ("SerialPortComm", typeof(SerialPortCommBase), typeof(SerialPortInitialConfig), typeof(SerialPortOperationConfig)),
                ("ModbusASCIIComm", typeof(ModbusASCIICommBase), typeof(ModbusASCIIInitialConfigBase), typeof(ModbusASCIIOperationConfigBase)),
                ("HalconTool", typeof(HalconAlgorithemTool), typeof(HalconAlgorithemToolInitialConfig), typeof(HalconAlgorithemToolOperationConfig)),
            })
            {
                var config = ConfigFactory.GetInitialConfig(code);
                Assert.IsType(initial, config);
                // The device is resolved from the config's DriverType, so each config names its
                // own driver.
                Assert.IsType(device, DeviceFactory.GetDeviceInstanceByTypeName(config.DriverType));
                Assert.IsType(operation, ConfigFactory.GetOperationConfig(code));
            }

            // Mono's SerialPort cannot open a pseudo-terminal, so only the failing open is tried here
            var serial = DeviceFactory.GetDeviceInstanceByTypeName("SerialPortComm");
            // The port path does not exist, so the open must fail.
            serial.InitialConfig = new SerialPortInitialConfig { Port = "/dev/calnoren-none" };
            serial.StateChange(DeviceState.DSInit);
            serial.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSExcept, serial.CurrentState);
            // Run refuses work when the device is not open and returns -1.
            Assert.Equal(-1, ((DeviceBase)serial).Run(new SerialPortOperationConfig { WriteData = "a" }).Result);
        }

        [Fact]
        public void MotionCardRunsStepsOnlyWhileOpenRepeatsAMovePausedAtOnceAndPollsCalmly()
        {
            // Axis 0 pauses immediately, and IO is polled every 50 ms.
            var card = new Card
            {
                InitialConfig = new MotionCardInitialConfigBase
                {
                    IsEnableMonitor = true, MonitorInterval = 50,
                    AxisSettings = { new AxisSetting { AxisIndex = 0, IsAxisEnabled = true, IsImmediatePause = true } },
                }
            };
            var step = new MotionCardOperationSet { MovingOps = { new MovingOption { AxisIndexes = { 0 }, Destinations = { 100 } } } };
            // nothing runs before the card is open, and a config it does not know fails
            Assert.Equal(-1, card.Run(step).Result);
            Assert.Equal(-1, card.Run(new OperationConfigBase()).Result);
            // Moves at 0 shows that neither refused run reached the axis.
            Assert.Equal(0, card.Moves);

            card.StateChange(DeviceState.DSInit);
            card.StateChange(DeviceState.DSOpen);
            // empty IO reads wait the poll interval
            Thread.Sleep(500);
            // 500 ms at a 50 ms interval gives about 10 reads; the range allows slack but rejects
            // a loop that does not wait.
            Assert.InRange(card.Reads, 1, 20);

            // a pause during the move stops it; resuming runs the move again
            var run = Task.Run(() => card.Run(step));
            Assert.True(WaitFor(() => card.Moves == 1));
            card.StateChange(DeviceState.DSPause);
            // With the gate released while paused, Moves staying at 1 shows the move is not
            // repeated until the card is open again.
            card.Gate.Set();
            Thread.Sleep(200);
            Assert.Equal(1, card.Moves);
            card.StateChange(DeviceState.DSOpen);
            Assert.True(run.Wait(5000));
            Assert.Equal(1, run.Result.Result);
            // The second move returns at once because Gate stays set.
            Assert.Equal(2, card.Moves);
            // the position check judges the axis (at 0) against the limits as they are now
            var check = new AxisLimit { AxisIndex = 0, LimitMin = -10, LimitMax = 10 };
            step.AxisPositionCheckCollection.Add(check);
            Assert.Equal(1, card.Run(step).Result);
            // The check object is changed after being added; with LimitMin 5 the axis at 0 is out
            // of range, so the run fails.
            check.LimitMin = 5;
            Assert.Equal(-1, card.Run(step).Result);
            card.StateChange(DeviceState.DSClose);
        }

        /// <summary>
        /// 工站流程：由配置创建并初始化设备，连接监听与调用设备
        /// </summary>
        private static StationProcess NewProcess(params IInitialConfig[] configs)
        {
            // Logging is turned off in the process config.
            var process = new StationProcess("T") { IConfig = new StationProcessConfig { IsLogEnabled = false } };
            ((StationProcessConfig)process.IConfig).DeviceConfigs.AddRange(configs);
            // off the test's context: xunit would wait for the auto-delete loop (async void) to end after Close
            Task.Run(process.InitialProcess).Wait();
            return process;
        }

        /// <summary>
        /// 调用设备：凌华IO板卡，板卡替身的输出线接回同号输入线
        /// </summary>
        private static IInitialConfig CardConfig()
        {
            var card = (IOInitialConfigBase)ConfigFactory.GetInitialConfig("AdlinkIO");
            (card.DriverType, card.IsEnabled, card.IsOutputReversed) = ("AdlinkIO", true, false);
            return card;
        }

        /// <summary>
        /// Builds an op config that sets the single output line index to on.
        /// </summary>
        private static IOOperationConfigBase Output(int index) => new IOOperationConfigBase { IOOutputCollection = { AdlinkIOTests.Item(index, true) } };

        private static TcpClient Accept(TcpListener listener)
        {
            // Waits up to 10 s for a connection and fails the test otherwise.
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000));
            return accept.Result;
        }

        private static void Write(TcpClient c, string s)
        {
            // The count is UTF-8 bytes, not characters, which matters for 中.
            c.GetStream().Write(Encoding.UTF8.GetBytes(s), 0, Encoding.UTF8.GetByteCount(s));
            Thread.Sleep(100);
        }

        private static string Read(TcpClient c)
        {
            var buffer = new byte[256];
            // A read that gets nothing within 5 s throws, and one read may return several messages
            // joined or only part of one.
            c.GetStream().ReadTimeout = 5000;
            return Encoding.UTF8.GetString(buffer, 0, c.GetStream().Read(buffer, 0, buffer.Length));
        }

        /// <summary>
        /// 运动卡：IO读取为空，轴0的绝对运动计数，第一次运动等待 Gate
        /// </summary>
        private class Card : MotionCardBase
        {
            /// <summary>
            /// Counters use Interlocked because the monitor loop and run tasks update them on other
            /// threads.
            /// </summary>
            public int Reads, Moves;
            /// <summary>
            /// Starts unset, so the first move blocks; once set it stays set and later moves return
            /// at once.
            /// </summary>
            public ManualResetEvent Gate = new ManualResetEvent(false);
            public override List<IOItem> GetMonitorValues() { Interlocked.Increment(ref Reads); return new List<IOItem>(); }
            /// <summary>
            /// One default status stands for axis 0, so its position reads as 0.
            /// </summary>
            public override List<AxisMovingStatus> GetAxisMovingStatus() => new List<AxisMovingStatus> { new AxisMovingStatus() };
            /// <summary>
            /// Counts the attempt before blocking, so a move paused mid-way is still counted.
            /// </summary>
            public override bool P2PMoveAbs(MovingOption optionPara) { Interlocked.Increment(ref Moves); return Gate.WaitOne(); }
            public override bool P2PGoHome(MovingOption optionPara) => false;
            public override bool JogStop(MovingOption optionPara) => false;
            public override bool JogMove(MovingOption optionPara) => false;
            public override bool PositionCompare2D(bool isStart, PositionCompareParam compareParam = null) => false;
            public override bool LineCoordinate(List<MovingOption> movingOps) => false;
            public override ResponseMessage WriteOutput(int index, bool isOpen, int elaspedTime = -1) => new ResponseMessage();
            protected override void Init() { }
            protected override void Stop() { }
        }
    }
}
