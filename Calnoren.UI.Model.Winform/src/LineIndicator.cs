/*
 * Draws a straight line between two points with a chevron at the midpoint whose tip points toward
 * EndPoint. The chevron arms run back from the midpoint at 165 degrees either side of the line
 * direction. Their length is a tenth of the line, kept between 30 and 100. Indicators are built
 * from explicit points or from a flat list of four numbers, and both of those constructors set the
 * pen through SetNormalPen.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    [IndicatorType(IndicatorTypeEnum.Line)]
    public class LineIndicator : UIIndicator
    {
        public CustomizedPoint StartPoint { get; set; }

        public CustomizedPoint EndPoint { get; set; }

        public LineIndicator()
        {

        }
        /// <summary>
        /// Expects [x1, y1, x2, y2]; any other count returns early, leaving both points null and
        /// SetNormalPen uncalled.
        /// </summary>
        public LineIndicator(List<double> pointList)
        {
            if (pointList.Count != 4)
                return;
            this.StartPoint = new CustomizedPoint(pointList[0], pointList[1]);
            this.EndPoint = new CustomizedPoint(pointList[2], pointList[3]);
            SetNormalPen();
        }

        public LineIndicator(CustomizedPoint startPoint, CustomizedPoint endPoint, Color? lineColor = null, int lineWidth = 5)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            // A null colour falls back to Lime; the colour and width are set before SetNormalPen
            // is called.
            this.BaseColor = lineColor == null ? Color.Lime : lineColor.Value;
            this.BaseWidth = lineWidth;
            SetNormalPen();
        }

        public override object Clone()
        {
            // Copies both points as new objects, along with the base colour and width.
            var result = new LineIndicator();
            result.StartPoint = new CustomizedPoint(StartPoint.X, StartPoint.Y);
            result.EndPoint = new CustomizedPoint(EndPoint.X, EndPoint.Y);
            result.BaseWidth = this.BaseWidth;
            result.BaseColor = this.BaseColor;
            return result;
        }

        public override void Draw(Graphics g)
        {
            g.DrawLine(Pen, (float)StartPoint.X, (float)StartPoint.Y, (float)EndPoint.X, (float)EndPoint.Y);

            var center = (StartPoint + EndPoint) / 2;
            var angle = System.Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X);
            // Turning 165 degrees either way from the line direction points both arms back toward
            // StartPoint, so the midpoint is the tip of an arrow toward EndPoint.
            var armAngle1 = angle + 165 * Math.PI / 180;
            var armAngle2 = angle - 165 * Math.PI / 180;
            double length = 100;
            var lineLength = Math.Sqrt((StartPoint.X - EndPoint.X) * (StartPoint.X - EndPoint.X) + (StartPoint.Y - EndPoint.Y) * (StartPoint.Y - EndPoint.Y));

            // Arm length is 10% of the line, capped at 100 and raised to at least 30: a 500-long
            // line gets 50, a 2000-long line gets 100, and a 100-long line gets 30.
            length = new List<double>() { length, lineLength * 0.1 }.Min();

            if (length < 30)
            {
                length = 30;
            }

            g.DrawLine(Pen, (float)center.X, (float)center.Y, (float)(center.X + System.Math.Cos(armAngle1) * length), (float)(center.Y + System.Math.Sin(armAngle1) * length));
            g.DrawLine(Pen, (float)center.X, (float)center.Y, (float)(center.X + System.Math.Cos(armAngle2) * length), (float)(center.Y + System.Math.Sin(armAngle2) * length));
        }

        public override string GetDisplayText()
        {
            return $"{this.StartPoint.GetDisplayText()} - {this.EndPoint.GetDisplayText()}";
        }
    }
}
