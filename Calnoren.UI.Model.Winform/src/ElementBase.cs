using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// Base of every shape shown on the canvas (ROIs, indicators, results, crosshairs, text, map).
    /// While State is New the mouse goes to the *WhenNew methods that build the shape; otherwise
    /// hovering marks the element (inside, or a stretch handle of a selected element), a press
    /// starts moving or stretching it, and the release leaves it Selected. Every state change is
    /// passed to EventRouter, which the canvas follows for its mouse state and cursor.
    /// </summary>
    public abstract class ElementBase : IShapeElement
    {
        #region 属性

        public virtual string ID { get; set; } = Guid.NewGuid().ToString();
        public virtual string Name { get; set; } = "";
        public virtual int Index { get; set; }
        public int GroupIndex { get; set; }
        public virtual int FontDistance { get; set; } = 10;
        public virtual bool IsShowRemark { get; set; } = true;
        public virtual bool ShowList { get; set; } = true;
        public virtual Font Font { get; set; } = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.World);
        public bool IsShowing { get; set; } = true;
        public bool IsFilled { get; set; } = false;
        public Color FillColor { get; set; } = Color.Lime;

        private bool isEnabled = true;
        public virtual bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                OnElementEnableChanged?.Invoke(this);
            }
        }

        private Color baseColor = Color.Lime;
        private int baseWidth = 2;
        private Pen pen;

        /// <summary>
        /// Setting the colour or width drops the pen, so the next draw builds it anew from them.
        /// </summary>
        public Color BaseColor { get => baseColor; set { baseColor = value; pen = null; } }
        public int BaseWidth { get => baseWidth; set { baseWidth = value; pen = null; } }

        [Browsable(false)]
        public Pen Pen
        {
            get
            {
                if (pen == null) SetNormalPen();
                return pen;
            }
            set => pen = value;
        }

        /// <summary>
        /// 创建时鼠标点下的点
        /// </summary>
        [Browsable(false)]
        public NoticedPoints CreatePoints { get; set; } = new NoticedPoints();

        /// <summary>
        /// 用于命中判断的外接矩形
        /// </summary>
        [Browsable(false)]
        public Rectangle BaseRectangle { get; set; }

        private EnumHelper.ElementState state = EnumHelper.ElementState.Normal;

        /// <summary>
        /// New and Normal draw with the normal pen, every other state with the highlight pen.
        /// </summary>
        [Browsable(false)]
        public EnumHelper.ElementState State
        {
            get => state;
            set
            {
                if (state == value) return;
                var preState = state;
                state = value;
                if (value == EnumHelper.ElementState.New || value == EnumHelper.ElementState.Normal)
                    SetNormalPen();
                else
                    Pen = new Pen(Color.Yellow, BaseWidth + 1);
                EventRouter.ChangeElementsMouseState?.Invoke(this, preState, value);
            }
        }

        public event IShapleElementActionDelegate OnDrawDone;
        public event IShapleElementActionDelegate OnMeasureDone;
        public event IShapleElementActionDelegate OnElementEnableChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion 属性

        #region 子类实现

        public abstract object Clone();
        public abstract void Draw(Graphics g);
        protected abstract void DrawResult(Graphics g);
        public abstract string GetDisplayText();
        public abstract bool IsIntersect(RectangleF rect);
        public abstract bool IsMouseHover(PointF p);
        public abstract bool IsMouseInSide(PointF p);
        public abstract void OnKeyDown(object sender, KeyEventArgs e);
        public abstract void OnKeyUp(object sender, KeyEventArgs e);
        public abstract void OnMouseDownWhenNew(PointF p);
        public abstract void OnMouseMoveWhenNew(PointF p);
        public abstract void OnMouseUpWhenNew(PointF p);
        public abstract void Translate(float x, float y);

        public virtual bool IsMouseCanMoveElement(PointF p) => false;
        public virtual void Relocate(PointF point) { }
        public virtual bool IsMouseCanStretchBottom(PointF p) => false;
        public virtual bool IsMouseCanStretchRight(PointF p) => false;
        public virtual bool IsMouseCanStretchRightLowerCorner(PointF p) => false;
        public virtual void StretchBottom(PointF p) { }
        public virtual void StretchRight(PointF p) { }
        public virtual void StretchRightLowerCorner(PointF p) { }

        /// <summary>
        /// 测量元素在图像上计算，完成后引发 OnMeasureDone
        /// </summary>
        public virtual void Calculate(Bitmap image) { }
        public virtual void Calculate(IntPtr imagePtr, int ptrSize, int imageWidth, int imageHeight) { }
        public virtual void Calculate(string imagePath) { }

        protected virtual void SetNormalPen()
        {
            Pen = new Pen(BaseColor, BaseWidth);
        }

        #endregion 子类实现

        #region 绘制过程

        /// <summary>
        /// Clears the points and takes a new ID, so the template is ready for the next shape and
        /// the shape handed out before keeps its own ID.
        /// </summary>
        public virtual void Initial()
        {
            CreatePoints = new NoticedPoints();
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Two points make a shape; the rectangle and circle end by themselves at the second.
        /// </summary>
        public virtual bool IsCreatedDone() => CreatePoints.Count >= 2;

        public void InvokeDrawDone()
        {
            OnDrawDone?.Invoke(this);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion 绘制过程

        #region 鼠标

        private bool _isPressing = false;
        private PointF _lastPoint;

        /// <summary>
        /// The stretch handles in the order they are tested (the corner overlaps both edges).
        /// </summary>
        private (EnumHelper.ElementState can, EnumHelper.ElementState doing, Func<PointF, bool> hit, Action<PointF> stretch)[] Handles => new (EnumHelper.ElementState, EnumHelper.ElementState, Func<PointF, bool>, Action<PointF>)[]
        {
            (EnumHelper.ElementState.CanStretchRightLowerCorner, EnumHelper.ElementState.StretchingRightLowerCorner, IsMouseCanStretchRightLowerCorner, StretchRightLowerCorner),
            (EnumHelper.ElementState.CanStretchRight, EnumHelper.ElementState.StretchingRight, IsMouseCanStretchRight, StretchRight),
            (EnumHelper.ElementState.CanStretchBottom, EnumHelper.ElementState.StretchingBottom, IsMouseCanStretchBottom, StretchBottom),
        };

        public virtual void OnMouseDown(PointF p)
        {
            if (State == EnumHelper.ElementState.New)
            {
                OnMouseDownWhenNew(p);
                return;
            }
            _isPressing = true;
            _lastPoint = p;
            var handle = Array.Find(Handles, h => h.can == State);
            if (handle.hit != null)
                State = handle.doing;
            else if ((State == EnumHelper.ElementState.MouseInSide || State == EnumHelper.ElementState.Selected) && IsMouseCanMoveElement(p))
                State = EnumHelper.ElementState.Moving;
            else if (State == EnumHelper.ElementState.Selected)
                State = EnumHelper.ElementState.Normal;
        }

        public virtual void OnMouseMove(PointF p)
        {
            if (State == EnumHelper.ElementState.New)
            {
                OnMouseMoveWhenNew(p);
                return;
            }
            if (_isPressing)
            {
                if (State == EnumHelper.ElementState.Moving)
                    Translate(p.X - _lastPoint.X, p.Y - _lastPoint.Y);
                else
                    Array.Find(Handles, h => h.doing == State).stretch?.Invoke(p);
                _lastPoint = p;
                return;
            }
            // Handles belong to a selected element; any other element only marks the mouse inside.
            bool isSelected = State == EnumHelper.ElementState.Selected || Array.Exists(Handles, h => h.can == State);
            if (isSelected)
            {
                var handle = Array.Find(Handles, h => h.hit(p));
                State = handle.hit != null ? handle.can : EnumHelper.ElementState.Selected;
            }
            else if (State == EnumHelper.ElementState.Normal || State == EnumHelper.ElementState.MouseInSide)
            {
                State = IsMouseCanMoveElement(p) ? EnumHelper.ElementState.MouseInSide : EnumHelper.ElementState.Normal;
            }
        }

        public virtual void OnMouseUp(PointF p)
        {
            if (State == EnumHelper.ElementState.New)
            {
                OnMouseUpWhenNew(p);
                return;
            }
            _isPressing = false;
            if (State == EnumHelper.ElementState.Moving || Array.Exists(Handles, h => h.doing == State))
                State = EnumHelper.ElementState.Selected;
        }

        public virtual void OnMouseDoubleClick(PointF p)
        {
            if (State != EnumHelper.ElementState.New && IsMouseInSide(p))
                State = EnumHelper.ElementState.Selected;
        }

        #endregion 鼠标
    }
}
