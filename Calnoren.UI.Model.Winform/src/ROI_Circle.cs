/*
 * Defines a circular region of interest that is created with two clicks. The first click fixes the
 * centre, mouse movement then previews the radius, and the second click sets the radius and
 * signals that drawing is done. Center and Radius are the stored shape. CircleRect is the bounding
 * square derived from them and is recomputed during creation and on every Draw. The move test uses
 * the distance from the centre, while the intersection and hover tests return false and the
 * Calculate overloads do nothing.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    [Element("圆形ROI", "", true, "")]
    public class ROI_Circle : ElementBase
    {
        #region 属性

        /// <summary>
        /// ROI半径
        /// </summary>
        [Category("专有配置"), Description("ROI半径")]
        public float Radius { get; set; }

        /// <summary>
        /// Hidden from the property grid and off by default for this shape.
        /// </summary>
        [Browsable(false)]
        public override bool ShowList { get; set; } = false;

        /// <summary>
        /// 鼠标移动轨迹
        /// </summary>
        private PointF _mouseMovePoint = PointF.Empty;

        /// <summary>
        /// 圆心坐标
        /// </summary>
        [Category("专有配置"), Description("中心点")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public CustomizedPoint Center { get; set; } = new CustomizedPoint();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RectangleF circleRect = new RectangleF();
        public RectangleF CircleRect { get => circleRect; set => circleRect = value; }

        #endregion 属性

        #region 方法



        public override void Calculate(Bitmap image)
        {
        }

        public override void Calculate(IntPtr imagePtr, int ptrSize, int imageWidth, int imageHeight)
        {
        }

        public override void Calculate(string imagePath)
        {
        }

        public override object Clone()
        {
            ROI_Circle newShape = new ROI_Circle();
            newShape.ID = this.ID;
            newShape.Name = this.Name;
            // Center is copied, so Translate on the clone leaves the original in place.
            newShape.Center = new CustomizedPoint(this.Center);
            newShape.Radius = this.Radius;
            newShape.CircleRect = this.CircleRect;
            newShape.IsFilled = this.IsFilled;
            newShape.FillColor = this.FillColor;
            newShape.BaseWidth = this.BaseWidth;
            newShape.BaseColor = this.BaseColor;

            return newShape;
        }

        public override void Draw(Graphics g)
        {
            // The bounds are rebuilt from Center and Radius on every draw, so changes made through
            // the property grid or Translate, which move only Center, appear without further work.
            this.CircleRect = GetRectangleFByPoints(Center, Radius);
            g.DrawEllipse(Pen, this.CircleRect);

            if (IsFilled)
                g.FillEllipse(new SolidBrush(Color.FromArgb(100, FillColor)), this.CircleRect);

            if (IsShowRemark && !string.IsNullOrWhiteSpace(Name))
            {
                var width = g.MeasureString(Name, Font);
                // The name is centred on the circle horizontally and placed 15 px below its bottom
                // edge; for example, Center (100,100) with Radius 30 puts the text top at y 145.
                g.DrawString(Name, Font, new SolidBrush(BaseColor), (float)(Center.X - width.Width / 2d), (float)(Center.Y + Radius + 15));
            }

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
            // Euclidean distance to the centre. A point exactly on the rim counts as inside, so
            // with Center (0,0) and Radius 5 the point (3,4), at distance 5, returns true.
            double distance = Math.Sqrt(Math.Pow(p.X - Center.X, 2) + Math.Pow(p.Y - Center.Y, 2));
            if (distance <= Radius)
                return true;

            return false;
        }

        public override void OnKeyDown(object sender, KeyEventArgs e)
        {
        }

        public override void OnKeyUp(object sender, KeyEventArgs e)
        {
        }

        public override void Initial()
        {
            base.Initial();
            // Clears the radius and the cached bounds so an earlier circle does not stay around
            // after a reset.
            this.Radius = 0;
            this.circleRect = new RectangleF();
        }

        public override void OnMouseDownWhenNew(PointF p)
        {
            // The number of stored clicks drives creation. Zero means the click sets the centre,
            // one means it completes the circle, and later clicks match neither branch.
            if (CreatePoints.Count == 0)
            {
                CreatePoints.Add(p);
                Center = new CustomizedPoint(p.X, p.Y);
            }
            else if (CreatePoints.Count == 1)
            {
                CreatePoints.Add(p);

                // The radius is the distance from the fixed centre to the second click. For
                // example, centre (10,10) and click (13,14) give 5 and a CircleRect of
                // (5,5,10,10).
                Radius = (float)Math.Sqrt(Math.Pow(p.X - Center.X, 2) + Math.Pow(p.Y - Center.Y, 2));
                this.CircleRect = GetRectangleFByPoints(Center, Radius);
                // The completion notice is raised only after Radius and CircleRect hold their
                // final values.
                InvokeDrawDone();
            }

        }

        public override void OnMouseMoveWhenNew(PointF p)
        {
            _mouseMovePoint = p;
            // Only between the first and second click does movement resize the circle as a live
            // preview. Before the centre exists, or after completion, it just records the
            // position.
            if (CreatePoints.Count == 1)
            {
                Radius = (float)Math.Sqrt(Math.Pow(p.X - Center.X, 2) + Math.Pow(p.Y - Center.Y, 2));
                this.CircleRect = GetRectangleFByPoints(Center, Radius);
            }
        }

        public override void OnMouseUpWhenNew(PointF p)
        {
        }

        /// <summary>
        /// 获取以圆心和半径来确定的矩形框
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        private RectangleF GetRectangleFByPoints(CustomizedPoint center, float radius)
        {
            // The corners sit one radius from the centre on each axis, so the square's width and
            // height are both 2·radius.
            PointF p1 = new PointF((float)center.X - radius, (float)center.Y - radius);
            PointF p2 = new PointF((float)center.X + radius, (float)center.Y + radius);

            return new RectangleF(p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y);
        }


        #endregion 方法

        public override bool IsMouseCanMoveElement(PointF p)
        {
            return IsMouseInSide(p);
        }

        public override void Translate(float x, float y)
        {
            // Only the centre moves. Radius is unchanged, and CircleRect follows on the next Draw.
            this.Center.Offset(new CustomizedPoint(x, y));
        }

        /// <summary>
        /// 绘制结果
        /// </summary>
        /// <param name="g"></param>
        protected override void DrawResult(Graphics g)
        {
        }

        public override string GetDisplayText()
        {
            return $"X:{Center.X},Y:{Center.Y},R:{Radius}";
        }
    }
}
