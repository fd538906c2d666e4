/*
 * Marks a single point with an X-shaped cross whose diagonals reach Radius in each direction from
 * Center. The constructors copy the given coordinates into a new CustomizedPoint and set the pen.
 * GetPointList maps a list of points into indicators one to one, in the same order.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    [IndicatorType(IndicatorTypeEnum.Point)]
    public class PointIndicator : UIIndicator
    {
        public CustomizedPoint Center { get; set; } = new CustomizedPoint();
        public float Radius { get; set; } = 20;

        /// <summary>
        /// Sets how far the text drawn in Draw sits up and to the left of the cross, beyond Radius.
        /// </summary>
        public override int FontDistance { get; set; } = 25;

        public PointIndicator()
        {
            this.SetNormalPen();
        }

        public PointIndicator(float x, float y)
        {
            this.Center = new CustomizedPoint();
            this.Center.X = x;
            this.Center.Y = y;
            this.SetNormalPen();
        }

        public PointIndicator(CustomizedPoint point)
        {
            this.Center = new CustomizedPoint(point.X, point.Y);
            this.SetNormalPen();
        }
        /// <summary>
        /// Expects [x, y]; any other count returns early, keeping the default-constructed Center
        /// and skipping SetNormalPen.
        /// </summary>
        public PointIndicator(List<double> pointList)
        {
            if (pointList.Count != 2)
                return;
            this.Center = new CustomizedPoint(pointList[0], pointList[1]);
            this.SetNormalPen();
        }

        public static List<PointIndicator> GetPointList<T>(List<T> points) where T : CustomizedPoint
        {
            return points.ConvertAll(p => new PointIndicator(p)).ToList();
        }

        public override object Clone()
        {
            // Only Center is copied, as a new point; every other property has the value a fresh
            // indicator gets from its parameterless constructor, which also sets the pen.
            var result = new PointIndicator();
            result.Center = new CustomizedPoint(Center.X, Center.Y);
            return result;
        }

        public override void Draw(Graphics g)
        {
            // The diagonals span 2 * Radius: with Radius 20 at (100,100) they run from (80,120) to
            // (120,80) and from (80,80) to (120,120).
            g.DrawLine(Pen, (float)Center.X - Radius, (float)Center.Y + Radius, (float)Center.X + Radius, (float)Center.Y - Radius);
            g.DrawLine(Pen, (float)Center.X - Radius, (float)Center.Y - Radius, (float)Center.X + Radius, (float)Center.Y + Radius);
            var text = $"";
            g.DrawString(text, Font, new SolidBrush(Pen.Color)
            , new PointF((float)Center.X - Radius - FontDistance, (float)Center.Y - Radius - FontDistance));

        }

        public override string GetDisplayText()
        {
            // Shows X and Y in default number formatting.
            return $"X:{this.Center.X};Y:{this.Center.Y}";
        }
    }
}
