/*
 * Shows a bitmap under a pan-and-zoom view transform as a Windows Forms control, and lets the user
 * draw, select, move and resize shape elements over it. Matrix maps image (map) coordinates to
 * screen coordinates: OnPaint applies it to the buffered graphics, and ToMapPoint inverts a copy
 * so the mouse handlers work in image pixels. Mouse input is routed by MouseState. In Normal a
 * left drag pans and the wheel zooms around the cursor; SelectionZone drags a selection rectangle;
 * New forwards input to DrawTemplate until a finished shape is cloned into Elements. Elements
 * report their state changes through EventRouter, and OnElementChangeMouseState turns them into
 * MouseState and cursor changes.
 */
#region using

using Calnoren.Common.Helper;
using Calnoren.Common.Interface;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// Map coordinates used throughout equal pixel coordinates of MAP, because OnPaint draws MAP at
    /// the map origin at its own size.
    /// </summary>
    public class CanvasImage : UserControl
    {
        #region 变量

        /// <summary>
        /// View transform from map to screen coordinates. Scale and Translate on it use the default
        /// prepend order, so translations passed to it are in map units. SetMapSize and
        /// SetScreenSize replace it with a new instance.
        /// </summary>
        public Matrix Matrix { get; set; } = new Matrix();

        /// <summary>
        /// Shapes already finished. OnPaint draws those that are enabled and showing, and
        /// left-button presses are passed to every element. MouseMove, the Normal case of
        /// OnElementChangeMouseState and the Escape reset iterate over a ToList copy; the other
        /// loops enumerate the collection directly.
        /// </summary>
        public ObservableCollection<IShapeElement> Elements { get; set; } = new ObservableCollection<IShapeElement>();



        /// <summary>
        /// Selection rectangle in map coordinates, normalised in Canvas_MouseMove to a non-negative
        /// width and height. It is painted while MouseState is SelectionZoneDoing and tested
        /// against each element on release.
        /// </summary>
        private RectangleF _selectionRect = new RectangleF();
        /// <summary>
        /// Backing field of DrawTemplate, the shape being drawn; null when no drawing mode is
        /// active.
        /// </summary>
        private IShapeElement drawTemplate = null;
        /// <summary>
        /// ID of the element that last reported Selected; the Delete key removes the element with
        /// this ID.
        /// </summary>
        private string currentElementId = "";


        /// <summary>
        /// True between a left button press and its release; in Normal state it turns mouse moves
        /// into panning.
        /// </summary>
        private bool _isMouseBtnPressing = false;


        /// <summary>
        /// Background image. OnPaint draws it at the map origin at its own pixel size, and
        /// MouseMove reads pixels from it. When it is null, painting skips both image and grid, and
        /// SetScreenSize does nothing.
        /// </summary>
        public Bitmap MAP
        {
            get;
            set;
        } = new Bitmap(10, 10);




        #endregion
        #region 事件

        /// <summary>
        /// Raised with the new value each time the MouseState setter accepts a change.
        /// </summary>
        public Action<EnumHelper.MouseState> OnMouseStateChanged;
        /// <summary>
        /// Raised on every mouse move with the screen point, the map point and the Name of the MAP
        /// pixel colour under the cursor.
        /// </summary>
        public Action<Point, PointF, string> OnMouseLocationUpdated;
		/// <summary>
		/// Raised by the DrawTemplate setter with the new template, or null, before the canvas
		/// changes its mode.
		/// </summary>
		public Action<IShapeElement> DrawTemplateChanged=null;
		/// <summary>
		/// Raised after a finished shape has been cloned into Elements, with that clone as
		/// argument.
		/// </summary>
		public Func<IShapeElement, bool> OnNewElementCreateDone;
        public Action<IShapeElement> SetElementDevicePara;
        public Action<IShapeElement> SetDeviceByElement;

        #endregion
        #region 参数



        /// <summary>
        /// Start of the current drag. It holds screen coordinates while panning in Normal state and
        /// map coordinates while dragging a selection, so each user converts it to match.
        /// </summary>
        private PointF startPoint;
        /// <summary>
        /// Latest drag point, in the same coordinate space as startPoint for the active mode.
        /// </summary>
        private PointF currentPoint;



        //!----------菜单设置map相关------------


        private bool _firstLoad = true;



        private object _mapLoadLock = new object();


        private ManualResetEvent _mapLoadHandler = new ManualResetEvent(true);
        private ManualResetEvent _mapUsingHandler = new ManualResetEvent(false);
        /// <summary>
        /// Static, so one Control key state is shared by all CanvasImage instances. The key
        /// handlers set it, and the selection and deselection code read it to add to the current
        /// selection rather than replace it.
        /// </summary>
        public static bool _isCtrlDown;

        private System.ComponentModel.IContainer components = null;

        #endregion
        #region 构造器

        public CanvasImage()
        {
            InitializeComponent();
            DoubleBuffered = true;
            SetStyle (ControlStyles.OptimizedDoubleBuffer |    //使用双缓冲
                   ControlStyles.ResizeRedraw |  //在调整控件大小时重绘控件
                   ControlStyles.AllPaintingInWmPaint,  //控件将忽略 WM_ERASEBKGND 窗口消息以减少闪烁
                   true);
            // The key handlers only receive keys while the control has focus.
            MouseWheel += Canvas_MouseWheel;
            KeyDown += OnCanvasKeyDown;
            KeyUp += OnCanvasKeyUp;
            KeyPress += OnCanvasKeyPressed;
            MouseDoubleClick += Canvas_MouseDoubleClick;
            MouseDown += Canvas_MouseDown;
            MouseMove += Canvas_MouseMove;
            MouseUp += Canvas_MouseUp;
            // Element state changes arrive through EventRouter rather than through the control's
            // own events. Removing the handler before adding it leaves a single registration of
            // this instance's handler.
            EventRouter.ChangeElementsMouseState -= OnElementChangeMouseState;
            EventRouter.ChangeElementsMouseState += OnElementChangeMouseState;
        }


        #endregion
        #region 绘图集合

        private void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion
        #region 鼠标状态

        private EnumHelper.MouseState mouseState = EnumHelper.MouseState.Normal;

        /// <summary>
        /// Current interaction mode, which steers every mouse handler. The setter ignores equal
        /// values and any change while DrawTemplate is set, so OnMouseStateChanged fires only for
        /// accepted changes.
        /// </summary>
        public EnumHelper.MouseState MouseState
        {
            get => mouseState;
            set
            {
                if (mouseState == value) return;
                // While a template is active the mode stays as the DrawTemplate setter left it.
                // That setter assigns New before storing a template, so the switch passes when no
                // template was set before. It also clears the template before assigning Normal.
                if (DrawTemplate is not null) return;

                mouseState = value;
                OnMouseStateChanged?.Invoke(value);
            }
        }



        #endregion
        #region 绘图区绘制


        /// <summary>
        /// Paints into an off-screen BufferedGraphics and copies it to the control in one Render
        /// call. Layers go from bottom to top: background, MAP, the template, visible elements, the
        /// grid and the selection rectangle. All of them are drawn under Matrix, so they pan and
        /// zoom together. Any exception ends the paint silently.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Rectangle rectangle = ClientRectangle;
                Graphics g = e.Graphics;
                BufferedGraphicsContext currentContext = BufferedGraphicsManager.Current;
                BufferedGraphics myBuffer = currentContext.Allocate(g, rectangle);
                Graphics g2 = myBuffer.Graphics;
                // Speed-oriented settings. Nearest-neighbour interpolation keeps each image pixel
                // a sharp square when zoomed in.
                g2.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                g2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
                g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g2.Clear(BackColor);
                // From here on, drawing coordinates are map coordinates, and Matrix turns them
                // into screen pixels.
                g2.MultiplyTransform(Matrix);
                if (MAP != null)
                {
                    try
                    {
                        // Drawn at the origin at its own size, which is what lets MouseMove treat
                        // a map point as a pixel index into MAP.
                        g2.DrawImage(MAP, 0, 0, MAP.Width, MAP.Height);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    g2.Clear(this.BackColor);
                }

                // The template in progress is painted below the finished elements.
                DrawTemplate?.Draw(g2);
                foreach (var element in Elements)
                {
                    if (element.IsEnabled&& element.IsShowing)
                    {
                        element.Draw(g2);
                    }
                }
                //draw grid
                if (this.MAP!=null)
                {
                    if (ShowGrid)
                    {
                        // The two centre axes are drawn whenever ShowGrid is on, even when
                        // GridValue is 0 or less and no further lines follow. Example: a 1000 by
                        // 600 image has its centre at (500, 300).
                        int centerX = MAP.Width / 2;
                        int centerY = MAP.Height / 2;

                        var p1 = new Point[2] { new Point(0, centerY), new Point(MAP.Width, centerY) };
                        var p2 = new Point[2] { new Point(centerX, 0), new Point(centerX, MAP.Height) };

                        g2.DrawLine(this.Pen_Grid, p1[0], p1[1]);
                        g2.DrawLine(this.Pen_Grid, p2[0], p2[1]);

                        if (GridValue > 0)
                        {
                            // The spacing is 100 / GridValue pixels, at least 1, whatever the
                            // image size. Example: GridValue 5 gives 20. stepX spaces
                            // the vertical lines and stepY the horizontal ones. Each do-while
                            // draws at least one line, starting again from the centre line.
                            var stepX = Math.Max(1, _minGridStep * 10 / GridValue);
                            var stepY = stepX;

                            // With MAP 1000 by 600 and GridValue 5 (step 20), this loop draws y =
                            // 300, 280, … 20 and stops once value reaches 0. The next loop draws
                            // 300, 320, … 580 and stops at 600.
                            var value = centerY;
                            do
                            {
                                p1 = new Point[2] { new Point(0, value), new Point(MAP.Width, value) };
                                g2.DrawLine(this.Pen_Grid, p1[0], p1[1]);
                                value = value - stepY;
                            } while (value > 0);

                            value = centerY;
                            do
                            {
                                p1 = new Point[2] { new Point(0, value), new Point(MAP.Width, value) };
                                g2.DrawLine(this.Pen_Grid, p1[0], p1[1]);
                                value = value + stepY;
                            } while (value < MAP.Height);


                            // Same pattern for the vertical lines around centerX, spaced by stepX.
                            value = centerX;
                            do
                            {
                                p2 = new Point[2] { new Point(value, 0), new Point(value, MAP.Height) };
                                g2.DrawLine(this.Pen_Grid, p2[0], p2[1]);
                                value = value - stepX;
                            } while (value > 0);

                            value = centerX;
                            do
                            {
                                p2 = new Point[2] { new Point(value, 0), new Point(value, MAP.Height) };
                                g2.DrawLine(this.Pen_Grid, p2[0], p2[1]);
                                value = value + stepX;
                            } while (value < MAP.Width);

                        }
                    }
                }
                //画框选矩形
                if (MouseState == EnumHelper.MouseState.SelectionZoneDoing)
                {
                    // The rectangle is in map coordinates and drawn under Matrix, so it follows
                    // pan and zoom. The fill is blue at alpha 40 over the outline.
                    g2.DrawRectangle(Pens.AliceBlue, _selectionRect.X, _selectionRect.Y, _selectionRect.Width, _selectionRect.Height);
                    g2.FillRectangle(new SolidBrush(Color.FromArgb(40, 0, 0, 255)), _selectionRect);
                }
                // The whole frame reaches the screen in this one step.
                myBuffer.Render(g);
                g2.Dispose();
                myBuffer.Dispose();
            }
            catch (Exception exception)
            {
            }
        }
        private void halfTransparent()
        {
        }


        #endregion
        #region 绘图
        /// <summary>
        /// Template shape the user is currently drawing. Setting a template marks it New, notifies
        /// DrawTemplateChanged, switches to New mode, removes any element with the same ID from
        /// Elements and subscribes OnElementDrawDone. Setting null returns to Normal mode.
        /// Assigning the current value again does nothing.
        /// </summary>
        public IShapeElement DrawTemplate
        {
            get => drawTemplate;
            set
            {
                if (drawTemplate == value) return;
                if (value is not null) value.State = EnumHelper.ElementState.New;
				DrawTemplateChanged?.Invoke(value);
				if (value is null)
			
                {
                    // Cleared before MouseState is reset, because the MouseState setter refuses
                    // changes while a template is set.
                    drawTemplate = null;
                    MouseState = EnumHelper.MouseState.Normal;
                    return;
                }
                // Assigned before drawTemplate, so the MouseState guard still sees the previous
                // template; when that template was null, the switch to New is accepted.
                MouseState = EnumHelper.MouseState.New;
                drawTemplate = value;
                // An element in Elements with the same ID is removed, so the shape is not held
                // both as the template and as a finished element.
                var foundElement = Elements.FirstOrDefault(e => e.ID == value.ID);
                if (foundElement is not null)
                {
                    Elements.Remove(foundElement);
                }
                if (DrawTemplate is not null)
                {
                    // Unsubscribing first keeps a single OnDrawDone registration even if this
                    // template was assigned before.
                    DrawTemplate.OnDrawDone -= OnElementDrawDone;
                    DrawTemplate.OnDrawDone += OnElementDrawDone;
                }
            }
        }

        private string CurrentElementId
        {
            get => currentElementId;
            set
            {
                if (currentElementId == value) return;
                currentElementId = value;
            }
        }

        /*绘制完成时执行的函数*/
        private void OnElementDrawDone(IShapeElement ele)
        {
            // Clones the finished template so the template object can be reused. The clone joins
            // Elements as a Normal element and listeners receive it. Initial then resets the
            // template for the next shape, while DrawTemplate stays set and drawing continues.
            IShapeElement newEle = ele.Clone() as IShapeElement;
            newEle.State = EnumHelper.ElementState.Normal;
            Elements.Add(newEle);
            
							OnNewElementCreateDone?.Invoke(newEle);



            DrawTemplate.Initial();
        }

        /// <summary>
        /// Handles state changes reported by elements. A call from another thread is re-run
        /// synchronously on the UI thread through Invoke. CanStretch states only change the cursor,
        /// while active states also change MouseState. The method repaints at the end, except in
        /// the early return of the Normal case. Its MouseState assignments have no effect while
        /// DrawTemplate is set.
        /// </summary>
        private void OnElementChangeMouseState(IShapeElement ele, EnumHelper.ElementState preState, EnumHelper.ElementState curState)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    OnElementChangeMouseState(ele, preState, curState);
                }));
                return;
            }

            switch (curState)
            {
                case EnumHelper.ElementState.New:
                    MouseState = EnumHelper.MouseState.New;
                    break;
                case EnumHelper.ElementState.Selected:
                    // Selected records the element for the Delete key without changing the mode.
                    CurrentElementId = ele.ID;
                    Cursor = Cursors.Default;
                    break;
                case EnumHelper.ElementState.Moving:
                    MouseState = EnumHelper.MouseState.MoveElement;
                    Cursor = Cursors.NoMove2D;
                    break;
                case EnumHelper.ElementState.Editing:
                    MouseState = EnumHelper.MouseState.Editing;
                    Cursor = Cursors.Hand;
                    break;
                case EnumHelper.ElementState.Left:
                    MouseState = EnumHelper.MouseState.ElementResizingLeft;
                    break;
                case EnumHelper.ElementState.Right:
                    MouseState = EnumHelper.MouseState.ElementResizingRight;
                    break;
                // CanStretch states are hover feedback: only the cursor changes, and the mode
                // stays until the matching Stretching state arrives.
                case EnumHelper.ElementState.CanStretchLeft:
                    Cursor = Cursors.SizeWE;
                    break;
                case EnumHelper.ElementState.StretchingLeft:
                    MouseState = EnumHelper.MouseState.StretchingLeft;
                    Cursor = Cursors.SizeWE;
                    break;
                case EnumHelper.ElementState.CanStretchRight:
                    Cursor = Cursors.SizeWE;
                    break;
                case EnumHelper.ElementState.StretchingRight:
                    MouseState = EnumHelper.MouseState.StretchingRight;
                    Cursor = Cursors.SizeWE;
                    break;
                case EnumHelper.ElementState.CanStretchTop:
                    Cursor = Cursors.SizeNS;
                    break;
                case EnumHelper.ElementState.StretchingTop:
                    MouseState = EnumHelper.MouseState.StretchingTop;
                    Cursor = Cursors.SizeNS;
                    break;
                case EnumHelper.ElementState.CanStretchBottom:
                    Cursor = Cursors.SizeNS;
                    break;
                case EnumHelper.ElementState.StretchingBottom:
                    MouseState = EnumHelper.MouseState.StretchingBottom;
                    Cursor = Cursors.SizeNS;
                    break;
                case EnumHelper.ElementState.CanStretchLeftLowerCorner:
                    Cursor = Cursors.SizeNESW;
                    break;
                case EnumHelper.ElementState.StretchingLeftLowerCorner:
                    MouseState = EnumHelper.MouseState.StretchingLeftLowerCorner;
                    Cursor = Cursors.SizeNESW;
                    break;
                case EnumHelper.ElementState.CanStretchRightLowerCorner:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case EnumHelper.ElementState.StretchingRightLowerCorner:
                    MouseState = EnumHelper.MouseState.StretchingRightLowerCorner;
                    Cursor = Cursors.SizeNWSE;
                    break;
                case EnumHelper.ElementState.CanStretchRightUpperCorner:
                    Cursor = Cursors.SizeNESW;
                    break;
                case EnumHelper.ElementState.StretchingRightUpperCorner:
                    MouseState = EnumHelper.MouseState.StretchingRightUpperCorner;
                    Cursor = Cursors.SizeNESW;
                    break;
                case EnumHelper.ElementState.CanStretchLeftUpperCorner:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case EnumHelper.ElementState.StretchingLeftUpperCorner:
                    MouseState = EnumHelper.MouseState.StretchingLeftUpperCorner;
                    Cursor = Cursors.SizeNWSE;
                    break;
                // Selection start and end change nothing here apart from the repaint.
                case EnumHelper.ElementState.SelectStart:
                case EnumHelper.ElementState.SelectEnd:
                    break;
                case EnumHelper.ElementState.Normal:
                    // Acts only once every element is back in Normal, checked on a copy of the
                    // collection. When the last element leaves Selected, CurrentElementId is
                    // cleared and drawing mode ends. When a template is still set and the previous
                    // state was another one, the method returns early without repainting.
                    if (Elements.ToList().All(e => e.State == EnumHelper.ElementState.Normal))
                    {
                        CurrentElementId = null;
                        if (preState == EnumHelper.ElementState.Selected)
                        {
                            DrawTemplate = null;
                        }
                        else if (DrawTemplate is not null)
                        {
                            MouseState = EnumHelper.MouseState.New;
                            return;
                        }
                    }
                    break;
            }

            Invalidate();
        }

        #endregion

        #region 画布操作

        /// <summary>
        /// Zooms by 10% per notch around the cursor; a Delta of 0 or less scales by 0.9. The map
        /// point under the cursor is taken before and after scaling, and the difference is
        /// translated in map units. Example with an identity Matrix and the cursor at (100, 50):
        /// after Scale(1.1) the map point there is about (90.9, 45.5), so the translation is about
        /// (−9.1, −4.5). Then 1.1 × ((100, 50) + translation) gives (100, 50) again.
        /// </summary>
        private void Canvas_MouseWheel(object sender, MouseEventArgs e)
        {
            var p1 = ToMapPoint(e.Location);
            if (e.Delta > 0)
            {
                Matrix.Scale(1.1f, 1.1f);
            }
            else
            {
                Matrix.Scale(0.9f, 0.9f);
            }
            var p2 = ToMapPoint(e.Location);
            Matrix.Translate(p2.X - p1.X, p2.Y - p1.Y);
            Invalidate();
        }


        /// <summary>
        /// With the left button, sets the pressing flag, prepares the action for the current mode,
        /// then passes the map point to every element whatever the mode. The middle button refits
        /// the image to the view.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseEventArgs e)
        {
            var location = ToMapPoint(e.Location);
            if (e.Button == MouseButtons.Left)
            {
                _isMouseBtnPressing = true;
                switch (MouseState)
                {
                    case EnumHelper.MouseState.Normal:
                        // Screen coordinates here, because panning in Canvas_MouseMove converts
                        // both drag ends on each move.
                        startPoint = e.Location;
                        break;
                    case EnumHelper.MouseState.Editing:
                        break;
                    case EnumHelper.MouseState.StretchingLeft:
                        break;
                    case EnumHelper.MouseState.StretchingRight:
                        break;
                    case EnumHelper.MouseState.StretchingTop:
                        break;
                    case EnumHelper.MouseState.StretchingBottom:
                        break;
                    case EnumHelper.MouseState.MoveElement:
                        break;
                    case EnumHelper.MouseState.ElementResizingRight:
                    case EnumHelper.MouseState.ElementResizingLeft:
                    case EnumHelper.MouseState.New:
                        // The template receives the press in New mode and in both ElementResizing
                        // modes.
                        DrawTemplate?.OnMouseDown(location);
                        break;
                    case EnumHelper.MouseState.SelectionZone:
                        // A press in SelectionZone starts a rectangle at this map point.
                        MouseState = EnumHelper.MouseState.SelectionZoneDoing;
                        startPoint = location;
                        break;
                }
                foreach (var element in Elements)
                {
                    element.OnMouseDown(location);
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                SetScreenSize();
            }
        }

        private void Canvas_MouseUp(object sender, MouseEventArgs e)
        {
            // A left release ends the current gesture; a right release finishes or cancels
            // drawing.
            if (e.Button == MouseButtons.Left)
            {
                _isMouseBtnPressing = false;
                switch (MouseState)
                {
                    case EnumHelper.MouseState.Normal:
                        break;
                    case EnumHelper.MouseState.Editing:
                    case EnumHelper.MouseState.StretchingLeft:
                    case EnumHelper.MouseState.StretchingRight:
                    case EnumHelper.MouseState.StretchingTop:
                    case EnumHelper.MouseState.StretchingBottom:
                    case EnumHelper.MouseState.StretchingLeftUpperCorner:
                    case EnumHelper.MouseState.StretchingLeftLowerCorner:
                    case EnumHelper.MouseState.StretchingRightUpperCorner:
                    case EnumHelper.MouseState.StretchingRightLowerCorner:
                    case EnumHelper.MouseState.InSideElement:
                    case EnumHelper.MouseState.MoveElement:
                        // A move or resize ends with the release, so panning works again.
                        MouseState = EnumHelper.MouseState.Normal;
                        break;
                    case EnumHelper.MouseState.New:
                        break;
                    case EnumHelper.MouseState.ElementResizingLeft:
                        break;
                    case EnumHelper.MouseState.ElementResizingRight:
                        break;
                    case EnumHelper.MouseState.SelectionZoneDoing:
                        MouseState = EnumHelper.MouseState.SelectionZone;
                        // Without Control held, every element is first reset to Normal, so the
                        // rectangle replaces the selection. With Control held, earlier selections
                        // stay and intersecting elements are added.
                        foreach (var element in Elements)
                        {
                            if (!_isCtrlDown)
                            {
                                element.State = EnumHelper.ElementState.Normal;
                            }
                            if (element.IsIntersect(_selectionRect))
                            {
                                element.State = EnumHelper.ElementState.Selected;
                            }
                        }
                        break;
                    case EnumHelper.MouseState.SelectionZone:
                        break;
                }

                Cursor = Cursors.Default;
                // In selection mode the release is not forwarded to the template or to the
                // elements.
                if (MouseState != EnumHelper.MouseState.SelectionZone)
                {
                    PointF location = ToMapPoint(e.Location);
                    DrawTemplate?.OnMouseUp(location);
                    foreach (var element in Elements)
                    {
                        element.OnMouseUp(location);
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // When the template holds create points, a right click completes it through
                // InvokeDrawDone if it is New and IsCreatedDone is true. Otherwise it restarts the
                // template with Initial. Without create points, the click leaves drawing mode.
                if (DrawTemplate is not null && (DrawTemplate as ElementBase).CreatePoints.Count > 0)
                {
                    if (DrawTemplate.State == EnumHelper.ElementState.New && DrawTemplate.IsCreatedDone())
                        DrawTemplate.InvokeDrawDone();
                    else
                        DrawTemplate.Initial();
                }
                else
                {
                    DrawTemplate = null;
                    // Setting DrawTemplate to null resets the mode only when a template was set,
                    // so the mode is reset here as well.
                    if (MouseState != EnumHelper.MouseState.Normal)
                        MouseState = EnumHelper.MouseState.Normal;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Runs on every move. It updates panning or the selection rectangle, forwards the point to
        /// the template or the elements depending on the mode, reports cursor position and pixel
        /// colour, and repaints.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            var location = ToMapPoint(e.Location);
            switch (MouseState)
            {
                case EnumHelper.MouseState.Normal:
                    if (_isMouseBtnPressing)
                    {
                        currentPoint = e.Location;
                        // Both drag ends are converted to map coordinates and their difference is
                        // translated in map units. startPoint then moves to the cursor, so the
                        // next move adds only its own delta. Example: at scale 2 a 10-pixel screen
                        // drag gives a map delta of 5, which Matrix shows as 10 pixels, so the
                        // image follows the cursor.
                        var startPointMap = ToMapPoint(startPoint);
                        var currentPointMap = ToMapPoint(currentPoint);
                        Matrix.Translate(currentPointMap.X - startPointMap.X, currentPointMap.Y - startPointMap.Y);
                        startPoint = e.Location;
                    }
                    break;
                case EnumHelper.MouseState.Editing:
                    break;
                case EnumHelper.MouseState.StretchingLeft:
                    break;
                case EnumHelper.MouseState.StretchingRight:
                    break;
                case EnumHelper.MouseState.StretchingTop:
                    break;
                case EnumHelper.MouseState.StretchingBottom:
                    break;
                case EnumHelper.MouseState.MoveElement:
                    break;
                case EnumHelper.MouseState.ElementResizingRight:
                case EnumHelper.MouseState.ElementResizingLeft:
                case EnumHelper.MouseState.New:
                    DrawTemplate?.OnMouseMove(location);
                    break;
                case EnumHelper.MouseState.InSideElement:
                    break;
                case EnumHelper.MouseState.SelectionZoneDoing:
                    currentPoint = location;

                    // Builds the rectangle from the two corners in any drag direction. Example:
                    // start (50, 80) and current (20, 100) give X 20, Y 80, width 30, height 20.
                    var xyArrX = new float[2] { startPoint.X, currentPoint.X };
                    var xyArrY = new float[2] { startPoint.Y, currentPoint.Y };
                    var minX = xyArrX.Min();
                    var maxX = xyArrX.Max();
                    var minY = xyArrY.Min();
                    var maxY = xyArrY.Max();
                    _selectionRect = new RectangleF(minX, minY, maxX - minX, maxY - minY);
                    break;
            }

            PointF p = ToMapPoint(e.Location);
            Color foundColor = Color.Transparent;
            try
            {
                // The bounds check keeps GetPixel inside the bitmap, and coordinates are truncated
                // toward zero. Outside the image the reported colour is Transparent.
                if (MAP != null&&p.X>=0 && p.X < MAP.Width && p.Y >=0 && p.Y < MAP.Height)
                {
                    foundColor = MAP.GetPixel((int)p.X, (int)p.Y);
                }
                OnMouseLocationUpdated?.Invoke(e.Location, p, foundColor.Name);
                if (MouseState != EnumHelper.MouseState.SelectionZoneDoing)
                {
                    // Skipped while a selection is being dragged. The ToList copy keeps the loop
                    // valid even if a handler changes Elements.
                    Elements.ToList().ForEach(ele =>
                    {
                        if (ele == null) return;

                        ele.OnMouseMove(location);
                    });
                }
            }
            catch (Exception exception)
            {

            }
            // Repaints on every move, in every mode.
            Invalidate();
        }

        /// <summary>
        /// A left double-click goes to every element, but only in Normal, ElementResizing and
        /// MoveElement modes. Any other button requests Normal mode, which has no effect while a
        /// template is set, and deselects every element unless Control is held.
        /// </summary>
        private void Canvas_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var location = ToMapPoint(e.Location);
            if (e.Button == MouseButtons.Left)
            {
                switch (MouseState)
                {
                    case EnumHelper.MouseState.Normal:
                    case EnumHelper.MouseState.ElementResizingRight:
                    case EnumHelper.MouseState.ElementResizingLeft:
                    case EnumHelper.MouseState.MoveElement:
                        foreach (var element in Elements)
                        {
                            element.OnMouseDoubleClick(location);
                        }
                        break;
                }
            }
            else
            {
                MouseState = EnumHelper.MouseState.Normal;
                if (!_isCtrlDown)
                {
                    foreach (var element in Elements)
                    {
                        element.State = EnumHelper.ElementState.Normal;
                    }
                }
            }
        }
        #endregion

        #region 布设图
        /// <summary>
        /// 释放当前图片，并清除菜单状态
        /// </summary>
        public void DisposeImage()
        {
            // Disposes the bitmap the control holds, which is the one LoadImage received, and
            // leaves MAP null.
            MAP?.Dispose();
            MAP = null;
        }

        /// <summary>
        /// 读取image文件
        /// </summary>


        public void LoadImage(Bitmap bitmap)
        {
            if (bitmap == null) return;
            // The caller's bitmap is kept by reference. The previous MAP is replaced here without
            // being disposed.
            MAP = bitmap;
            // Only the first image is fitted to the view. Later loads keep the current zoom and
            // pan. On a canvas without size yet the fit waits for a later load.
            if (_firstLoad && Width > 0 && Height > 0)
            {
                SetScreenSize();
                _firstLoad = false;
            }
            Invalidate();
        }


        /// <summary>
        /// 清除全部绘图元素
        /// </summary>
        public void Clear()
        {
            // Sets MAP to null without disposing it; DisposeImage is the variant that disposes it.
            MAP = null;
            Elements.Clear();
            Invalidate();
        }



        /// <summary>
        /// 以图片的原始大小显示在canvas中
        /// </summary>
        public void SetMapSize()
        {
            // Identity transform: one image pixel per screen pixel, with the image's top-left
            // corner at the control's top-left.
            Matrix = new();
            Invalidate();
        }

        /// <summary>
        /// 把图片的比例缩放为适合当前view大小的比例，并更新matrix，同时把图片显示在canvas中心
        /// </summary>
        public void SetScreenSize()
        {
            try
            {
                if (MAP == null) return;



                // Fits the whole image inside the control and centres it. The scale is the
                // reciprocal of the larger image-to-control ratio, so the limiting side fills the
                // control exactly. Example: a 2000 by 1000 image in a 500 by 500 control gives
                // ratios 4 and 2, so the scale is 0.25. The centre (250, 250) maps to (1000, 1000)
                // and the translation is (0, 500), which places the image at screen y 125 to 375.
                Matrix = new Matrix();
                List<float> scaleList = new()
                {
                    (float)MAP.Width / Width,
                    (float)MAP.Height / Height
                };
                var scale = 1 / scaleList.Max();
                Matrix.Scale(scale, scale);
                var center = new PointF(Width / 2f, Height / 2f);
                // ToMapPoint already uses the scaled Matrix here, so center1 is the control centre
                // in map units.
                var center1 = ToMapPoint(center);
                Matrix.Translate(-MAP.Width / 2f + center1.X, -MAP.Height / 2f + center1.Y);
                Invalidate();
            }
            catch (Exception exception)
            {
                // Errors are written to Trace instead of being rethrown.
                Trace.TraceError(ExceptionHelper.GetExceptionMessage(exception));
            }
        }

        #endregion
        #region Helper

        /// <summary>
        /// Screen to map. Inverts a clone so that Matrix itself is left unchanged.
        /// </summary>
        private PointF ToMapPoint(PointF p)
        {
            PointF[] points = { p };
            var m = Matrix.Clone();
            m.Invert();
            m.TransformPoints(points);
            return points[0];
        }

        /// <summary>
        /// Map to screen using the integer overload, so the result is in whole pixels.
        /// </summary>
        private Point ToScreenPoint(Point p)
        {
            Point[] points = { p };
            Matrix.TransformPoints(points);
            return points[0];
        }
        #endregion
        #region Events

        public void OnCanvasKeyPressed(object sender, KeyPressEventArgs e)
        {
        }

        private void OnCanvasKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                _isCtrlDown = false;
            }
        }

        public void OnCanvasKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                _isCtrlDown = true;
            }
            if (e.KeyCode == Keys.Delete)
            {
                // Removes the element whose ID equals CurrentElementId, the last element that
                // reported Selected.
                Elements.Remove(Elements.FirstOrDefault(u => u.ID == CurrentElementId));
            }
            // KeyData is compared, so Escape counts only without modifier keys. With create
            // points, Escape discards them and keeps drawing mode. Otherwise it leaves drawing
            // mode, and when the mode is already Normal it deselects every element.
            if (e.KeyData == Keys.Escape)
            {
                if (DrawTemplate is not null && (DrawTemplate as ElementBase).CreatePoints.Count > 0)
                {
                    DrawTemplate.Initial();
                }
                else
                {
                    DrawTemplate = null;
                    if (MouseState != EnumHelper.MouseState.Normal)
                        MouseState = EnumHelper.MouseState.Normal;
                    else
                    {
                        Elements.ToList().ForEach(u => u.State = EnumHelper.ElementState.Normal);
                    }
                }
            }
            Invalidate();
        }
		/// <summary>
		/// Each grid setter repaints at once, so a change shows without further calls.
		/// </summary>
		public bool ShowGrid
		{
			get => this.showGrid;
			set
			{
				this.showGrid = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Values of 0 or less leave only the two centre axes. Larger values give denser lines; for
		/// example, 50 gives a spacing of 2 map pixels.
		/// </summary>
		public int GridValue
		{
			get => this.gridValue;
			set
			{
				this.gridValue = value;
				Invalidate();
			}
		}



		/// <summary>
		/// Pen for the axes and grid lines. Replacing it does not dispose the previous pen.
		/// </summary>
		public Pen Pen_Grid
		{
			get => this.penGrid;
			set
			{
				this.penGrid = value;
				Invalidate();
			}
		}


		private bool showGrid = false;
		private int gridValue = 0;
		/// <summary>
		/// Default grid pen: red at alpha 120, one unit wide. Under Matrix its width scales with
		/// the zoom.
		/// </summary>
		private Pen penGrid = new Pen(Color.FromArgb(120, Color.Red), 1);

		/// <summary>
		/// Base of the grid spacing in OnPaint: it is multiplied by 10 and divided by GridValue.
		/// </summary>
		private readonly int _minGridStep = 10;


		/// <summary>
		/// Designer layout: sets font-based scaling, the font and a default size of 575 by 472.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// CanvasImage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.Name = "CanvasImage";
			this.Size = new System.Drawing.Size(575, 472);
			this.ResumeLayout(false);

		}
	}

	#endregion
}
