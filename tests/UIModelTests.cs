/*
 * Drives WinForms controls without a message loop by calling Control's protected On* handlers
 * through reflection, and paints them into bitmaps whose pixels are then checked. Canvas positions
 * pass through the canvas Matrix: Scr maps image points to control pixels, so Click and Drag land
 * on chosen image positions. The tests cover the image canvas (fitting, zoom, pan, drawing and
 * editing shapes, result overlays, grid), the IO lamp, the image panel, menu-page creation and the
 * offline image dialog. All of them sit in the "Canvas" xUnit collection, so they never run in
 * parallel with other tests in that collection.
 */
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Tests
{
    /// <summary>
    /// MenuNodeFactoryCreatesTaggedPage asks the factory for this code and expects exactly this
    /// type back, with MenuCode set to it.
    /// </summary>
    [MenuNode("UT_Page", "test page", 1, TopMenu.Device, MenuNodeType.Node)]
    public class UtMenuPage : MenuFormBase
    {
        /// <summary>
        /// Counts OnProcessUpdated calls; one DownloadProcess before the page has a window must
        /// leave it at 1.
        /// </summary>
        public int Updates;
        public override void OnProcessUpdated() => Updates++;
    }

    /// <summary>A subclass inherits the page's attribute.</summary>
    public class UtMenuPageChild : UtMenuPage { }

    [Collection("Canvas")]
    public class UIModelTests
    {
        // The controls' own protected handlers, as a window message would call them.
        internal static void Raise(Control c, string name, EventArgs e) =>
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });

        /// <summary>
        /// Builds a single-click MouseEventArgs and calls the handler named "OnMouse" plus what, so
        /// "Wheel" reaches OnMouseWheel; a delta of 120 is one wheel notch.
        /// </summary>
        static void Mouse(Control c, string what, Point p, MouseButtons b = MouseButtons.Left, int delta = 0) =>
            Raise(c, "OnMouse" + what, new MouseEventArgs(b, 1, p.X, p.Y, delta));

        /// <summary>
        /// The graphics are disposed before the bitmap is returned, and the caller owns that
        /// bitmap. The clip rectangle covers the whole control, so every element is drawn.
        /// </summary>
        static Bitmap Paint(Control c)
        {
            var bmp = new Bitmap(c.Width, c.Height);
            using (var g = Graphics.FromImage(bmp))
                Raise(c, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, c.Width, c.Height)));
            return bmp;
        }

        /// <summary>
        /// With the fitted matrix of scale 2 and no offset, image point (150, 50) becomes control
        /// pixel (300, 100). The result is rounded to whole pixels.
        /// </summary>
        static Point Scr(CanvasImage c, float x, float y)
        {
            var p = new[] { new PointF(x, y) };
            c.Matrix.TransformPoints(p);
            return Point.Round(p[0]);
        }

        /// <summary>
        /// A button-less move comes first, as a real pointer would hover, then press and release at
        /// the same point.
        /// </summary>
        static void Click(CanvasImage c, float x, float y, MouseButtons b = MouseButtons.Left)
        {
            Mouse(c, "Move", Scr(c, x, y), MouseButtons.None);
            Mouse(c, "Down", Scr(c, x, y), b);
            Mouse(c, "Up", Scr(c, x, y), b);
        }

        /// <summary>
        /// The second move carries the left button, so the canvas sees a held drag rather than a
        /// hover.
        /// </summary>
        static void Drag(CanvasImage c, float x1, float y1, float x2, float y2)
        {
            Mouse(c, "Move", Scr(c, x1, y1), MouseButtons.None);
            Mouse(c, "Down", Scr(c, x1, y1));
            Mouse(c, "Move", Scr(c, x2, y2));
            Mouse(c, "Up", Scr(c, x2, y2));
        }

        /// <summary>400x300 canvas with a 200x150 image (red left half, blue right half): fitted at scale 2.</summary>
        static CanvasImage NewCanvas(Color? fill = null, int w = 200, int h = 150)
        {
            var image = new Bitmap(w, h);
            using (var g = Graphics.FromImage(image))
            {
                // With no fill, the image is blue with the left half painted red. With a fill, the
                // whole image is that colour.
                g.Clear(fill ?? Color.Blue);
                if (fill == null) g.FillRectangle(Brushes.Red, 0, 0, w / 2, h);
            }
            // The size is set before LoadImage because the fit is worked out from it: 400/200 and
            // 300/150 both give scale 2.
            var canvas = new CanvasImage { Size = new Size(400, 300) };
            canvas.LoadImage(image);
            return canvas;
        }

        /// <summary>
        /// Sums the absolute RGB differences and ignores alpha. For example, (200, 0, 0) against
        /// red differs by 55 and passes the default 60.
        /// </summary>
        static bool Near(Color c, Color want, int tol = 60) =>
            Math.Abs(c.R - want.R) + Math.Abs(c.G - want.G) + Math.Abs(c.B - want.B) <= tol;

        [Fact]
        public void CanvasLoadFitsZoomsAboutCursorAndPans()
        {
            var canvas = NewCanvas();
            // Matrix elements for scale 2 with zero offset.
            Assert.Equal(new[] { 2f, 0, 0, 2, 0, 0 }, canvas.Matrix.Elements);
            var shot = Paint(canvas);
            // Pixel (2, 150) maps to image (1, 75) in the red half, and (350, 150) maps to image
            // (175, 75) in the blue half.
            Assert.True(Near(shot.GetPixel(2, 150), Color.Red) && Near(shot.GetPixel(350, 150), Color.Blue));
            string colour = null;
            canvas.OnMouseLocationUpdated = (s, m, c) => colour = c;
            // A move over pixel (0, 0) reports the image colour there as a lowercase ARGB hex
            // string.
            Mouse(canvas, "Move", new Point(0, 0), MouseButtons.None);
            Assert.Equal("ffff0000", colour);

            // One notch up at (300, 100) multiplies the scale by 1.1, from 2 to 2.2. The offsets
            // become 300 − 150·2.2 = −30 and 100 − 50·2.2 = −10, so image (150, 50) stays under
            // the cursor.
            Mouse(canvas, "Wheel", new Point(300, 100), MouseButtons.None, 120);
            Assert.Equal(2.2f, canvas.Matrix.Elements[0], 3);
            Assert.Equal(new Point(300, 100), Scr(canvas, 150, 50));

            // With no draw template, a drag pans by the pointer's travel of (30, 20), moving image
            // (150, 50) from (300, 100) to (330, 120).
            Mouse(canvas, "Down", new Point(10, 10));
            Mouse(canvas, "Move", new Point(40, 30));
            Mouse(canvas, "Up", new Point(40, 30));
            Assert.Equal(new Point(330, 120), Scr(canvas, 150, 50));
        }

        [Fact]
        public void CanvasDrawsRectangleCircleAndPolygonOnceEach()
        {
            var canvas = NewCanvas();
            var created = new List<IShapeElement>();
            // Records each finished shape in the order the canvas reports it.
            canvas.OnNewElementCreateDone = e => { created.Add(e); return true; };
            var rect = new ROI_Rectangle();
            // Setting, clearing and setting the template again must still yield only one
            // rectangle.
            canvas.DrawTemplate = rect;
            canvas.DrawTemplate = null;
            canvas.DrawTemplate = rect;
            // Two clicks span the rectangle corner to corner: (20, 20) and (60, 50) give width 40
            // and height 30.
            Click(canvas, 20, 20);
            Mouse(canvas, "Move", Scr(canvas, 40, 40), MouseButtons.None);
            Click(canvas, 60, 50);
            Assert.Equal(new RectangleF(20, 20, 40, 30), Assert.IsType<ROI_Rectangle>(Assert.Single(canvas.Elements)).DisplayRect);

            canvas.DrawTemplate = new ROI_Circle();
            // The first click sets the centre and the second sets a point on the edge, so the
            // radius is 170 − 150 = 20.
            Click(canvas, 150, 75);
            Click(canvas, 170, 75);
            var circle = Assert.IsType<ROI_Circle>(canvas.Elements[1]);
            Assert.Equal((150.0, 75.0, 20f), (circle.Center.X, circle.Center.Y, circle.Radius));
            // the template shows no copy of the finished circle
            canvas.Elements.Remove(circle);
            // Pixel (340, 150) is image (170, 75), on the finished circle's edge. With the circle
            // removed it must show the blue image, not a leftover template outline.
            Assert.True(Near(Paint(canvas).GetPixel(340, 150), Color.Blue));
            canvas.Elements.Add(circle);

            canvas.DrawTemplate = new ROI_Polygon();
            foreach (var p in new[] { new PointF(10, 100), new PointF(60, 100), new PointF(60, 140) })
                Click(canvas, p.X, p.Y);
            // The right click ends the polygon without adding its own point, so only the three
            // left clicks remain.
            Click(canvas, 30, 130, MouseButtons.Right);
            var polygon = Assert.IsType<ROI_Polygon>(canvas.Elements[2]);
            Assert.Equal(new[] { new PointF(10, 100), new PointF(60, 100), new PointF(60, 140) }, polygon.CreatePoints);
            // The callback fired once per shape, in the same order as Elements.
            Assert.Equal(canvas.Elements, created);
            Assert.Equal(3, canvas.Elements.Select(e => e.ID).Distinct().Count());

            // a shape taken back as template returns as the same element
            var id = polygon.ID;
            canvas.DrawTemplate = polygon;
            // Taking an existing shape as template removes it from Elements until it is finished
            // again.
            Assert.Equal(2, canvas.Elements.Count);
            Click(canvas, 150, 140, MouseButtons.Right);
            Assert.Equal(id, canvas.Elements[2].ID);
            // Pixel (60, 200) is image (30, 100), on the returned polygon's top edge.
            Assert.True(Near(Paint(canvas).GetPixel(60, 200), Color.Lime, 100));
        }

        [Fact]
        public void CanvasSelectsMovesResizesAndDeletesShape()
        {
            var canvas = NewCanvas();
            var rect = new ROI_Rectangle("r", new RectangleF(20, 20, 40, 30));
            canvas.Elements.Add(rect);
            canvas.Elements.Add(new ROI_Rectangle("other", new RectangleF(120, 20, 40, 30)));
            // Pressing inside the first rectangle selects it and drags it by (10, 10). The second
            // rectangle is untouched.
            Drag(canvas, 40, 35, 50, 45);
            Assert.Equal(new RectangleF(30, 30, 40, 30), rect.DisplayRect);
            Assert.Equal((ElementState.Selected, MouseState.Normal), (rect.State, canvas.MouseState));

            // The moved rectangle spans x 30–70 and y 30–60. Point (69, 45) lies on its right edge
            // at mid-height, and (69, 59) lies at its bottom-right corner.
            Mouse(canvas, "Move", Scr(canvas, 69, 45), MouseButtons.None);
            Assert.Equal(Cursors.SizeWE, canvas.Cursor);
            Mouse(canvas, "Move", Scr(canvas, 69, 59), MouseButtons.None);
            Assert.Equal(Cursors.SizeNWSE, canvas.Cursor);
            // The corner goes to the pointer position, not by the drag offset: (90, 80) gives 90 −
            // 30 = 60 by 80 − 30 = 50, not 61 by 51.
            Drag(canvas, 69, 59, 90, 80);
            Assert.Equal(new RectangleF(30, 30, 60, 50), rect.DisplayRect);
            Assert.Equal(MouseState.Normal, canvas.MouseState);

            canvas.OnCanvasKeyDown(null, new KeyEventArgs(Keys.Delete));
            Assert.Equal("other", Assert.Single(canvas.Elements).ID);
            // panning works again after the edit
            Mouse(canvas, "Down", new Point(300, 260));
            Mouse(canvas, "Move", new Point(320, 270));
            Mouse(canvas, "Up", new Point(320, 270));
            Assert.Equal(new[] { 20f, 10f }, canvas.Matrix.Elements.Skip(4));
        }

        [Fact]
        public void CanvasShowsResultsTextIndicatorsCrosshairsDistanceAndMap()
        {
            var canvas = NewCanvas(Color.Black);
            var defect = new DefectDetail { Rect = new PointRectangle(10, 10, 40, 20) };
            var polygonDefect = new DefectDetail { Points = new List<PointF> { new(60, 10), new(90, 10), new(90, 40), new(60, 40) } };
            polygonDefect.RefreshRectByPoints();
            var thumb = new Bitmap(10, 10);
            using (var g = Graphics.FromImage(thumb)) g.Clear(Color.Magenta);
            // The first number of each tuple picks the indicator kind (0 point, 1 line, 2
            // polygon), as the next assertion checks, and the rest are image coordinates. For
            // example, point (30, 100) is checked at pixel (60, 200).
            var indicators = new[] { new List<double> { 0, 30, 100 }, new List<double> { 1, 60, 130, 190, 130 }, new List<double> { 2, 100, 60, 140, 60, 140, 90 } }
                .Select(IndicatorFactory.GetIndicatorByTuple).ToList();
            Assert.Equal(new[] { typeof(PointIndicator), typeof(LineIndicator), typeof(PolygonIndicator) }, indicators.Select(i => i.GetType()));
            foreach (var e in new IShapeElement[] {
                new RectResultDisplay(defect, "scratch", Color.Red, false, 10),
                new PolygonResultDisplay(polygonDefect, "dent", Color.Orange, true, 10) { State = ElementState.Selected },
                new TextDisplay("OK", 150, 0, 10, Color.White, Color.Yellow),
                new TextDisplay { StartLineForAnotherColumns = 1 },
                new CrossHair(new PointF(170, 100)),
                new DistanceIndicator { StartPoint = new CustomizedPoint(10, 70), EndPoint = new CustomizedPoint(90, 70), Offset = 10, DistanceText = "80" },
                new MapDisplay(thumb, new PointF(185, 135)) }.Concat(indicators))
                canvas.Elements.Add(e);
            var shot = Paint(canvas);
            Assert.True(Near(shot.GetPixel(60, 20), Color.Red), "rect result");
            Assert.True(Near(shot.GetPixel(150, 50), Color.Orange, 150), "polygon result");
            Assert.True(shot.GetPixel(295, 60).R > 60 && shot.GetPixel(295, 60).B < 30, "text background");
            // Pixel (340, 180) is image (170, 90), on the vertical line of the crosshair centred
            // at (170, 100).
            Assert.True(Near(shot.GetPixel(340, 180), Color.Lime, 100), "crosshair");
            Assert.True(Near(shot.GetPixel(20, 163), Color.Lime, 100), "distance");
            Assert.True(Near(shot.GetPixel(375, 275), Color.Magenta), "map");
            // The remaining probes sit on each indicator: line y 130 at image x 150, and polygon
            // edge y 60 at image x 120.
            Assert.True(Near(shot.GetPixel(60, 200), Color.Lime, 100), "point");
            Assert.True(Near(shot.GetPixel(300, 260), Color.Lime, 100), "line");
            Assert.True(Near(shot.GetPixel(240, 120), Color.Lime, 100), "polygon");
        }

        [Fact]
        public void GridCtrlShowsGridOverlayOnCanvas()
        {
            var canvas = NewCanvas(Color.White);
            // The grid control only reports changes through these callbacks, which copy each value
            // onto the canvas.
            var grid = new GridCtrl { IsShowGridChanged = v => canvas.ShowGrid = v, GridValueChanged = v => canvas.GridValue = v };
            ((CheckBox)grid.Controls.Find("chkShowGrid", true)[0]).Checked = true;
            ((TrackBar)grid.Controls.Find("tbGridValue", true)[0]).Value = 5;
            var shot = Paint(canvas);
            // centre lines at map 100 / 75, then every 100 / 5 = 20
            Assert.True(shot.GetPixel(160, 20).G < 200 && shot.GetPixel(20, 110).G < 200);
            // Image x 90 falls between lines and stays white.
            Assert.True(Near(shot.GetPixel(180, 20), Color.White, 10));
            // a small image (the step once divided by zero)
            var small = NewCanvas(Color.White, 40, 30);
            small.ShowGrid = true;
            small.GridValue = 1;
            // With a 40x30 image and value 1, painting must complete and leave off-line pixels
            // white.
            Assert.True(Near(Paint(small).GetPixel(50, 50), Color.White, 10));
        }

        [Fact]
        public void CanvasBranchesCancelEmptyIndicatorAndZeroSize()
        {
            var canvas = NewCanvas();
            canvas.DrawTemplate = new ROI_Polygon();
            Click(canvas, 10, 10);
            // Escape is pressed after one point. The later click and right click add no element,
            // and a second right click leaves no template and the mouse state Normal.
            canvas.OnCanvasKeyDown(null, new KeyEventArgs(Keys.Escape));
            Click(canvas, 20, 20);
            Click(canvas, 30, 30, MouseButtons.Right);
            Assert.Empty(canvas.Elements);
            Click(canvas, 30, 30, MouseButtons.Right);
            Assert.Equal((null, MouseState.Normal), (canvas.DrawTemplate, canvas.MouseState));
            Assert.Null(IndicatorFactory.GetIndicatorByTuple(new List<double>()));

            // A zero-sized canvas must load an image and take a mouse move without throwing. Once
            // sized 40x40, a 20x10 image fits at the smaller of 40/20 and 40/10, which is 2.
            var hidden = new CanvasImage { Size = Size.Empty };
            hidden.LoadImage(new Bitmap(20, 10));
            Mouse(hidden, "Move", new Point(5, 5), MouseButtons.None);
            hidden.Size = new Size(40, 40);
            hidden.LoadImage(new Bitmap(20, 10));
            Assert.Equal(2f, hidden.Matrix.Elements[0]);
        }

        [Fact]
        public void IOIndicatorShowsStateAndReportsDoubleClick()
        {
            var got = new List<string>();
            var colours = new[] { new IOIndicatorCtrl(true, "on", 3) { Name = "in3" }, new IOIndicatorCtrl(false, "off", 4) { Name = "in4" }, new IOIndicatorCtrl() { Name = "unknown" } }
                .Select(io =>
                {
                    // The handler receives the control name, the state and the index given to the
                    // constructor.
                    io.OnIODoubleClick += (n, on, i) => got.Add($"{n}:{on}:{i}");
                    var lamp = io.Controls.Find("plStatus", true)[0];
                    Raise(lamp, "OnDoubleClick", EventArgs.Empty);
                    // The colour is read from inside the painted lamp.
                    return Paint(lamp).GetPixel(14, 20);
                }).ToList();
            // On shows light green, off shows gray, and the parameterless lamp keeps the system
            // control colour and reports no double click.
            Assert.Equal(new[] { Color.LightGreen.ToArgb(), Color.Gray.ToArgb(), SystemColors.Control.ToArgb() }, colours.Select(c => c.ToArgb()));
            Assert.Equal(new[] { "in3:True:3", "in4:False:4" }, got);
        }

        [Fact]
        public void ImagePanelZoomsAboutCursorAndPans()
        {
            using var form = new Form { ClientSize = new Size(400, 300) };
            var panel = new ImagePanel { Size = new Size(376, 283) };
            form.Controls.Add(panel);
            panel.LoadImage(new Bitmap(100, 100));
            // Showing the form and pumping messages lets the panel lay out its picture box before
            // the bounds are read.
            form.Show();
            Application.DoEvents();
            var pb = panel.Controls.Find("pbImage", true)[0];
            var before = pb.Bounds;
            // One notch scales the picture box by 1.1, within a pixel, and shifts it so the image
            // point under (100, 50) stays put.
            Mouse(pb, "Wheel", new Point(100, 50), MouseButtons.None, 120);
            // the image point under the cursor stays there
            Assert.InRange(pb.Width, before.Width * 1.1 - 1, before.Width * 1.1);
            Assert.InRange(pb.Left + 100.0 * pb.Width / before.Width - (before.Left + 100), -1, 1);
            Assert.InRange(pb.Top + 50.0 * pb.Height / before.Height - (before.Top + 50), -1, 1);
            var zoomed = pb.Location;
            // This moves the real screen pointer. Between press and move, both it and the event
            // points travel (30, 20), and the picture box must shift by exactly that.
            Cursor.Position = new Point(50, 50);
            Mouse(pb, "Down", new Point(10, 10));
            Cursor.Position = new Point(80, 70);
            Mouse(pb, "Move", new Point(40, 30));
            Mouse(pb, "Up", new Point(40, 30));
            Assert.Equal(new Point(zoomed.X + 30, zoomed.Y + 20), pb.Location);
        }

        [Fact]
        public void MenuNodeFactoryCreatesTaggedPage()
        {
            var page = Assert.IsType<UtMenuPage>(MenuNodeFactory.GetMenuFrm("UT_Page", out _));
            Assert.Equal("UT_Page", page.MenuCode);
            // before the page has a window the update runs in place
            page.DownloadProcess((IProcess)new NullProxy().GetTransparentProxy());
            Assert.Equal(1, page.Updates);
        }

        [Fact]
        public void OfflineImageDialogGivenAFileThatIsNoImageEndsCancelled()
        {
            var file = Path.Combine(CommonTests.NewTempDir(), "notes.txt");
            File.WriteAllText(file, "no image");
            using var frm = new Calnoren.UI.Model.Winform.Dialog.OfflineImageFrm();
            ((OpenFileDialog)typeof(Calnoren.UI.Model.Winform.Dialog.OfflineImageFrm).GetField("openFileDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm)).FileName = file;
            // the operator accepts the file dialog, then the message that the file is no image
            var answered = new List<string>();
            // While ShowDialog runs its modal loop, the timer ticks and accepts whichever dialog
            // has opened above the form.
            using var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The last open form is the newest one. The dialog under test is skipped, so the
                // timer never closes it.
                if (Application.OpenForms.Cast<Form>().LastOrDefault() is Form top && top != frm)
                {
                    answered.Add(top.GetType().Name);
                    top.AcceptButton.PerformClick();
                }
            };
            timer.Start();
            // A file that is not an image leaves the dialog cancelled with no image loaded.
            Assert.Equal(DialogResult.Cancel, frm.ShowDialog());
            Assert.Null(frm.HImg);
            Assert.Equal(new[] { "DialogForm", "MessageBoxForm" }, answered);
        }

        /// <summary>
        /// Stands in for IProcess: each intercepted call is answered by a ReturnMessage with a null
        /// return value and no out arguments.
        /// </summary>
        private class NullProxy : RealProxy
        {
            public NullProxy() : base(typeof(IProcess)) { }
            public override IMessage Invoke(IMessage msg) => new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);
        }
    }
}
