/*
 * Exercises the station process end to end. It loads the sample JSON config, opens every
 * configured device, answers a TCP monitor request, and saves and copies the config. It also
 * checks what happens when one device fails to initialise and when an IO input trigger names a
 * device that has no operation to run. The class fixture keeps a PLC server on port 15502 for the
 * sample config's PLC. Enabled and OpenProcess build a process from device configs in memory, with
 * no file.
 */
using System.Net.Sockets;
using System.Text;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    public class ProcessTests : IClassFixture<SamplePlcServer>
    {
        /// <summary>
        /// The copy sits alone in a new temp folder, so SaveProcessConfig and CreateNewConfig write
        /// beside it and leave the sample untouched.
        /// </summary>
        internal static string SampleConfigCopy()
        {
            var sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Calnoren.Start", "SampleProcess.json");
            var copy = Path.Combine(NewTempDir(), "Sample.json");
            File.Copy(sample, copy);
            return copy;
        }

        [Fact]
        public void SampleProcessOpensDevicesAnswersMonitorsAndSavesConfig()
        {
            // the program makes its window before the devices open (the Ins camera's native library needs that)
            using var window = new Form();
            var path = SampleConfigCopy();
            var process = ProcessFactory.CreateStationProcess(StationProcess.PROCESSCODE, "Sample", out var msg);
            Assert.NotNull(process);
            process.InitialProcess(path);
            process.Open();
            try
            {
                // There must be one device per device config in the loaded file, and every one
                // must reach Open.
                Assert.Equal(process.IConfig.GetAllDeviceInitialConfigs().Count, process.DeviceCollection.Count);
                Assert.All(process.DeviceCollection, d => Assert.Equal(DeviceState.DSOpen, d.CurrentState));

                // the server's monitor set runs its op config on the IO card (output 0 on, confirmed on input 0); the reply carries the result
                using (var client = new TcpClient("127.0.0.1", 15020))
                {
                    var stream = client.GetStream();
                    // A 5 s read timeout makes a missing reply fail the test instead of hanging
                    // it.
                    stream.ReadTimeout = 5000;
                    stream.Write(Encoding.UTF8.GetBytes("ping"), 0, 4);
                    var buffer = new byte[64];
                    // Read returns the byte count, which bounds the decoded reply; the expected
                    // text is result 1 followed by NA.
                    Assert.Equal("1 | NA", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                }
                var card = (IODeviceBase)process.DeviceCollection.Single(d => d.Id == "ADLINK-IO");
                // The card's cached IO list must show output 0 still on after the monitor
                // operation ran.
                Assert.Equal(IOValue.TRUE, card.CurrentIOs.Single(i => i.IOIndex == 0 && i.IOType == IOType.OUTPUT).IOValue);

                process.IConfig.StationCode = "ST99";
                process.SaveProcessConfig(process.IConfig);
                // Reading back through the interface type needs the same JsonSettings the process
                // uses, so each device config comes back as its own type. The types are compared
                // in order below.
                var saved = JsonConvert.DeserializeObject<IProcessConfig>(File.ReadAllText(path), StationProcess.JsonSettings);
                Assert.Equal("ST99", saved.StationCode);
                Assert.Equal(process.IConfig.GetAllDeviceInitialConfigs().Select(c => c.GetType()), saved.GetAllDeviceInitialConfigs().Select(c => c.GetType()));

                // The new file is expected as Copy.json beside the current config file.
                process.CreateNewConfig(process.IConfig, "Copy");
                var copy = JsonConvert.DeserializeObject<IProcessConfig>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "Copy.json")), StationProcess.JsonSettings);
                Assert.Equal("ST99", copy.StationCode);
            }
            finally
            {
                // Closing in finally releases the devices and the TCP port even when an assertion
                // fails.
                process.Close();
            }
            Assert.All(process.DeviceCollection, d => Assert.Equal(DeviceState.DSClose, d.CurrentState));
        }

        /// <summary>An enabled device config made by the factory from its type code</summary>
        private static T Enabled<T>(string type, string id) where T : IInitialConfig
        {
            // The factory returns IInitialConfig, which is cast to the caller's type; a wrong T
            // throws InvalidCastException.
            var config = (T)ConfigFactory.GetInitialConfig(type);
            (config.Id, config.DriverType, config.IsEnabled) = (id, type, true);
            return config;
        }

        private static IProcess OpenProcess(params IInitialConfig[] devices)
        {
            var process = ProcessFactory.CreateStationProcess(StationProcess.PROCESSCODE, "Devices", out _);
            process.IConfig = new StationProcessConfig { IsLogEnabled = false };
            ((StationProcessConfig)process.IConfig).DeviceConfigs.AddRange(devices);
            process.InitialProcess();
            process.Open();
            return process;
        }

        [Fact]
        public void ADeviceThatFailsInitStaysInExceptionWhileTheOthersOpenAndClose()
        {
            // no camera answers at that address, so the camera's Init fails
            var camera = Enabled<CameraInitialConfigBase>("HikCamera", "HIK");
            // No camera answers at this address, so this device's Init fails while the IO card
            // still opens.
            camera.CameraIP = "127.0.0.2";
            var process = OpenProcess(camera, Enabled<IInitialConfig>("AdlinkIO", "IO"));
            Assert.Equal(DeviceState.DSExcept, process.DeviceCollection[0].CurrentState);
            Assert.Equal(DeviceState.DSOpen, process.DeviceCollection[1].CurrentState);
            process.Close();
            Assert.Equal(DeviceState.DSClose, process.DeviceCollection[1].CurrentState);
        }

        [Fact]
        public void InputTriggersRunACameraOperationAndADeviceWithoutOneAnswersFailure()
        {
            var card = Enabled<IOInitialConfigBase>("AdlinkIO", "IO");
            // With outputs not reversed, writing true to output N reads back as true on input N.
            card.IsOutputReversed = false;
            var snap = new IOMonitorSet { TriggerIndex = 2, IOType = IOType.INPUT, ExecuteDevice = "HIK", OpConfig = ConfigFactory.GetOperationConfig("HikCamera") };
            // Input 3 points at the Halcon tool with a bare OperationConfigBase; the test expects
            // a failure reply with error text rather than an exception.
            var none = new IOMonitorSet { TriggerIndex = 3, IOType = IOType.INPUT, ExecuteDevice = "TOOL", OpConfig = new OperationConfigBase() };
            card.MonitorSetCollection.AddRange(new[] { snap, none });
            var camera = Enabled<CameraInitialConfigBase>("HikCamera", "HIK");
            camera.CameraIP = "127.0.0.1";
            var process = OpenProcess(card, camera, Enabled<IInitialConfig>("HalconTool", "TOOL"));
            try
            {
                // the stand-in card wires output N back to input N
                var io = (IODeviceBase)process.DeviceCollection[0];
                io.WriteOutput(2, true);
                io.WriteOutput(3, true);
                // Both monitors have to reply before their results are read.
                Assert.True(WaitFor(() => snap.Response.IsReply && none.Response.IsReply));
                Assert.Equal(1, snap.Response.Result);
                Assert.NotNull(Assert.IsAssignableFrom<IImageSet>(snap.Response.DataObj).HImage);
                Assert.Equal(-1, none.Response.Result);
                Assert.Contains("没有可执行的操作", none.Response.Message);
            }
            finally
            {
                process.Close();
            }
        }
    }
}
