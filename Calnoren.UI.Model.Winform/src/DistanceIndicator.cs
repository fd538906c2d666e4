/*
 * Draws a dimension annotation between two points. The drawing is rotated so the segment lies
 * horizontal, then it draws end dots, extension lines offset sideways by Offset, arrowheads with
 * tips on those lines, and a dimension line broken around the centred DistanceText. The Graphics
 * state is saved first and restored at the end, so the rotation does not carry into later drawing.
 * GetAnglePoint supplies every derived point as a distance and direction from a given point. Dot
 * and arrowhead sizes scale with Font.Size rather than with the segment length.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 距离箭头指示
    /// </summary>
    public class DistanceIndicator : UIIndicator
    {
        /// <summary>
        /// The measured segment in drawing coordinates; Draw rotates about the origin, not about
        /// either point.
        /// </summary>
        public CustomizedPoint StartPoint { get; set; }
        public CustomizedPoint EndPoint { get; set; }
        /// <summary>
        /// 偏移：箭头到指示端的两倍长度
        /// </summary>
        public float Offset { get; set; }
        /// <summary>
        /// Drawn centred in a gap in the dimension line, and also returned by GetDisplayText.
        /// </summary>
        public string DistanceText { get; set; }

        /// <summary>
        /// Each flag controls the dot, extension line and arrowhead at its end; the dimension line
        /// and text are drawn either way.
        /// </summary>
        public bool IsShowStartArrow { get; set; } = true;
        public bool IsShowEndArrow { get; set; } = true;

        public override object Clone()
        {
            // The copy gets new point objects; the arrow flags and style come from the new
            // instance's defaults.
            return new DistanceIndicator()
            {
                StartPoint = new CustomizedPoint(StartPoint),
                EndPoint = new CustomizedPoint(EndPoint),
                DistanceText = DistanceText,
                Offset = this.Offset,
            };
        }
        public override void Draw(Graphics g)
        {
            GraphicsState state = g.Save();
            double angle = 0;

            // Vertical segments take plus or minus 90 degrees by direction, so (0,0) to (0,10)
            // gives pi/2.
            if (this.StartPoint.X == this.EndPoint.X)
            {
                if (this.StartPoint.Y <= this.EndPoint.Y)
                {
                    angle = Math.PI / 2;
                }
                else
                {
                    angle = -Math.PI / 2;
                }
            }
            else
            {
                angle = Math.Atan2(this.EndPoint.Y - this.StartPoint.Y, EndPoint.X - this.StartPoint.X);
            }

            // Rotating both points by -angle about the origin lays them on one horizontal line
            // with the end to the right; (0,0) to (10,10) becomes (0,0) to about (14.14,0).
            // Drawing with the Graphics rotated by +angle then maps everything back onto the real
            // segment.
            Matrix mat = new Matrix();
            mat.RotateAt((float)-angle * 180 / (float)Math.PI, new PointF(0, 0));
            PointF[] points = new PointF[]
            {
                new PointF((float)this.StartPoint.X,(float)this.StartPoint.Y)
                ,new PointF((float)this.EndPoint.X,(float)this.EndPoint.Y)
            };

            mat.TransformPoints(points);

            g.RotateTransform((float)(angle * 180 / Math.PI));

            var newStartPoint = new CustomizedPoint(points[0].X, points[0].Y);
            var newEndPoint = new CustomizedPoint(points[1].X, points[1].Y);

            // Each end gets three points straight off the segment, on the side chosen by Offset's
            // sign, at 0.2, 1 and 1.3 times |Offset|; Offset 50 puts them 10, 50 and 65 away. The
            // extension line runs from the first to the third, and the arrow tip sits at the
            // second.
            var startArOffsetPoint = GetAnglePoint(newStartPoint, Offset * 0.2f, 0 + ((Offset >= 0) ? 1 : -1) * Math.PI / 2);
            var startOffsetPoint = GetAnglePoint(newStartPoint, Offset * 1f, 0 + ((Offset >= 0) ? 1 : -1) * Math.PI / 2);
            var startOffsetPoint2 = GetAnglePoint(newStartPoint, Offset * 1.3f, 0 + ((Offset >= 0) ? 1 : -1) * Math.PI / 2);

            var endArOffsetPoint = GetAnglePoint(newEndPoint, Offset * 0.2f, 0 + ((Offset >= 0) ? 1 : -1) * Math.PI / 2);
            var endOffsetPoint = GetAnglePoint(newEndPoint, Offset * 1f, 0 + ((Offset >= 0) ? 1 : -1) * Math.PI / 2);
            var endOffsetPoint2 = GetAnglePoint(newEndPoint, Offset * 1.3f, 0 + ((Offset >= 0) ? 1 : -1) * Math.PI / 2);

            if (this.IsShowStartArrow)
            {
                // A dot of diameter Font.Size / 2.5 centred on the point, for example 4 pixels at
                // size 10.
                g.FillEllipse(new SolidBrush(this.BaseColor), (float)(newStartPoint.X - this.Font.Size / 5), (float)(newStartPoint.Y - this.Font.Size / 5), (float)(Font.Size / 2.5), (float)(Font.Size / 2.5));
                g.DrawLine(new Pen(BaseColor, BaseWidth), (float)startArOffsetPoint.X, (float)startArOffsetPoint.Y, (float)startOffsetPoint2.X, (float)startOffsetPoint2.Y);

                // The tip is at the offset point, and the two back corners are 2.2 * Font.Size
                // away (22 at size 10) at 18 degrees either side of the direction toward the end,
                // so the head points out at the extension line.
                var startArPoint1 = GetAnglePoint(startOffsetPoint, Font.Size * 2.2f, Math.PI / 10);
                var startArPoint2 = GetAnglePoint(startOffsetPoint, Font.Size * 2.2f, -Math.PI / 10);

                g.FillPolygon(new SolidBrush(this.BaseColor), new PointF[]
                {
                new PointF((float)startOffsetPoint.X,(float)startOffsetPoint.Y),
                new PointF((float)startArPoint1.X,(float)startArPoint1.Y),
                new PointF((float)startArPoint2.X,(float)startArPoint2.Y)
                });
            }
            if (this.IsShowEndArrow)
            {
                g.FillEllipse(new SolidBrush(this.BaseColor), (float)(newEndPoint.X - this.Font.Size / 5), (float)(newEndPoint.Y - this.Font.Size / 5), (float)(Font.Size / 2.5), (float)(Font.Size / 2.5));
                g.DrawLine(new Pen(BaseColor, BaseWidth), (float)endArOffsetPoint.X, (float)endArOffsetPoint.Y, (float)endOffsetPoint2.X, (float)endOffsetPoint2.Y);

                // Mirrors the start arrowhead: the corners lie toward the start, about pi plus or
                // minus 18 degrees.
                var endArPoint1 = GetAnglePoint(endOffsetPoint, Font.Size * 2.2f, Math.PI + Math.PI / 10);
                var endArPoint2 = GetAnglePoint(endOffsetPoint, Font.Size * 2.2f, -Math.PI - Math.PI / 10);

                g.FillPolygon(new SolidBrush(this.BaseColor), new PointF[]
                {
                    new PointF((float)endOffsetPoint.X,(float)endOffsetPoint.Y),
                    new PointF((float)endArPoint1.X,(float)endArPoint1.Y),
                    new PointF((float)endArPoint2.X,(float)endArPoint2.Y)
                });
            }

            // The dimension line stops 10 pixels short of the text box on each side, with the box
            // centred between the two offset points. Offset points at x 0 and 200 with 60-wide
            // text leave a gap from 60 to 140.
            var dtSize = g.MeasureString(DistanceText, Font);
            var dtCenter = (endOffsetPoint + startOffsetPoint) / 2;
            var dtRect = new RectangleF((float)(dtCenter.X - dtSize.Width / 2), (float)(dtCenter.Y - dtSize.Height / 2), dtSize.Width, dtSize.Height);
            // In the rotated frame both offset points share one Y, so the start point's Y serves
            // both line pieces.
            var dtStart = new CustomizedPoint(dtCenter.X - dtSize.Width / 2 - 10, startOffsetPoint.Y);
            var dtEnd = new CustomizedPoint(dtCenter.X + dtSize.Width / 2 + 10, startOffsetPoint.Y);
            g.DrawLine(new Pen(BaseColor, BaseWidth), (float)startOffsetPoint.X, (float)startOffsetPoint.Y, (float)dtStart.X, (float)dtStart.Y);
            g.DrawLine(new Pen(BaseColor, BaseWidth), (float)dtEnd.X, (float)dtEnd.Y, (float)endOffsetPoint.X, (float)endOffsetPoint.Y);
            g.DrawString(DistanceText, Font, new SolidBrush(this.BaseColor), dtRect);
            g.Restore(state);
        }

        /// <summary>
        /// Returns point1 moved by |radius| at the given angle. Because of the absolute value,
        /// direction comes only from angleInRadian, which is why callers carry Offset's sign in the
        /// angle.
        /// </summary>
        private CustomizedPoint GetAnglePoint(CustomizedPoint point1, float radius, double angleInRadian)
        {
            radius = Math.Abs(radius);
            return new CustomizedPoint(point1.X + radius * Math.Cos(angleInRadian), point1.Y + radius * Math.Sin(angleInRadian));
        }

        public override string GetDisplayText()
        {
            return DistanceText;
        }
    }
}
