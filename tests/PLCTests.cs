/*
 * Runs the Modbus TCP PLC driver against a local pymodbus server script started for each test
 * class. PlcServer picks a free loopback port, starts the script from the directory above the test
 * binaries and blocks until a TCP connect succeeds. SamplePlcServer pins the port to 15502
 * instead. PLCTests shares one server through the xUnit class fixture and builds the driver and
 * its configs from type codes. It checks direct reads and writes, operation configs, string
 * packing, the monitor and alarm path through a station process, and Modbus exception replies.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using PLC_ModbusTcp;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    /// <summary>
    /// The PLC stand-in (stubs/pymodbus/plc_server.py, Debian's python3-pymodbus) on a free port
    /// </summary>
    public class PlcServer : IDisposable
    {
        public int Port { get; }
        private readonly Process process;

        /// <summary>
        /// Parameterless so xUnit can build it as a class fixture; it takes a port that was free
        /// when FreePort asked.
        /// </summary>
        public PlcServer() : this(FreePort())
        {
        }

        protected PlcServer(int port)
        {
            Port = port;
            // The parent of the test binaries' folder is used as the working directory, so the
            // relative script path resolves there.
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            // The port number is the script's only argument.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"stubs/pymodbus/plc_server.py {Port}") { WorkingDirectory = root, UseShellExecute = false });
            // Tests start only after a connection has been accepted, so no request reaches a
            // server that is not yet listening.
            Assert.True(WaitFor(() =>
            {
                // A refused connection raises SocketException, which counts as not ready yet and
                // makes WaitFor poll again.
                try { new TcpClient("127.0.0.1", Port).Close(); return true; }
                catch (SocketException) { return false; }
            }));
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS choose an unused loopback port; its number is read before Stop
            // releases it for the server to bind.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public void Dispose()
        {
            // WaitForExit makes Dispose return only after the server process has ended.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The PLC stand-in on the port the sample process config gives its PLC
    /// </summary>
    public sealed class SamplePlcServer : PlcServer
    {
        /// <summary>
        /// This port has to match the PLC port in the sample process config that ProcessTests
        /// loads.
        /// </summary>
        public SamplePlcServer() : base(15502)
        {
        }
    }

    public class PLCTests : IClassFixture<PlcServer>
    {
        private readonly PlcServer server;

        public PLCTests(PlcServer server) => this.server = server;

        /// <summary>
        /// PLC init config created by the factory from the type code, pointed at the stand-in
        /// </summary>
        private static PLC_ModbusTcpInitialConfig NewConfig(int port)
        {
            // Events start at register 100 with length 4, so the driver polls holding registers
            // 100 to 103. The monitor test's trigger word (100) and alarm word (101) fall in that
            // range, as does the panel test's list.
            var config = (PLC_ModbusTcpInitialConfig)ConfigFactory.GetInitialConfig("PLC_ModbusTcp");
            config.PLCIpAddress = "127.0.0.1";
            config.PLCPort = port;
            config.EventStartAddress = 100;
            config.EventLength = 4;
            config.MonitorInterval = 10;
            return config;
        }

        /// <summary>
        /// The PLC device created by the factory from the type code, opened
        /// </summary>
        internal static PLCBase OpenPlc(int port)
        {
            var config = NewConfig(port);
            var plc = (PLCBase)DeviceFactory.GetDeviceInstanceByTypeName("PLC_ModbusTcp");
            plc.InitialConfig = config;
            plc.StateChange(DeviceState.DSInit);
            plc.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSOpen, plc.CurrentState);
            return plc;
        }

        private static PLCOperationConfigBase Op(PLCOpType type, params PLCItem[] items)
        {
            var op = (PLCOperationConfigBase)ConfigFactory.GetOperationConfig("PLC_ModbusTcp");
            op.PLCOpType = type;
            // Items are appended to the new op's list, so each call yields an op holding just the
            // items given.
            op.Items.AddRange(items);
            return op;
        }

        [Fact]
        public void PlcReadsAndWritesRegistersCoilsInputsAndStringsAndStopsAtClose()
        {
            var plc = OpenPlc(server.Port);
            var hr = new PLCItem { RegisterCode = "4", Address = 10, ItemLength = 2, ItemValues = { 7, 8 } };
            Assert.True(plc.WriteItem(hr, out var error), error);
            Assert.Equal(new List<int> { 7, 8 }, plc.Read(10, 2, out error, "4"));
            // the stand-in's input register N holds N, discrete input N is on when N is odd
            Assert.Equal(new List<int> { 10, 11 }, plc.Read(10, 2, out error, "3"));
            // Discrete inputs 4, 5 and 6 read 0, 1, 0 because only odd addresses are on.
            Assert.Equal(new List<int> { 0, 1, 0 }, plc.Read(4, 3, out error, "1"));
            // a written coil item keeps its code, so reading it again reads the coils
            var coil = new PLCItem { RegisterCode = "0", Address = 2, ItemValues = { 1 } };
            Assert.True(plc.WriteItem(coil, out error), error);
            Assert.True(plc.ReadItem(coil, out error), error);
            Assert.Equal(new List<int> { 1 }, coil.ItemValues);

            // Result is 1 on success; the refusal test shows -1 on failure.
            Assert.Equal(1, plc.Run(Op(PLCOpType.Write, new PLCItem { RegisterCode = "4", Address = 20, ItemValues = { 300 } })).Result);
            var read = plc.Run(Op(PLCOpType.Read, new PLCItem { RegisterCode = "4", Address = 20 }, new PLCItem { RegisterCode = "3", Address = 20 }));
            // Each item here reads two registers: the written 300 and the 0 after it, then input
            // register 20 holding 20 and a 0.
            Assert.Equal(new List<ushort> { 300, 0, 20, 0 }, read.DataList);

            Assert.True(plc.WriteString(30, "ABC", out error), error);
            // Two characters go in each register with the first in the high byte: 'A' 0x41 and 'B'
            // 0x42 give 0x4142, and 'C' 0x43 is padded with a space 0x20 to 0x4320.
            Assert.Equal(new List<int> { 0x4142, 0x4320 }, plc.Read(30, 2, out error, "4"));
            // The count 3 is in characters, and the space padding is not returned.
            Assert.True(plc.ReadString(30, 3, out var text));
            Assert.Equal("ABC", text);

            // after Close the poll loop ends and connects no more
            var logs = new List<string>();
            plc.StateChange(DeviceState.DSClose);
            // The log handler is attached only after Close; a poll during the 300 ms wait would
            // log, so an empty list shows polling has stopped.
            plc.OnLog += m => logs.Add(m.Msg);
            Thread.Sleep(300);
            Assert.Equal(DeviceState.DSClose, plc.CurrentState);
            Assert.Empty(logs);
        }

        [Fact]
        public void PlcMonitorRunsTheTriggeredOpConfigThroughTheProcessRepliesAndRaisesAlarms()
        {
            var dir = NewTempDir();
            var config = NewConfig(server.Port);
            config.Name = "Plc1";
            config.IsEnabled = true;
            config.LogPath = dir;
            // the monitor set reads two input registers on the PLC itself and replies with them
            config.MonitorSetCollection.Add(new PLCMonitorSet
            {
                TriggerIndex = 0, TriggerValues = { 1 }, ReplyDataAddress = 110, NoticeAddress = 114, ExecuteDevice = config.Id,
                OpConfig = Op(PLCOpType.Read, new PLCItem { RegisterCode = "3", Address = 40, ItemLength = 2 }),
            });
            // Warning word 1 is register 101; bit 3 is the value 8 that the machine side writes
            // there.
            config.WarningSetCollection.Add(new PLCWarningSet { WarningIndex_Word = 1, WarningIndex_Bit = 3, WarningCode = "P1", WarningDescription = "air" });
            var process = ProcessFactory.CreateStationProcess(StationProcess.PROCESSCODE, "Plc", out _);
            // The config is assigned directly, so InitialProcess runs with no file path, and
            // logging is off.
            process.IConfig = new StationProcessConfig { IsLogEnabled = false, PLCConfigCollection = { config } };
            var alarms = new List<string>();
            // Alarms are raised on another thread, hence the lock; each entry joins code and
            // status, such as P1True.
            process.OnAlarmRaised += ws => { lock (alarms) alarms.Add(ws.WarningCode + ws.CurrentStatus); };
            process.InitialProcess();
            process.Open();
            var plc = Assert.IsType<PLC_ModbusTcp_Driver>(Assert.Single(process.DeviceCollection));
            Assert.Equal(DeviceState.DSOpen, plc.CurrentState);
            // Four values show the first poll of registers 100 to 103 has finished before the
            // trigger is written.
            Assert.True(WaitFor(() => plc.MonitorValues.Count == 4));

            // the machine side, another Modbus client, sets the trigger word and alarm bit 3
            using (var machine = new TcpClient("127.0.0.1", server.Port))
            {
                // Writes 1 to register 100, which matches trigger index 0 and TriggerValues 1, and
                // 8 to register 101, which sets alarm bit 3.
                var frame = new ModbusFrame_Send_TCP(ModbusOrder.Write_MultipleRegister, 100, 2, new List<int> { 1, 8 });
                machine.GetStream().Write(frame.Frame, 0, frame.Frame.Length);
                // Reading the reply makes sure the server has applied the write before the client
                // closes.
                Assert.True(machine.GetStream().Read(new byte[64], 0, 64) > 0);
            }
            // Notice register 114 turns to 1 once the monitor has handled the trigger.
            Assert.True(WaitFor(() => plc.Read(114, 1, out _, "4").SequenceEqual(new[] { 1 })));
            // The reply at 110 to 113 holds input registers 40 and 41, each followed by a 0 word,
            // the same two-word layout as Run's DataList.
            Assert.Equal(new List<int> { 40, 0, 41, 0 }, plc.Read(110, 4, out var error, "4"));
            Assert.True(WaitFor(() => alarms.Contains("P1True")));
            // The alarm file is named after the device name Plc1 and today's date.
            var csv = Path.Combine(dir, $"Alarm_Plc1_{DateTime.Now:yyyyMMdd}.csv");
            Assert.True(WaitFor(() => File.Exists(csv) && File.ReadAllText(csv).Contains("Plc1,P1,air,报警")));
            process.Close();
            Assert.Equal(DeviceState.DSClose, plc.CurrentState);
        }

        [Fact]
        public void PlcRefusedRequestsFailWithTheErrorText()
        {
            var plc = OpenPlc(server.Port);
            // past the server's blocks: exception reply 02 (illegal data address)
            var outside = new PLCItem { RegisterCode = "4", Address = 10000, ItemValues = { 1 } };
            // Address 10000 lies beyond the server's register blocks, so the reply is Modbus
            // exception 02 and the error text must carry that code.
            Assert.False(plc.WriteItem(outside, out var error));
            Assert.Contains("异常码02", error);
            var res = plc.Run(Op(PLCOpType.Write, outside));
            Assert.Equal(-1, res.Result);
            Assert.Contains("异常码02", res.Message);
            // a failed string read gives no text
            Assert.False(plc.ReadString(10000, 2, out var text));
            // On failure the text is an empty string, not null.
            Assert.Equal("", text);
            plc.StateChange(DeviceState.DSClose);
        }
    }
}
