/*
 * Drives the device base classes through xUnit tests, waiting on their background work with
 * WaitFor or fixed sleeps. A TCP client device runs through its state machine against a loopback
 * listener, covering refused transitions, pause and resume without reconnecting, monitor replies,
 * error reporting and the daily log. A PLC subclass serves its event registers from an array to
 * check alarm debouncing, the alarm CSV, alarm reset, the wait after a failed poll, and the end of
 * polling on close. A Modbus ASCII frame is checked against its LRC.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    public class DeviceBaseTests
    {
        [Fact]
        public void TcpClientDeviceLifecycleMonitorAndLog()
        {
            // Port 0 lets the OS pick a free port; the config reads it back from LocalEndpoint so
            // the device connects to this listener.
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            var dir = NewTempDir();
            // The monitor set makes an incoming "hello" reach OnMonitorInvoke, and logging into
            // the temp dir produces the file checked near the end of the test.
            var config = new TcpClientInitialConfig
            {
                Name = "Tcp1", RemoteIpAddress = "127.0.0.1", RemotePort = ((IPEndPoint)peer.LocalEndpoint).Port, IsKeepAlive = false,
                LogPath = dir, IsEnableLog = true, IsEnableMonitor = true,
                MonitorSetCollection = { new TcpMonitorSet { TriggerStr = "hello" } },
            };
            var device = new TcpClientWrapBase { InitialConfig = config };
            var states = new List<DeviceState>();
            var errors = new List<Exception>();
            device.OnDeviceStateChanged += (d, s) => states.Add(s);
            device.OnExceptionOccured = (t, ex) => errors.Add(ex);
            // Setting ms.Response with IsReply makes the device write "world:" plus the trigger
            // back to the peer, which the read below sees as "world:hello".
            device.OnMonitorInvoke = (t, id, d, ms) => ms.Response = new ResponseMessage { IsReply = true, DataStr = "world:" + ms.OpConfig.TriggerStr };
            // The device takes its Id from the initial config.
            Assert.Equal(config.Id, device.Id);

            // refused transitions leave the state as it is
            Assert.Throws<ProcessException>(() => device.StateChange(DeviceState.DSOpen));
            device.StateChange(DeviceState.DSInit);
            // Pausing straight from DSInit is refused, like opening before Init above, so neither
            // attempt appears in the recorded states.
            Assert.Throws<ProcessException>(() => device.StateChange(DeviceState.DSPause));
            device.StateChange(DeviceState.DSOpen);
            // AcceptTcpClient blocks until the connect made by the DSOpen transition arrives.
            using var remote = peer.AcceptTcpClient();
            var stream = remote.GetStream();
            // the connect callback has run (it sets DSOpen itself, which would undo a pause made before it)
            Assert.True(WaitFor(() => device.WriteAndRead("", out _, out _)));
            device.StateChange(DeviceState.DSPause);
            device.StateChange(DeviceState.DSOpen);
            // resuming does not connect again
            Thread.Sleep(200);
            // With nothing pending after the 200 ms sleep, the DSPause->DSOpen step has not opened
            // a second connection.
            Assert.False(peer.Pending());
            // Only the four accepted transitions raised OnDeviceStateChanged, in the order they
            // were made.
            Assert.Equal("DSInit,DSOpen,DSPause,DSOpen", string.Join(",", states));

            // a message that matches the monitor set is handled and answered
            stream.Write(Encoding.UTF8.GetBytes("hello"), 0, 5);
            var buffer = new byte[64];
            // The five-second ReadTimeout makes a missing monitor reply fail the test instead of
            // hanging it.
            stream.ReadTimeout = 5000;
            Assert.Equal("world:hello", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));

            device.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, device.CurrentState);
            // a failing Init (no remote port) ends in DSExcept and is reported
            config.RemotePort = 0;
            // The failed Init lands in OnExceptionOccured as the single entry in errors; the
            // refused transitions earlier threw to the caller instead of being reported there.
            device.StateChange(DeviceState.DSInit);
            Assert.Equal(DeviceState.DSExcept, device.CurrentState);
            Assert.IsType<ProcessException>(Assert.Single(errors));

            // The log sits in a folder named with today's yyyyMMdd under LogPath, in a file built
            // from "Log_", the device name and the same date.
            var log = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd"), $"Log_Tcp1_{DateTime.Now:yyyyMMdd}.txt");
            // The awaited entry shows that each state change is logged with its from and to
            // states.
            Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("DSPause->DSOpen")));
            peer.Stop();

            // a server whose Start failed can still be closed
            var server = new TcpListenerWrap { InitialConfig = new TcpCommInitialConfigBase() };
            server.StateChange(DeviceState.DSInit);
            server.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSExcept, server.CurrentState);
            server.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, server.CurrentState);
        }

        [Fact]
        public void PlcAlarmsAreDebouncedSavedAndResetAndPollingEndsOnClose()
        {
            var dir = NewTempDir();
            // Bit 2 of word 0 is register value 4 (1 << 2); the signal must stay set for 500 ms
            // before the alarm is raised.
            var held = new PLCWarningSet { WarningIndex_Word = 0, WarningIndex_Bit = 2, TriggerDebounceTime = 500, WarningCode = "A1", WarningDescription = "door" };
            // Bit index 16 with TriggerValue false: register 1 stays 0 for the whole test, yet
            // A2True must never appear in the alarms.
            var bit16 = new PLCWarningSet { WarningIndex_Word = 1, WarningIndex_Bit = 16, TriggerValue = false, WarningCode = "A2" };
            // EventStartAddress 0 with EventLength 2 makes each poll read both entries of
            // Registers, and MonitorInterval 10 sets the poll interval.
            var plc = new RegisterPlc
            {
                InitialConfig = new PLCInitialConfigBase
                {
                    Name = "Plc1", LogPath = dir, EventStartAddress = 0, EventLength = 2, MonitorInterval = 10,
                    WarningSetCollection = { held, bit16 },
                }
            };
            var alarms = new List<string>();
            // The callback runs on the polling side while the test thread reads the list, hence
            // the lock.
            plc.OnMonitorAlarm = (t, d, ws) => { lock (alarms) alarms.Add(ws.WarningCode + ws.CurrentStatus); };
            plc.StateChange(DeviceState.DSInit);
            plc.StateChange(DeviceState.DSOpen);
            // the poll loop runs while open, so the state is set before Start runs
            Assert.Equal(DeviceState.DSOpen, plc.StateInStart);
            // Run reaches PLCBase.RunWrap, which refuses a config that is no PLC operation
            Assert.Equal("操作配置不是PLC基础操作配置", plc.Run(new OperationConfigBase()).Message);

            // a pulse shorter than the debounce time raises nothing
            plc.Registers[0] = 4;
            Thread.Sleep(50);
            plc.Registers[0] = 0;
            Thread.Sleep(700);
            Assert.Empty(alarms);
            // a held signal raises the alarm once the debounce time has passed
            plc.Registers[0] = 4;
            // CurrentStatus on the warning set flips first; the callback entry and the CSV row
            // follow it.
            Assert.True(WaitFor(() => held.CurrentStatus));
            Assert.True(WaitFor(() => alarms.Contains("A1True")));
            // Unlike the TCP log, the alarm CSV sits directly under LogPath, and its row holds the
            // code and the description.
            var csv = Path.Combine(dir, $"Alarm_Plc1_{DateTime.Now:yyyyMMdd}.csv");
            Assert.True(WaitFor(() => File.Exists(csv) && File.ReadAllText(csv).Contains("A1,door,报警")));
            Assert.DoesNotContain("A2True", alarms);

            // ResetAlarm clears CurrentStatus on both warning sets, including bit16, which never
            // raised.
            plc.ResetAlarm();
            Assert.False(held.CurrentStatus);
            Assert.False(bit16.CurrentStatus);

            // a poll that fails while paused waits before the next one
            plc.StateChange(DeviceState.DSPause);
            plc.Fails = true;
            Thread.Sleep(100);
            int failed = plc.Polls;
            Thread.Sleep(500);
            // At a 10 ms interval, 500 ms would allow about 50 polls; at most one poll here shows
            // the loop waits after a failure while paused.
            Assert.InRange(plc.Polls - failed, 0, 1);
            // Back in DSOpen, so the close below starts from an open device.
            plc.StateChange(DeviceState.DSOpen);

            // closing ends the poll loop
            plc.StateChange(DeviceState.DSClose);
            Thread.Sleep(100);
            int polls = plc.Polls;
            Thread.Sleep(300);
            // An unchanged count 300 ms after closing shows the poll loop has exited rather than
            // merely paused.
            Assert.Equal(polls, plc.Polls);
        }

        [Fact]
        public void ModbusAsciiLrcCoversTheGivenLength()
        {
            var modbus = new ModbusASCIICommBase();
            // The frame is ':' followed by the hex fields, the LRC byte F5, and CR LF.
            var frame = modbus.WriteSingle("1", "1", "3");
            Assert.Equal(":010600010003F5\r\n", Encoding.ASCII.GetString(frame));
            // Offset 1 and length 12 cover the field text 010600010003: the bytes
            // 01+06+00+01+00+03 sum to 0x0B, and the Modbus LRC, the two's complement of that sum,
            // is 0xF5.
            Assert.Equal(0xF5, modbus.GetLrc(frame, 1, 12));
        }

        /// <summary>
        /// PLC whose event registers are an array in memory
        /// </summary>
        private class RegisterPlc : PLCBase
        {
            public int[] Registers = new int[2];
            /// <summary>
            /// Polls counts every GetMonitorValues call, failed ones included; it is incremented
            /// with Interlocked because the poll loop runs off the test thread.
            /// </summary>
            public int Polls;
            public bool Fails;
            public DeviceState StateInStart;

            public override List<int> GetMonitorValues(int startAddress, int length)
            {
                Interlocked.Increment(ref Polls);
                // A failing poll throws IOException, which the paused-wait check relies on.
                if (Fails) throw new IOException("no reply");
                // Skip and Take slice Registers by the requested range; start 0 with length 2
                // returns the whole array.
                return Registers.Skip(startAddress).Take(length).ToList();
            }

            /// <summary>
            /// Item reads and writes are not exercised by these tests.
            /// </summary>
            public override bool ReadItem(PLCItem item, out string error) => throw new NotSupportedException();
            public override bool WriteItem(PLCItem item, out string error) => throw new NotSupportedException();
            protected override void Init() { }
            /// <summary>
            /// Recording CurrentState before base.Start shows that the state was already DSOpen
            /// when the poll loop started.
            /// </summary>
            protected override void Start() { StateInStart = CurrentState; base.Start(); }
            protected override void Stop() { }
        }
    }
}
