/*
 * Draws a calibration marker: a square box plus a horizontal and a vertical arm, centred on the U
 * and V of a CalibrationPoint, with an optional label showing the index and the X and Y values to
 * two decimals. The constructors subscribe to the point's PropertyChanged. Each later change
 * resets the sizes and pen through SetNormalPen, recomputes BaseRectangle, and re-raises
 * CenterPoint as changed on the marker. IsMouseInSide and IsIntersect both test against
 * BaseRectangle, so it must be recomputed after every move or resize.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public class CrossHair : ElementBase
    {
        /// <summary>
        /// ID and IsEnabled are overridden only to hide them from the property grid; get and set
        /// pass straight through to the base.
        /// </summary>
        [Browsable(false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        [Browsable(false)]
        public override bool IsEnabled { get => base.IsEnabled; set => base.IsEnabled = value; }

        /// <summary>
        /// The parameterless constructor leaves this null, so Draw, CalculateBaseRectangle and the
        /// hit tests need it assigned first. Assigning through this setter does not attach the
        /// change handler; only the two value constructors subscribe.
        /// </summary>
        [Category("标定属性")]
        [Description("标定点坐标信息")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Editor(typeof(PropertyObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public CalibrationPoint CenterPoint { get; set; }

        /// <summary>
        /// Half the side of the drawn box; Draw makes the box 2 * HalfRectangleSize wide, so 10
        /// gives a 20-pixel box. SetNormalPen overwrites it with 20 or 10.
        /// </summary>
        [Category("显示属性")]
        [Description("标记框大小")]
        [Browsable(false)]
        public int HalfRectangleSize { get; set; } = 10;
        /// <summary>
        /// Half the length of each arm; 30 gives 60-long lines through the centre. It also sets
        /// BaseRectangle's size, and SetNormalPen overwrites it with 80 or 30.
        /// </summary>
        [Category("显示属性")]
        [Description("标记线长度")]
        [Browsable(false)]
        public int HalfLength { get; set; } = 30;


        public CrossHair()
        {
        }
        /// <summary>
        /// Builds a CalibrationPoint from the PointF, passing true, then wires change tracking and
        /// computes the hit area. The sizes passed here hold until the first point change, when
        /// SetNormalPen replaces them.
        /// </summary>
        public CrossHair(PointF centerPoint, int halfRectSiez = 10, int halfLength = 30)
        {
            this.CenterPoint = new CalibrationPoint(centerPoint, true);
            this.HalfRectangleSize = halfRectSiez;
            this.HalfLength = halfLength;
            // Unsubscribing first guards against a duplicate handler, which would repeat the reset
            // and the change notification on every edit.
            CenterPoint.PropertyChanged -= CenterPoint_PropertyChanged;
            CenterPoint.PropertyChanged += CenterPoint_PropertyChanged;
            // Runs after the sizes are set, because the hit area is built from HalfLength.
            CalculateBaseRectangle();
        }

        public CrossHair(CalibrationPoint centerPoint, int halfRectSiez = 10, int halfLength = 30)
        {
            // The given point is used as is, not copied, so later edits made to that object
            // through other references move this marker too.
            this.CenterPoint = centerPoint;
            this.HalfRectangleSize = halfRectSiez;
            this.HalfLength = halfLength;
            CenterPoint.PropertyChanged -= CenterPoint_PropertyChanged;
            CenterPoint.PropertyChanged += CenterPoint_PropertyChanged;
            CalculateBaseRectangle();
        }

        /// <summary>
        /// Order matters: SetNormalPen may change HalfLength (80 for a base point, 30 otherwise)
        /// and CalculateBaseRectangle reads it. This way the hit area matches the new size before
        /// listeners hear that CenterPoint changed.
        /// </summary>
        private void CenterPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetNormalPen();
            CalculateBaseRectangle();
            RaisePropertyChanged(nameof(CenterPoint));
        }

        /// <summary>
        /// Picks sizes and pen from IsBasePoint. A base point gets a 40-pixel box, 160-long arms
        /// and a 1-wide dark-green pen; any other point gets 20 and 60 and the pen the base class
        /// sets.
        /// </summary>
        protected override void SetNormalPen()
        {
            if (CenterPoint.IsBasePoint)
            {
                HalfRectangleSize = 20;
                HalfLength = 80;
                Pen = new Pen(Color.DarkGreen, 1);
            }
            else
            {
                HalfRectangleSize = 10;
                HalfLength = 30;
                base.SetNormalPen();
            }
        }

        public override void Calculate(string imagePath)
        {

        }

        public override void Calculate(Bitmap image)
        {

        }

        public override void Calculate(IntPtr imagePtr, int ptrSize, int imageWidth, int imageHeight)
        {

        }

        public override object Clone()
        {
            return null;
        }

        public override void Draw(Graphics g)
        {
            // Box and arms are placed by the pixel coordinates U and V, while the label shows X
            // and Y; all of them use the current Pen.
            g.DrawRectangle(Pen, (float)(CenterPoint.U - HalfRectangleSize), (float)(CenterPoint.V - HalfRectangleSize), HalfRectangleSize * 2, HalfRectangleSize * 2);
            g.DrawLine(Pen, (float)(CenterPoint.U), (float)(CenterPoint.V - HalfLength), (float)(CenterPoint.U), (float)(CenterPoint.V + HalfLength));
            g.DrawLine(Pen, (float)(CenterPoint.U - HalfLength), (float)(CenterPoint.V), (float)(CenterPoint.U + HalfLength), (float)(CenterPoint.V));

            if (IsShowRemark)
            {
                // For example, index 3 at X 1.5, Y 2 gives the label 3:(1.50;2.00), drawn
                // FontDistance right of and below the centre.
                var text = Index.ToString() + ":("
                    + CenterPoint.X.ToString("f2")
                    + ";" + CenterPoint.Y.ToString("f2") + ")";
                g.DrawString(text, Font, new SolidBrush(Pen.Color)
                , new PointF((float)CenterPoint.U + FontDistance, (float)CenterPoint.V + FontDistance));
            }
        }

        public override bool IsMouseHover(PointF p)
        {
            return false;
        }

        public override bool IsMouseInSide(PointF p)
        {
            // Inclusive on all four edges, so a point exactly on the BaseRectangle border counts
            // as inside.
            return p.X >= BaseRectangle.Location.X && p.X <= BaseRectangle.Location.X + BaseRectangle.Width && p.Y >= BaseRectangle.Location.Y && p.Y <= BaseRectangle.Location.Y + BaseRectangle.Height;
        }

        public override bool IsIntersect(RectangleF rect)
        {
            return rect.IntersectsWith(BaseRectangle);
        }

        public void CalculateBaseRectangle()
        {
            // Hit area is the full arm span, not the inner box: HalfLength 30 at (100, 100) gives
            // a 60x60 square from (70, 70). It is recomputed when the point changes or moves.
            this.BaseRectangle = new Rectangle(new Point((int)this.CenterPoint.U - this.HalfLength, (int)this.CenterPoint.V - this.HalfLength), new Size(this.HalfLength * 2, this.HalfLength * 2));
        }

        public override void OnKeyDown(object sender, KeyEventArgs e)
        {

        }

        public override void OnKeyUp(object sender, KeyEventArgs e)
        {

        }

        public override void OnMouseDownWhenNew(PointF p)
        {

        }

        public override void OnMouseMoveWhenNew(PointF p)
        {

        }

        public override void OnMouseUpWhenNew(PointF p)
        {

        }

        /// <summary>
        /// Moves U and V and recomputes BaseRectangle to follow them.
        /// </summary>
        public override void Translate(float x, float y)
        {
            CenterPoint.U += x;
            CenterPoint.V += y;
            CalculateBaseRectangle();
        }


        protected override void DrawResult(Graphics g)
        {

        }

        public override string GetDisplayText()
        {
            // Shows U, V, X and Y in default number formatting, unlike the two-decimal label in
            // Draw.
            return $"U:{CenterPoint.U} V:{CenterPoint.V};X:{this.CenterPoint.X} Y:{this.CenterPoint.Y}";
        }
    }
}
