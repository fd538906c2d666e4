using System.Reflection;
using Calnoren.Common;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Device.Paddle;
using Calnoren.UI.Device.Winform;
using Calnoren.UI.Model.Winform;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;
using static Calnoren.Tests.UIModelTests;

namespace Calnoren.Tests
{
    // Run panels tagged the way the drivers tag theirs, so UIFactory finds them for the devices below.
    [Device("UT_Plc", "test plc", DeviceAttributeType.RunCtrl)]
    public class UtPlcRunCtrl : CtrlPLCRunBase { public UtPlcRunCtrl(IDevice device) : base(device) { } }

    [Device("UT_IO", "test io", DeviceAttributeType.RunCtrl)]
    public class UtIORunCtrl : CtrlIODeviceRunBase { public UtIORunCtrl(IDevice device) : base(device) { } }

    [Device("UT_Camera", "test camera", DeviceAttributeType.RunCtrl)]
    public class UtCameraRunCtrl : CtrlCameraRunBase { public UtCameraRunCtrl(IDevice device) : base(device) { } }

    // not beside the canvas tests: their element state changes reach the camera panel's canvas
    [Collection("Canvas")]
    public class RunPanelTests
    {
        static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); ; t = t.BaseType)
                if (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) is FieldInfo f)
                    return (T)f.GetValue(o);
        }

        static void Click(Control panel, string button) => Raise(Field<Button>(panel, button), "OnClick", EventArgs.Empty);

        [Fact]
        public void PlcPanelReadsAndWritesAnItemAndListsTheMonitoredValues()
        {
            var plc = new MemoryPlc { InitialConfig = new PLCInitialConfigBase { RegisterCode = "4", EventStartAddress = 10, EventLength = 2, MonitorInterval = 10 } };
            var panel = Assert.IsType<UtPlcRunCtrl>(UIFactory.GetRunCtrl(plc));
            var values = Field<TextBox>(panel, "txtValues");
            var message = Field<Label>(panel, "lblMessage");
            Assert.Equal("4", Field<TextBox>(panel, "txtRegisterCode").Text);
            Field<TextBox>(panel, "txtAddress").Text = "10";
            Field<TextBox>(panel, "txtLength").Text = "2";
            values.Text = "7, 8";
            Click(panel, "btnWrite");
            Assert.Equal(new[] { 7, 8 }, plc.Areas["4"].Skip(10).Take(2));
            values.Text = "";
            Click(panel, "btnRead");
            Assert.Equal("7,8", values.Text);
            Assert.StartsWith("读取成功", message.Text);

            // the device's error and a value that is no number are shown, not thrown
            values.Text = "x";
            Click(panel, "btnWrite");
            Assert.StartsWith("异常信息", message.Text);
            Field<TextBox>(panel, "txtRegisterCode").Text = "9";
            Click(panel, "btnRead");
            Assert.Equal("no area 9", message.Text);

            // the values the open PLC polls are listed by address
            plc.StateChange(DeviceState.DSInit);
            plc.StateChange(DeviceState.DSOpen);
            var list = Field<ListBox>(panel, "lstMonitorValues");
            Assert.True(WaitFor(() =>
            {
                panel.RefreshUIIn100();
                return list.Items.Cast<string>().SequenceEqual(new[] { "40010：7", "40011：8" });
            }));
            plc.StateChange(DeviceState.DSClose);
        }

        [Fact]
        public void IOPanelLampsFollowCurrentIOsAndDoubleClickTogglesAnOutput()
        {
            var io = new MemoryIO { InitialConfig = new IOInitialConfigBase { IODefinitionCollection = { new IODefinition { IOIndex = 1, Description = "door" } } } };
            io.Set(new[] { true, false }, new[] { false, true });
            var panel = Assert.IsType<UtIORunCtrl>(UIFactory.GetRunCtrl(io));
            panel.RefreshUIIn100();
            var inputs = Field<FlowLayoutPanel>(panel, "flpInputs").Controls.Cast<IOIndicatorCtrl>().ToList();
            var outputs = Field<FlowLayoutPanel>(panel, "flpOutputs").Controls.Cast<IOIndicatorCtrl>().ToList();
            Assert.Equal(new bool?[] { true, false }, inputs.Select(l => l.IsOn));
            Assert.Equal(new bool?[] { false, true }, outputs.Select(l => l.IsOn));
            Assert.Equal("INPUT 1 door", inputs[1].Desc);

            // double-clicking the lit output switches it off, and the lamp follows the device
            Raise(Field<Panel>(outputs[1], "plStatus"), "OnDoubleClick", EventArgs.Empty);
            Assert.Equal((1, false, -1), Assert.Single(io.Writes));
            panel.RefreshUIIn100();
            Assert.False(outputs[1].IsOn);
        }

        [Fact]
        public void CameraPanelShowsTheSnapshotAndSwitchesContinuousMode()
        {
            var camera = new MemoryCamera { InitialConfig = new CameraInitialConfigBase() };
            var panel = Assert.IsType<UtCameraRunCtrl>(UIFactory.GetRunCtrl(camera));
            // as in the main window: the panel has its window, images arrive on the camera's thread
            _ = panel.Handle;
            var canvas = Field<CanvasImage>(panel, "canvas");
            var continuous = Field<Button>(panel, "btnContinuous");

            // a failing snapshot is reported in the panel
            Click(panel, "btnSnapshot");
            Assert.Equal("异常信息：no image", Field<Label>(panel, "lblMessage").Text);

            camera.Bgr = Enumerable.Range(0, 40 * 30).SelectMany(i => new[] { (byte)(i % 40 * 6), (byte)(i / 40 * 8), (byte)200 }).ToArray();
            Click(panel, "btnSnapshot");
            Assert.True(WaitFor(() => { Application.DoEvents(); return canvas.MAP?.Width == 40; }));
            Assert.Equal(Color.FromArgb(200, 80, 60).ToArgb(), canvas.MAP.GetPixel(10, 10).ToArgb());

            Click(panel, "btnContinuous");
            Assert.Equal(CameraOpMode.ContinuousMode, camera.OpMode);
            Assert.Equal("停止连续", continuous.Text);
            Click(panel, "btnContinuous");
            Assert.Equal(new List<CameraOpMode> { CameraOpMode.ContinuousMode, CameraOpMode.SingleSnapShot }, camera.ModeChanges);
            Assert.Equal("连续采集", continuous.Text);
            // closed as the main window closes it: its canvas, which hears every element's state
            // change, no longer invokes onto this test's thread
            panel.Dispose();
        }

        [Fact]
        public void MLPanelDetectsAnImageAndShowsTheResultBoxes()
        {
            var ml = MLTests.NewPaddle(NewTempDir(), out _);
            var panel = Assert.IsType<PaddleRunCtrl>(UIFactory.GetRunCtrl(ml));
            _ = panel.Handle;
            var canvas = Field<CanvasImage>(panel, "canvas");
            var message = Field<Label>(panel, "lblMessage");
            // what the offline button does with the image the operator picked
            using var image = MLTests.NewImage();
            typeof(CtrlMLRunBase).GetMethod("Detect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { image.ConvertRGBImageToHImage() });
            Assert.True(WaitFor(() => { Application.DoEvents(); return canvas.MAP != null && message.Text != ""; }));
            Assert.Equal("D1 NG", message.Text);
            Assert.Equal(64, canvas.MAP.Width);
            Assert.Equal(2, canvas.Elements.OfType<PolygonResultDisplay>().Count());
            panel.Dispose();
        }

        /// <summary>PLC whose register areas are arrays in memory</summary>
        [Device("UT_Plc", "test plc", DeviceAttributeType.Device)]
        private class MemoryPlc : PLCBase
        {
            public Dictionary<string, int[]> Areas = new Dictionary<string, int[]> { ["4"] = new int[64] };

            public override List<int> GetMonitorValues(int startAddress, int length) => Areas[PLCIConfig.RegisterCode].Skip(startAddress).Take(length).ToList();

            public override bool ReadItem(PLCItem item, out string error)
            {
                error = Areas.ContainsKey(item.RegisterCode) ? "" : "no area " + item.RegisterCode;
                if (error != "") return false;
                item.ItemValues = Areas[item.RegisterCode].Skip(item.Address).Take(item.ItemLength).ToList();
                return true;
            }

            public override bool WriteItem(PLCItem item, out string error)
            {
                error = "";
                item.ItemValues.CopyTo(Areas[item.RegisterCode], item.Address);
                return true;
            }

            protected override void Init() { }
            protected override void Stop() { }
        }

        /// <summary>IO device whose lines are arrays in memory</summary>
        [Device("UT_IO", "test io", DeviceAttributeType.Device)]
        private class MemoryIO : IODeviceBase
        {
            bool[] inputs, outputs;
            public List<(int, bool, int)> Writes = new List<(int, bool, int)>();

            public void Set(bool[] inputs, bool[] outputs)
            {
                this.inputs = inputs;
                this.outputs = outputs;
                Monitor();
            }

            public override void Monitor() => CurrentIOs =
                inputs.Select((v, i) => new IOItem { IOIndex = i, IOType = IOType.INPUT, IOValue = v ? IOValue.TRUE : IOValue.FALSE })
                .Concat(outputs.Select((v, i) => new IOItem { IOIndex = i, IOType = IOType.OUTPUT, IOValue = v ? IOValue.TRUE : IOValue.FALSE })).ToList();

            public override ResponseMessage WriteOutput(int index, bool isOpen, int elaspedTime = -1)
            {
                Writes.Add((index, isOpen, elaspedTime));
                outputs[index] = isOpen;
                Monitor();
                return new ResponseMessage(true);
            }

            protected override void Init() { }
            protected override void Stop() { }
            protected override void Pause() { }
            protected override void Resume() { }
        }

        /// <summary>Camera whose snapshot delivers a 40x30 BGR buffer on another thread, as a frame callback does</summary>
        [Device("UT_Camera", "test camera", DeviceAttributeType.Device)]
        private class MemoryCamera : CameraBase
        {
            public byte[] Bgr;
            public List<CameraOpMode> ModeChanges = new List<CameraOpMode>();

            public override void Snapshot()
            {
                if (Bgr == null) throw new InvalidOperationException("no image");
                Task.Run(() => GenerateBGRImageByArray(40, 30, Bgr, new ImageSet()));
            }

            public override void CameraOpModeChanged(CameraOpMode opMode) => ModeChanges.Add(opMode);
            public override IOperationConfig GetOperationConfigFromDevice() => null;
            public override void UploadOperationConfig(IOperationConfig config) { }
            protected override void Init() { }
            protected override void Pause() { }
            protected override void Resume() { }
        }
    }
}
