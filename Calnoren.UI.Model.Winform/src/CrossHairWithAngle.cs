/*
 * Draws a numbered marker for a paired ImagePoint and PlatPoint. The marker is a box and a cross
 * at the image point, plus a thick arrow pointing along Angle and a three-line label with both
 * coordinate pairs and the angle. The constructor takes Angle and availability from the image
 * point when it is of the richer point types, then builds BaseRectangle from the image point and
 * the box size. GetCrossHairList pairs two equal-length lists into markers numbered from 1. The
 * pen is green or red depending on IsAvailable, and hit tests use the box only.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public class CrossHairWithAngle : ElementBase
    {
        /// <summary>
        /// These overrides only hide the inherited ID, Index, Name and IsEnabled from the property
        /// grid; values pass through to the base.
        /// </summary>
        [Browsable(false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        [Browsable(false)]

        public override int Index { get => base.Index; set => base.Index = value; }
        [Browsable(false)]
        public override string Name { get => base.Name; set => base.Name = value; }
        [Browsable(false)]
        public override bool IsEnabled { get => base.IsEnabled; set => base.IsEnabled = value; }

        /// <summary>
        /// Draw and CalculateBaseRectangle use this point's X and Y directly as pixel positions.
        /// </summary>
        [Category("位置属性")]
        [Description("像素坐标信息")]

        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public CustomizedPoint ImagePoint { get; set; }

        [Category("位置属性")]
        [Description("机台坐标信息")]

        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public CustomizedPoint PlatPoint { get; set; }

        /// <summary>
        /// Given in degrees and measured counter-clockwise on screen: Draw converts it to radians
        /// and subtracts the sine term because image Y grows downward.
        /// </summary>
        [Category("位置属性")]
        [Description("倾斜角度")]

        public double Angle { get; set; }

        /// <summary>
        /// Half the side of both the drawn box and BaseRectangle; 40 gives an 80-pixel square.
        /// </summary>
        [Category("显示属性")]
        [Description("标记框大小")]
        [Browsable(false)]

        public int HalfRectangleSize { get; set; } = 40;
        [Category("显示属性")]
        [Description("标记线长度")]
        [Browsable(false)]

        public int HalfLength { get; set; } = 100;
        /// <summary>
        /// Chooses the pen colour in SetNormalPen; it stays true unless the image point is an
        /// AvailablePoint carrying its own flag.
        /// </summary>
        [Category("显示属性")]
        [Description("标记点可用属性")]

        public bool IsAvailable { get; set; } = true;

        public CrossHairWithAngle()
        {
        }
        public CrossHairWithAngle(int index, CustomizedPoint imagePoint, CustomizedPoint platPoint)
        {

            this.ImagePoint = imagePoint;
            this.PlatPoint = platPoint;
            // The two type checks are separate, so a point that is of both types supplies both
            // values; any other point leaves Angle at 0 and IsAvailable true.
            if (imagePoint is CustomizedPointWithAngle cp)
            {
                this.Angle = cp.Angle;
            }
            if (imagePoint is AvailablePoint ap)
            {
                this.IsAvailable = ap.IsAvailable;
            }
            this.Index = index;
            // Needs ImagePoint already assigned, so it runs after the assignments above.
            CalculateBaseRectangle();
        }
        /// <summary>
        /// Pairs items by position: lists of three give markers indexed 1, 2 and 3, where marker 2
        /// joins imagePointList[1] with platPointList[1]. Unequal counts return null rather than an
        /// empty list, so callers must check for null.
        /// </summary>
        public static List<CrossHairWithAngle> GetCrossHairList<T1, T2>(List<T1> imagePointList, List<T2> platPointList)
            where T1 : CustomizedPoint
            where T2 : CustomizedPoint
        {
            if (imagePointList.Count != platPointList.Count) return null;

            List<CrossHairWithAngle> crossHairList = new List<CrossHairWithAngle>();
            for (int i = 0; i < imagePointList.Count; i++)
            {
                crossHairList.Add(new CrossHairWithAngle(i + 1, imagePointList[i], platPointList[i]));
            }
            return crossHairList;
        }

        /// <summary>
        /// Replaces the pen on each call: green for available points, red otherwise, both 1 wide.
        /// </summary>
        protected override void SetNormalPen()
        {
            if (this.IsAvailable)
            {
                this.Pen = new Pen(Color.Green, 1);
            }
            else
            {
                this.Pen = new Pen(Color.Red, 1);
            }
        }

        public override object Clone()
        {
            return null;
        }

        public override void Draw(Graphics g)
        {
            g.DrawRectangle(Pen, (float)(this.ImagePoint.X - HalfRectangleSize), (float)(this.ImagePoint.Y - HalfRectangleSize), HalfRectangleSize * 2, HalfRectangleSize * 2);
            g.DrawLine(Pen, (float)(ImagePoint.X), (float)(ImagePoint.Y - HalfLength), (float)(ImagePoint.X), (float)(ImagePoint.Y + HalfLength));
            g.DrawLine(Pen, (float)(ImagePoint.X - HalfLength), (float)(ImagePoint.Y), (float)(ImagePoint.X + HalfLength), (float)(ImagePoint.Y));
            // A separate pen, 3.5 wider than the current one and ending in an arrow anchor, draws
            // the direction arrow so the box and cross keep the thin pen.
            Pen penCopy = new Pen(Pen.Color, Pen.Width + 3.5f);
            penCopy.StartCap = LineCap.AnchorMask;
            penCopy.EndCap = LineCap.ArrowAnchor;

            // The arrow is HalfLength long: Angle 90 with HalfLength 100 at (500, 500) ends at
            // about (500, 400), pointing straight up.
            g.DrawLine(penCopy,
                new PointF((float)ImagePoint.X, (float)ImagePoint.Y),
                new PointF((float)(ImagePoint.X + HalfLength * Math.Cos(Angle * Math.PI / 180)),
                (float)(ImagePoint.Y - HalfLength * Math.Sin(Angle * Math.PI / 180)))
                );

            // The \r\n breaks split the label into three lines: index with image coordinates,
            // PlatPoint coordinates, then the angle.
            var text = $"{this.Index}  图像坐标:{this.ImagePoint.X},{this.ImagePoint.Y}\r\n机台坐标：{this.PlatPoint.X},{this.PlatPoint.Y}\r\n角度：{this.Angle}";
            g.DrawString(text, Font, new SolidBrush(Pen.Color)
            , new PointF((float)ImagePoint.X + FontDistance, (float)ImagePoint.Y + FontDistance));

        }

        public override bool IsMouseHover(PointF p)
        {
            return false;
        }

        public override bool IsMouseInSide(PointF p)
        {
            // Inclusive on all four edges of BaseRectangle.
            return p.X >= BaseRectangle.Location.X && p.X <= BaseRectangle.Location.X + BaseRectangle.Width && p.Y >= BaseRectangle.Location.Y && p.Y <= BaseRectangle.Location.Y + BaseRectangle.Height;
        }

        public override bool IsIntersect(RectangleF rect)
        {
            return rect.IntersectsWith(BaseRectangle);
        }

        public void CalculateBaseRectangle()
        {
            // Covers the box only, not the longer arms. It is computed here and in the
            // constructor, so a later change to ImagePoint or HalfRectangleSize needs another
            // call.
            this.BaseRectangle = new Rectangle(new Point((int)this.ImagePoint.X - HalfRectangleSize, (int)this.ImagePoint.Y - HalfRectangleSize), new Size(HalfRectangleSize * 2, HalfRectangleSize * 2));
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

        public override void Translate(float x, float y)
        {

        }

        protected override void DrawResult(Graphics g)
        {

        }

        public override string GetDisplayText()
        {
            return "";
        }
    }
}
