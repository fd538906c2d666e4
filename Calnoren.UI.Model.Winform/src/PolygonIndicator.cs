/*
 * Draws a closed polygon from a list of vertices, optionally filled, with its Name centred below
 * the lowest vertex when remarks are on. Unlike the base indicator, it overrides IsMouseInSide
 * with an even-odd ray cast, so points inside its area register. The constructors read a flat list
 * of alternating x and y values and return early when it has fewer than six numbers.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    [IndicatorType(IndicatorTypeEnum.Polygon)]
    public class PolygonIndicator : UIIndicator
    {
        public List<PointF> Points { get; set; } = new List<PointF>();

        public PolygonIndicator()
        {

        }

        /// <summary>
        /// Values are paired as (x, y), and fewer than six numbers leave Points empty. An odd
        /// trailing value is dropped, so seven values give three vertices.
        /// </summary>
        public PolygonIndicator(List<double> pointList)
        {
            if (pointList.Count < 6) return;
            this.Points = new List<PointF>();
            for (int i = 0; i < pointList.Count - 1; i += 2)
            {
                Points.Add(new PointF((float)pointList[i], (float)pointList[i + 1]));
            }
        }

        /// <summary>
        /// 构建带填充背景的多边形指示
        /// </summary>
        /// <param name="pointList"></param>
        /// <param name="fillColor"></param>
        public PolygonIndicator(List<double> pointList, Color? fillColor = null)
        {
            if (pointList.Count < 6) return;
            this.Points = new List<PointF>();
            for (int i = 0; i < pointList.Count - 1; i += 2)
            {
                Points.Add(new PointF((float)pointList[i], (float)pointList[i + 1]));
            }
            // A null fill colour means unfilled and Transparent; any colour turns filling on.
            if (fillColor == null)
            {
                this.IsFilled = false;
                this.FillColor = Color.Transparent;
            }
            else
            {
                this.IsFilled = true;
                FillColor = fillColor.Value;
            }
        }

        public override object Clone()
        {
            var result = new PolygonIndicator();
            // Vertices and FillColor are copied; other properties take the defaults of a new
            // indicator.
            result.Points = Points.Select(u => new PointF(u.X, u.Y)).ToList();
            result.FillColor = this.FillColor;
            return result;
        }

        public override void Draw(Graphics g)
        {
            var points = Points.ToArray();

            // With fewer than three vertices nothing is drawn.
            if (points.Length < 3)
            {
                return;
            }

            g.DrawPolygon(Pen, points);
            if (IsFilled)
            {
                // When the polygon is selected, the fill uses the pen colour instead of FillColor.
                if (this.State == EnumHelper.ElementState.Selected)
                {
                    g.FillPolygon(new SolidBrush(this.Pen.Color), points);
                }
                else
                {
                    g.FillPolygon(new SolidBrush(this.FillColor), points);
                }
            }
            if (this.IsShowRemark && !string.IsNullOrWhiteSpace(Name))
            {
                // The name is centred on the average vertex X, with its top 5 pixels below the
                // largest Y; vertices at y 10, 40 and 70 put the text top at 75.
                var strWidth = g.MeasureString(Name, this.Font);
                float y = Points.OrderBy(u => u.Y).Last().Y;
                float avgX = Points.Average(u => u.X);
                g.DrawString(Name, Font, new SolidBrush(Pen.Color), avgX - strWidth.Width / 2, y + 5);
            }
        }
        public override string GetDisplayText()
        {
            // Lists vertices as "x y" pairs to two decimals, separated by commas.
            return string.Join(",", Points.Select(u => u.X.ToString("f2") + " " + u.Y.ToString("f2")));
        }

        public override bool IsMouseInSide(PointF p)
        {
            if (Points == null || Points.Count == 0)
            {
                return false;
            }

            // Counts edges crossed by a ray from p toward positive X; an odd count means inside.
            // For the square (0,0),(10,0),(10,10),(0,10) and p (5,5), only the right edge at x 10
            // lies beyond p, giving 1, so p is inside. Horizontal edges are skipped, which avoids
            // dividing by zero, and each edge's Y range includes its lower end but not its upper
            // end, so a vertex where two edges meet is counted once.
            int j = 0;
            int count = 0;
            for (var i = 0; i < Points.Count; i++)
            {
                // j runs one vertex ahead of i and wraps to 0 at the last vertex, so the closing
                // edge back to the first vertex is included.
                j = i == Points.Count - 1 ? 0 : j + 1;
                if (Points[i].Y != Points[j].Y && (p.Y >= Points[i].Y && p.Y < Points[j].Y || p.Y >= Points[j].Y && p.Y < Points[i].Y) && p.X < (Points[j].X - Points[i].X) * (p.Y - Points[i].Y) / (Points[j].Y - Points[i].Y) + Points[i].X)
                {
                    count++;
                }
            }

            return count % 2 > 0;
        }
    }
}
