using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 矩形区域，X/Y为左上角，Width/Height为宽高（像素）
    /// </summary>
    public class PointRectangle : IComplexDisplay
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public PointRectangle()
        {
        }

        public PointRectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The bounding box of the points, so four rotated corners give the upright rectangle that
        /// holds them. An empty or null list gives an empty rectangle at 0,0.
        /// </summary>
        public PointRectangle(List<PointF> points)
        {
            if (points == null || points.Count == 0)
            {
                return;
            }
            X = points.Min(p => p.X);
            Y = points.Min(p => p.Y);
            Width = points.Max(p => p.X) - X;
            Height = points.Max(p => p.Y) - Y;
        }

        /// <summary>
        /// 四个角点，顺时针：左上、右上、右下、左下
        /// </summary>
        public PointF[] GetPoints()
        {
            return new PointF[]
            {
                new PointF(X, Y),
                new PointF(X + Width, Y),
                new PointF(X + Width, Y + Height),
                new PointF(X, Y + Height),
            };
        }

        /// <summary>
        /// 平移
        /// </summary>
        public void Offset(SizeF size)
        {
            X += size.Width;
            Y += size.Height;
        }

        public PointRectangle Clone()
        {
            return new PointRectangle(X, Y, Width, Height);
        }

        public string GetDisplayText()
        {
            return $"({X:f2},{Y:f2},{Width:f2},{Height:f2})";
        }
    }
}
