/*
 * A rectangular region-of-interest element for a drawing canvas, with all of its geometry held in
 * DisplayRect. It is created with two clicks. The first mouse down records a corner, mouse moves
 * then preview a rectangle from that corner to the cursor, and the second mouse down fixes the
 * rectangle and calls InvokeDrawDone. After that it can be moved, tested for point containment,
 * and stretched by its bottom edge, right edge or lower-right corner, each through a handle zone
 * sized to a third of the rectangle. Inherited properties that do not apply are hidden from
 * property grids with Browsable(false).
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public class ROI_Rectangle : ElementBase
    {
        [Browsable(false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        [Browsable(false)]
        public override string Name { get => base.Name; set => base.Name = value; }
        [Browsable(false)]
        public override int FontDistance { get => base.FontDistance; set => base.FontDistance = value; }
        [Browsable(false)]
        public override int Index { get => base.Index; set => base.Index = value; }
        [Browsable(false)]
        public override bool IsShowRemark { get => base.IsShowRemark; set => base.IsShowRemark = value; }
        [Browsable(false)]
        public override bool IsEnabled { get => base.IsEnabled; set => base.IsEnabled = value; }

        /// <summary>
        /// 用来显示的方形RectangleF 
        /// </summary>
        public virtual RectangleF DisplayRect { get => displayRect; set => displayRect = value; }
        /// <summary>
        /// GraphicsUnit.World measures the size in the Graphics world units, so the remark text
        /// scales with any transform applied to the canvas.
        /// </summary>
        [Browsable(false)]
        public override Font Font { get; set; } = new Font(new FontFamily("Tahoma"), 12, FontStyle.Bold, GraphicsUnit.World);

        /// <summary>
        /// Hidden from the debugger so that only DisplayRect is shown for the geometry.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RectangleF displayRect = new();
        private PointF _mouseMovePoint = PointF.Empty;

        public ROI_Rectangle() { }
        /// <summary>
        /// Sets the rectangle directly and skips the two-click creation.
        /// </summary>
        public ROI_Rectangle(string id, RectangleF rect)
        {
            this.ID = id;
            DisplayRect = rect;
        }

        /// <summary>
        /// The clone keeps the ID, so a re-edited shape returns to the canvas as the same element.
        /// </summary>
        public override object Clone()
        {
            return new ROI_Rectangle()
            {
                ID = ID,
                DisplayRect = DisplayRect,
                Name = Name,
                BaseColor = BaseColor,
                BaseWidth = BaseWidth,
                IsShowRemark = IsShowRemark,
                IsFilled = IsFilled,
                FillColor = FillColor
            };
        }

        public override void Draw(Graphics g)
        {
            //绘制矩形线条
            g.DrawRectangle(this.Pen, this.DisplayRect.X, this.DisplayRect.Y, this.DisplayRect.Width, this.DisplayRect.Height);

            //绘制填充
            if (this.IsFilled)
                g.FillRectangle(new SolidBrush(Color.FromArgb(100, this.FillColor)), this.DisplayRect.X, this.DisplayRect.Y, this.DisplayRect.Width, this.DisplayRect.Height);

            //绘制备注
            if (this.IsShowRemark && !string.IsNullOrWhiteSpace(this.Name))
            {
                // The remark is centered under the rectangle. For example, with X=10, Width=100
                // and text width 40, it is drawn at x = 10 + 50 - 20 = 40, and its y is the bottom
                // edge plus 5 plus half the text height.
                var remarkSize = g.MeasureString(this.Name, Font);
                g.DrawString(Name, this.Font, new SolidBrush(BaseColor), (float)(this.DisplayRect.X + this.DisplayRect.Width / 2.0 - remarkSize.Width / 2.0), this.DisplayRect.Y + this.DisplayRect.Height + 5 + (float)(remarkSize.Height / 2.0));
            }
        }

        public override string GetDisplayText()
        {
            // Gives four values with one decimal each, separated by spaces, for example "10.0 20.0
            // 100.0 50.0".
            return $@"{DisplayRect.X.ToString("f1")} {DisplayRect.Y.ToString("f1")} {DisplayRect.Width.ToString("f1")} {DisplayRect.Height.ToString("f1")}";
        }

        public override bool IsIntersect(RectangleF rect)
        {
            return false;
        }

        public override bool IsMouseHover(PointF p)
        {
            return false;
        }

        public override bool IsMouseInSide(PointF p)
        {
            // The edges count as inside, so a point exactly on the border returns true.
            return !(p.X < this.DisplayRect.X || p.X > this.DisplayRect.X + this.DisplayRect.Width || p.Y < this.DisplayRect.Y || p.Y > this.DisplayRect.Y + this.DisplayRect.Height);
        }

        public override bool IsMouseCanMoveElement(PointF p)
        {
            // A drag that starts anywhere inside the rectangle moves it.
            return this.IsMouseInSide(p);
        }

        public override void OnKeyDown(object sender, KeyEventArgs e)
        {
        }

        public override void OnKeyUp(object sender, KeyEventArgs e)
        {
        }


        public override void Initial()
        {
            // The base reset runs first, then the geometry is cleared.
            base.Initial();
            DisplayRect = new RectangleF();
        }
        public override void OnMouseDownWhenNew(PointF p)
        {
            // CreatePoints collects the clicks. Only when the second point arrives is the
            // rectangle fixed and the draw-done signal raised.
            CreatePoints.Add(p);
            if (CreatePoints.Count == 2)
            {
                DisplayRect = GetRectangleFByPoints(CreatePoints[0], CreatePoints[1]);
                InvokeDrawDone();
            }
        }

        public override void OnMouseMoveWhenNew(PointF p)
        {
            _mouseMovePoint = p;
            // Before the first click there is no anchor, so moving the mouse leaves the rectangle
            // unchanged.
            if (CreatePoints.Count == 1)
            {
                var p1 = CreatePoints[0];
                DisplayRect = GetRectangleFByPoints(p1, p);
            }
        }

        /// <summary>
        /// Normalizes the two corners so the width and height are never negative, whatever the drag
        /// direction. For example, p1 (50,40) and p2 (10,80) give X=10, Y=40, Width=40, Height=40.
        /// </summary>
        private System.Drawing.RectangleF GetRectangleFByPoints(PointF p1, PointF p2)
        {
            var topLeft = new PointF(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y));
            var bottomRight = new PointF(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
            return new RectangleF(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        public override void OnMouseUpWhenNew(PointF p)
        {
        }

        public override void Translate(float x, float y)
        {
            // Shifts only the origin. The size stays the same.
            this.DisplayRect = new RectangleF(this.DisplayRect.X + x, this.DisplayRect.Y + y, this.DisplayRect.Width, this.DisplayRect.Height);
        }

        /// <summary>
        /// 矩形的中心移动到point位置
        /// </summary>
        public override void Relocate(PointF point)
        {
            // Places the center on the point. For example, with Width 20 and Height 10, point
            // (100,100) gives X=90 and Y=95.
            this.DisplayRect = new RectangleF(point.X - this.DisplayRect.Width / 2f, point.Y - this.DisplayRect.Height / 2f, this.DisplayRect.Width, this.DisplayRect.Height);
            return;
        }

        public override bool IsMouseCanStretchBottom(PointF p)
        {
            // The bottom handle zone lies within Width/3 of the horizontal center and within
            // Height/3 of the bottom edge. For a rectangle at (0,0) of size 90×30, x must be in
            // (15,75) and y in (20,40). The comparisons are strict, so a rectangle with zero width
            // or height has no active handle.
            return Math.Abs(p.X - (this.DisplayRect.X + this.DisplayRect.Width / 2f)) < this.DisplayRect.Width / 3f && Math.Abs(p.Y - this.DisplayRect.Y - this.DisplayRect.Height) < this.DisplayRect.Height / 3f;
        }

        public override bool IsMouseCanStretchRight(PointF p)
        {
            // The right handle zone lies within Width/3 of the right edge and within Height/3 of
            // the vertical center.
            return Math.Abs(p.X - (this.DisplayRect.X + this.DisplayRect.Width)) < this.DisplayRect.Width / 3f && Math.Abs(p.Y - (this.DisplayRect.Y + this.DisplayRect.Height / 2f)) < this.DisplayRect.Height / 3f;
        }

        public override bool IsMouseCanStretchRightLowerCorner(PointF p)
        {
            // The corner handle zone lies within a third of the size of the bottom-right corner on
            // each axis.
            return Math.Abs(p.X - (this.DisplayRect.X + this.DisplayRect.Width)) < this.DisplayRect.Width / 3f && Math.Abs(p.Y - (this.DisplayRect.Y + this.DisplayRect.Height)) < this.DisplayRect.Height / 3f;
        }

        public override void StretchBottom(PointF p)
        {
            // A point at or above the top edge is ignored, so the height stays positive.
            if (p.Y > this.DisplayRect.Y)
            {
                this.DisplayRect = new RectangleF(this.DisplayRect.X, this.DisplayRect.Y, this.DisplayRect.Width, p.Y - this.DisplayRect.Y);
            }
        }

        public override void StretchRight(PointF p)
        {
            // A point at or left of the left edge is ignored, so the width stays positive.
            if (p.X > this.DisplayRect.X)
            {
                this.DisplayRect = new RectangleF(this.DisplayRect.X, this.DisplayRect.Y, p.X - this.DisplayRect.X, this.DisplayRect.Height);
            }
        }
        public override void StretchRightLowerCorner(PointF p)
        {
            // Both coordinates must be past the origin. Otherwise nothing changes, not even the
            // axis that would have been valid.
            if (p.X > this.DisplayRect.X && p.Y > this.DisplayRect.Y)
            {
                this.DisplayRect = new RectangleF(this.DisplayRect.X, this.DisplayRect.Y, p.X - this.DisplayRect.X, p.Y - this.DisplayRect.Y);
            }
        }

        protected override void DrawResult(Graphics g)
        {

        }
    }
}
