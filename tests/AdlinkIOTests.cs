/*
 * Tests drive an Adlink IO card whose output lines are wired back to its inputs, so each write can
 * be checked by reading the matching input. OpenCard builds and opens a card and waits until its
 * IO list is filled. Line and Item are small helpers for reading a line and building an operation
 * item. The three tests cover level and pulse writes, an operation run with pre-check and confirm,
 * and monitor and warning sets fired by input edges, with the alarm log written as CSV.
 */
using System.Collections.Concurrent;
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Device.AdlinkIODevice;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Tests
{
    /// <summary>
    /// Adlink IO card through the DASK stand-in, whose output lines are wired back to its inputs.
    /// </summary>
    public class AdlinkIOTests
    {
        /// <summary>
        /// The optional setup runs after the defaults are set and before the config is assigned, so
        /// a test can override any of them, such as SignalElasped or IsOutputReversed.
        /// </summary>
        internal static IODeviceBase OpenCard(Action<AdlinkIODeviceInitialConfig> setup = null)
        {
            var device = (IODeviceBase)DeviceFactory.GetDeviceInstanceByTypeName("AdlinkIO");
            var config = (AdlinkIODeviceInitialConfig)ConfigFactory.GetInitialConfig("AdlinkIO");
            // CardNum differs from the handle the card gets, so the driver must use the handle.
            config.Name = "io1";
            config.CardNum = 1;
            config.IsOutputReversed = false;
            config.IsMonitorOutput = true;
            config.LogPath = CommonTests.NewTempDir();
            setup?.Invoke(config);
            device.InitialConfig = config;
            device.StateChange(DeviceState.DSInit);
            device.StateChange(DeviceState.DSOpen);
            Assert.Equal(DeviceState.DSOpen, device.CurrentState);
            // The IO list fills after open rather than during it, so the wait ends once one entry
            // per input and output line is present.
            Assert.True(CommonTests.WaitFor(() => device.CurrentIOs.Count == config.InputNums + config.OutputNums));
            return device;
        }

        internal static bool Line(IODeviceBase device, int index, IOType type = IOType.INPUT)
        {
            // The IO list is copied with ToList before the query because another thread updates
            // it.
            return device.CurrentIOs.ToList().Any(u => u.IOIndex == index && u.IOType == type && u.IOValue == IOValue.TRUE);
        }

        internal static IOOperationItem Item(int index, bool value)
        {
            return new IOOperationItem { IOItem = new IOItem { IOIndex = index }, CheckValue = value ? IOValue.TRUE : IOValue.FALSE };
        }

        [Fact]
        public void WriteOutputAtLevelAndAsPulsesThenCloseReleasesTheCard()
        {
            // SignalElasped of 100 is the pulse length that a pulse time of 0 falls back to below.
            var device = OpenCard(c => c.SignalElasped = 100);
            var errors = new ConcurrentBag<string>();
            device.OnLog += m => { if (m.LogLevel == LogLevel.Error) errors.Add(m.Msg); };

            device.WriteOutput(0, true);
            // Because of the loopback, output 0 and input 0 are both expected to read TRUE.
            Assert.True(CommonTests.WaitFor(() => Line(device, 0) && Line(device, 0, IOType.OUTPUT)));
            device.WriteOutput(0, false);
            Assert.True(CommonTests.WaitFor(() => !Line(device, 0)));

            device.WriteOutput(1, true, 0);    // pulse of SignalElasped
            device.WriteOutput(2, true, 3000); // pulse of the given time
            Assert.True(CommonTests.WaitFor(() => Line(device, 1) && Line(device, 2)));
            Assert.True(CommonTests.WaitFor(() => !Line(device, 1)));
            Assert.True(Line(device, 2));
            Assert.True(CommonTests.WaitFor(() => !Line(device, 2)));

            device.StateChange(DeviceState.DSClose);
            Assert.Equal(DeviceState.DSClose, device.CurrentState);
            // Any Error-level log during writing, pulsing or closing fails the test.
            Assert.Empty(errors);

            // a reversed card writes the inverted line and reads its outputs back the same way
            var reversed = OpenCard(c => c.IsOutputReversed = true);
            reversed.WriteOutput(5, true);
            // Output 5 reads back TRUE while input 5, which sees the physical line, reads FALSE.
            Assert.True(CommonTests.WaitFor(() => Line(reversed, 5, IOType.OUTPUT) && !Line(reversed, 5)));
            reversed.StateChange(DeviceState.DSClose);
        }

        [Fact]
        public void RunPreChecksWritesAndConfirms()
        {
            var device = OpenCard();
            var op = (IOOperationConfigBase)ConfigFactory.GetOperationConfig("AdlinkIO");
            Assert.IsType<AdlinkIODeviceOperationConfig>(op);
            // The pre-check needs input 3 to be FALSE, the output step turns output 3 on, and the
            // confirm waits for input 3 to become TRUE through the loopback.
            op.PreCheckIOCollection.Add(Item(3, false));
            op.IOOutputCollection.Add(Item(3, true));
            op.IOConfirmCollection.Add(Item(3, true));
            op.PreCheckIOTimeout = 300;
            op.IOConfirmTimeout = 1000;

            // A Result of 1 means all three stages passed.
            var res = device.Run(op);
            Assert.Equal(1, res.Result);
            Assert.True(Line(device, 3, IOType.OUTPUT));

            // input 3 is now on, so the same pre-check times out
            res = device.Run(op);
            Assert.Equal(-1, res.Result);
            Assert.Contains("预检查不通过", res.Message);

            // nothing drives input 4, so its confirm fails
            var confirmOnly = new AdlinkIODeviceOperationConfig { IOConfirmTimeout = 200 };
            confirmOnly.IOConfirmCollection.Add(Item(4, true));
            res = device.Run(confirmOnly);
            Assert.Equal(-1, res.Result);
            Assert.Contains("IO确认不通过", res.Message);
            device.StateChange(DeviceState.DSClose);
        }

        [Fact]
        public void InputEdgeRunsMonitorSetAndRepliesAndAlarmWritesCsv()
        {
            var op = new AdlinkIODeviceOperationConfig();
            op.IOOutputCollection.Add(Item(5, true));
            var monitorSet = new IOMonitorSet { TriggerIndex = 4, IOType = IOType.INPUT, TriggerValue = IOValue.TRUE, OpConfig = op };
            monitorSet.ReplyModelSetList.Add(new ReplyModelSet { ReturnValue = 1, Details = { new ReplyModelDetail { ReplyAddress = 6, ElapsedTime = -1 } } });
            var warningSet = new IOWarningSet { TriggerIndex = 7, IOType = IOType.INPUT, WarningCode = "A7", WarningDescription = "door" };
            var device = OpenCard(c =>
            {
                c.MonitorSetCollection.Add(monitorSet);
                c.WarningSetCollection.Add(warningSet);
            });
            var alarms = new ConcurrentQueue<bool>();
            // as the process does: run the set's op config on its execute device, keep the answer
            device.OnMonitorInvoke = (dt, executeDevice, source, ms) => ms.Response = device.Run(ms.OpConfig);
            device.OnMonitorAlarm = (dt, source, ws) => alarms.Enqueue(ws.CurrentStatus);
            // ExecuteDevice points the monitor set back at this card.
            monitorSet.ExecuteDevice = device.Id;

            // Writing output 4 raises input 4 through the loopback, and that edge fires the
            // monitor set.
            device.WriteOutput(4, true);
            Assert.True(CommonTests.WaitFor(() => Line(device, 5) && Line(device, 6)));
            Assert.Equal(1, op.TriggerValue);

            device.WriteOutput(7, true);
            // Raising input 7 raises the alarm with status true, and lowering it ends the alarm
            // with status false.
            Assert.True(CommonTests.WaitFor(() => alarms.Count == 1));
            device.WriteOutput(7, false);
            Assert.True(CommonTests.WaitFor(() => alarms.Count == 2));
            Assert.Equal(new[] { true, false }, alarms.ToArray());
            string csv = Path.Combine(device.InitialConfig.LogPath, $"Alarm_io1_{DateTime.Now:yyyyMMdd}.csv");
            string[] lines = null;
            // The file may still be missing or locked while the alarm log is written, so
            // IOException is swallowed and the read is retried until three lines appear. Only the
            // last two lines are checked.
            Assert.True(CommonTests.WaitFor(() => { try { lines = File.ReadAllLines(csv); } catch (IOException) { } return lines?.Length == 3; }));
            Assert.EndsWith(",io1,A7,door,报警", lines[1]);
            Assert.EndsWith(",io1,A7,door,停止", lines[2]);
            device.StateChange(DeviceState.DSClose);
        }
    }
}
