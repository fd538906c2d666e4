using System.Net.Sockets;
using System.Text;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Newtonsoft.Json;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;

namespace Calnoren.Tests
{
    public class ProcessTests : IClassFixture<SamplePlcServer>
    {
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
                Assert.Equal(process.IConfig.GetAllDeviceInitialConfigs().Count, process.DeviceCollection.Count);
                Assert.All(process.DeviceCollection, d => Assert.Equal(DeviceState.DSOpen, d.CurrentState));

                // the server's monitor set runs its op config on the client device; the reply carries the result
                using (var client = new TcpClient("127.0.0.1", 15020))
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    stream.Write(Encoding.UTF8.GetBytes("ping"), 0, 4);
                    var buffer = new byte[64];
                    Assert.Equal("1 | NA", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                }

                process.IConfig.StationCode = "ST99";
                process.SaveProcessConfig(process.IConfig);
                var saved = JsonConvert.DeserializeObject<IProcessConfig>(File.ReadAllText(path), StationProcess.JsonSettings);
                Assert.Equal("ST99", saved.StationCode);
                Assert.Equal(process.IConfig.GetAllDeviceInitialConfigs().Select(c => c.GetType()), saved.GetAllDeviceInitialConfigs().Select(c => c.GetType()));

                process.CreateNewConfig(process.IConfig, "Copy");
                var copy = JsonConvert.DeserializeObject<IProcessConfig>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "Copy.json")), StationProcess.JsonSettings);
                Assert.Equal("ST99", copy.StationCode);
            }
            finally
            {
                process.Close();
            }
            Assert.All(process.DeviceCollection, d => Assert.Equal(DeviceState.DSClose, d.CurrentState));
        }

        [Fact]
        public void ADeviceThatFailsInitStaysInExceptionWhileTheOthersOpenAndClose()
        {
            // no camera answers at that address, so the camera's Init fails
            var camera = ConfigFactory.GetInitialConfig("HikCamera");
            (camera.Id, camera.DriverType, camera.IsEnabled, ((CameraInitialConfigBase)camera).CameraIP) = ("HIK", "HikCamera", true, "127.0.0.2");
            var card = ConfigFactory.GetInitialConfig("AdlinkIO");
            (card.Id, card.DriverType, card.IsEnabled) = ("IO", "AdlinkIO", true);
            var process = ProcessFactory.CreateStationProcess(StationProcess.PROCESSCODE, "Offline", out _);
            process.IConfig = new StationProcessConfig { IsLogEnabled = false, CameraConfigCollection = { camera }, DeviceConfigs = { card } };
            process.InitialProcess();
            process.Open();
            Assert.Equal(DeviceState.DSExcept, process.DeviceCollection[0].CurrentState);
            Assert.Equal(DeviceState.DSOpen, process.DeviceCollection[1].CurrentState);
            process.Close();
            Assert.Equal(DeviceState.DSClose, process.DeviceCollection[1].CurrentState);
        }
    }
}
