/*
 * Drives the WinForms run panels for the PLC, the IO card, the Hik camera and the Paddle ML device
 * with no user. It reaches private controls through reflection and raises their protected events.
 * The devices come from helper methods of the other test classes, and UIFactory.GetRunCtrl picks
 * each panel. Each test then checks labels, lists, lamps or the canvas after refreshing with
 * RefreshUIIn100 or pumping messages with Application.DoEvents. The Canvas collection keeps these
 * tests from running in parallel with the canvas tests, and the PLC server fixture supplies the
 * port.
 */
using System.Reflection;
using Calnoren.Common;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Device.AdlinkIODevice;
using Calnoren.Device.HikCamera;
using Calnoren.Device.Paddle;
using Calnoren.UI.Device.Winform;
using Calnoren.UI.Model.Winform;
using PLC_ModbusTcp;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;
using static Calnoren.Tests.CommonTests;
using static Calnoren.Tests.UIModelTests;

namespace Calnoren.Tests
{
    // not beside the canvas tests: their element state changes reach the camera panel's canvas
    [Collection("Canvas")]
    public class RunPanelTests : IClassFixture<PlcServer>
    {
        private readonly PlcServer server;

        public RunPanelTests(PlcServer server) => this.server = server;

        /// <summary>
        /// Walks from the runtime type up through base types until a private instance field of that
        /// name is found, so controls declared on a base panel are found too. The loop has no other
        /// exit, so a name that is nowhere reaches a null type and throws.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); ; t = t.BaseType)
                if (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) is FieldInfo f)
                    return (T)f.GetValue(o);
        }

        /// <summary>
        /// The button's protected OnClick is raised by name, so the panel's Click handler runs on
        /// this test's thread.
        /// </summary>
        static void Click(Control panel, string button) => Raise(Field<Button>(panel, button), "OnClick", EventArgs.Empty);

        [Fact]
        public void PlcPanelReadsAndWritesAnItemAndListsTheMonitoredValues()
        {
            // the PLC polls holding registers 100-103
            var plc = PLCTests.OpenPlc(server.Port);
            var panel = Assert.IsType<PLCRunCtrl>(UIFactory.GetRunCtrl(plc));
            var values = Field<TextBox>(panel, "txtValues");
            var message = Field<Label>(panel, "lblMessage");
            // The panel starts on register code 4, holding registers.
            Assert.Equal("4", Field<TextBox>(panel, "txtRegisterCode").Text);
            Field<TextBox>(panel, "txtAddress").Text = "100";
            Field<TextBox>(panel, "txtLength").Text = "2";
            values.Text = "7, 8";
            Click(panel, "btnWrite");
            values.Text = "";
            Click(panel, "btnRead");
            // Read shows the values joined by commas without spaces, so "7, 8" comes back as
            // "7,8".
            Assert.Equal("7,8", values.Text);
            Assert.StartsWith("读取成功", message.Text);

            // the device's error and a value that is no number are shown, not thrown
            values.Text = "x";
            // "x" is not a number; the panel shows an error message instead of throwing.
            Click(panel, "btnWrite");
            Assert.StartsWith("异常信息", message.Text);
            Field<TextBox>(panel, "txtAddress").Text = "10000";
            Click(panel, "btnRead");
            Assert.Contains("异常码02", message.Text);

            // the values the open PLC polls are listed by address
            var list = Field<ListBox>(panel, "lstMonitorValues");
            // The panel is refreshed by hand on each poll. Each entry is 40000 plus the register
            // number and its value after a full-width colon, so 100 and 101 show the 7 and 8
            // written above.
            Assert.True(WaitFor(() =>
            {
                panel.RefreshUIIn100();
                return list.Items.Cast<string>().SequenceEqual(new[] { "40100：7", "40101：8", "40102：0", "40103：0" });
            }));
            plc.StateChange(DeviceState.DSClose);
        }

        [Fact]
        public void IOPanelLampsFollowTheCardAndDoubleClickTogglesAnOutput()
        {
            var io = AdlinkIOTests.OpenCard(c => c.IODefinitionCollection.Add(new IODefinition { IOIndex = 1, Description = "door" }));
            // the stand-in card wires output 1 back to input 1
            io.WriteOutput(1, true);
            Assert.True(WaitFor(() => AdlinkIOTests.Line(io, 1)));
            var panel = Assert.IsType<AdlinkIODeviceRunCtrl>(UIFactory.GetRunCtrl(io));
            panel.RefreshUIIn100();
            var inputs = Field<FlowLayoutPanel>(panel, "flpInputs").Controls.Cast<IOIndicatorCtrl>().ToList();
            var outputs = Field<FlowLayoutPanel>(panel, "flpOutputs").Controls.Cast<IOIndicatorCtrl>().ToList();
            // IsOn is nullable; the first two lamps must read false for index 0 and true for index
            // 1 on both sides.
            Assert.Equal(new bool?[] { false, true }, inputs.Take(2).Select(l => l.IsOn));
            Assert.Equal(new bool?[] { false, true }, outputs.Take(2).Select(l => l.IsOn));
            // The description from OpenCard's IO definition is appended after the type and index.
            Assert.Equal("INPUT 1 door", inputs[1].Desc);

            // double-clicking the lit output switches it off, and the lamps follow the card
            Raise(Field<Panel>(outputs[1], "plStatus"), "OnDoubleClick", EventArgs.Empty);
            Assert.True(WaitFor(() => !AdlinkIOTests.Line(io, 1)));
            panel.RefreshUIIn100();
            // After the refresh both lamps are off, because input 1 follows output 1 on the card.
            Assert.False(outputs[1].IsOn);
            Assert.False(inputs[1].IsOn);
            io.StateChange(DeviceState.DSClose);
        }

        [Fact]
        public void CameraPanelShowsTheSnapshotAndSwitchesContinuousMode()
        {
            var dir = NewTempDir();
            var camera = HikCameraTests.NewCamera(dir);
            var panel = Assert.IsType<HikCameraRunCtrl>(UIFactory.GetRunCtrl(camera));
            // as in the main window: the panel has its window, images arrive on the camera's thread
            _ = panel.Handle;
            var canvas = Field<CanvasImage>(panel, "canvas");
            var continuous = Field<Button>(panel, "btnContinuous");

            // a snapshot of a camera that is not open fails, and the panel says so
            Click(panel, "btnSnapshot");
            Assert.StartsWith("异常信息", Field<Label>(panel, "lblMessage").Text);

            camera.StateChange(DeviceState.DSInit);
            camera.StateChange(DeviceState.DSOpen);
            // With green 8y and blue 6x, pixel (10, 10) is (200, 80, 60), the colour checked after
            // the snapshot.
            Environment.SetEnvironmentVariable("CALNOREN_HIK_IMAGE", HikCameraTests.SaveImage(dir, "frame.png", (x, y) => Color.FromArgb(200, y * 8, x * 6)));
            try
            {
                Click(panel, "btnSnapshot");
                // DoEvents pumps the messages, so updates marshalled from the camera's thread
                // reach the canvas.
                Assert.True(WaitFor(() => { Application.DoEvents(); return canvas.MAP?.Width == 24; }));
                Assert.Equal(Color.FromArgb(200, 80, 60).ToArgb(), canvas.MAP.GetPixel(10, 10).ToArgb());
            }
            finally
            {
                // Clearing the variable keeps later tests from getting this file as their frame.
                Environment.SetEnvironmentVariable("CALNOREN_HIK_IMAGE", null);
            }

            Click(panel, "btnContinuous");
            Assert.Equal(CameraOpMode.ContinuousMode, camera.OpMode);
            // The button text switches with the mode, so both clicks are checked against OpMode
            // and the caption.
            Assert.Equal("停止连续", continuous.Text);
            Click(panel, "btnContinuous");
            Assert.Equal(CameraOpMode.SingleSnapShot, camera.OpMode);
            Assert.Equal("连续采集", continuous.Text);
            // closed as the main window closes it: its canvas, which hears every element's state
            // change, no longer invokes onto this test's thread
            panel.Dispose();
            camera.StateChange(DeviceState.DSClose);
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
            // Detect is a non-public member of CtrlMLRunBase, so it is called through reflection
            // with the picture turned into a Halcon image.
            typeof(CtrlMLRunBase).GetMethod("Detect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { image.ConvertRGBImageToHImage() });
            Assert.True(WaitFor(() => { Application.DoEvents(); return canvas.MAP != null && message.Text != ""; }));
            // The result text, a 64-pixel-wide image and two polygon boxes on the canvas must all
            // appear for the detection to count as shown.
            Assert.Equal("D1 NG", message.Text);
            Assert.Equal(64, canvas.MAP.Width);
            Assert.Equal(2, canvas.Elements.OfType<PolygonResultDisplay>().Count());
            panel.Dispose();
        }
    }
}
