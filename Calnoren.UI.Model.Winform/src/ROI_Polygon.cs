/*
 * Defines a polygon region of interest built one vertex per mouse click and stored in
 * CreatePoints. While the element is in the New state it draws the clicked path plus a segment to
 * the last mouse position. In other states it draws the closed outline, an optional translucent
 * fill and the name below the shape. Point containment uses ray casting and also decides whether
 * the mouse can move the element, while the rectangle test checks only the vertices.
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
    public class ROI_Polygon : ElementBase
    {
        private PointF _mouseMovePoint = PointF.Empty;

        public override object Clone()
        {
            ROI_Polygon newShape = new ROI_Polygon();
            // A new NoticedPoints is built from the current vertices, so the clone gets its own
            // list object.
            newShape.CreatePoints = new NoticedPoints(this.CreatePoints);
            newShape.ID = this.ID;
            newShape.Name = this.Name;
            newShape.IsFilled = this.IsFilled;
            newShape.FillColor = this.FillColor;
            newShape.BaseWidth = this.BaseWidth;
            newShape.BaseColor = this.BaseColor;

            return newShape;
        }

        public override void Draw(Graphics g)
        {
            if (State == EnumHelper.ElementState.New)
            {
                // Nothing is drawn before the first click.
                if (CreatePoints.Count < 1) return;

                var points = new List<PointF>();
                points.AddRange(CreatePoints);
                // The last mouse position is appended, so the open path ends in a preview segment
                // to the cursor. The path is not closed while creating.
                points.Add(_mouseMovePoint);

                for (int i = 0; i < points.Count - 1; i++)
                {
                    g.DrawLine(Pen, points[i], points[i + 1]);
                }
            }
            else
            {
                g.DrawPolygon(Pen, CreatePoints.ToArray());

                if (IsFilled)
                    g.FillPolygon(new SolidBrush(Color.FromArgb(100, FillColor)), CreatePoints.ToArray());

                if (this.IsShowRemark && !string.IsNullOrWhiteSpace(Name))
                {
                    var width = g.MeasureString(Name, Font);
                    // The caption uses the same placement as the defect overlay: 5 px below the
                    // lowest vertex, centred on the mean x.
                    float maxY = this.CreatePoints.OrderBy(u => u.Y).Last().Y;
                    float avgX = this.CreatePoints.Average(u => u.X);
                    g.DrawString(Name, Font, new SolidBrush(FillColor), avgX - width.Width / 2, maxY + 5);
                }

            }
        }


        public override string GetDisplayText()
        {

            // Vertices are listed as "x y" pairs joined by commas, for example "0 0,10 0,10 20".
            return string.Join(",", this.CreatePoints.Select(u => $"{u.X} {u.Y}"));
        }

        public override bool IsIntersect(RectangleF rect)
        {

            // Returns true as soon as any vertex lies within the rectangle, edges included. The
            // polygon's edges and interior are not compared with it.
            foreach (var item in this.CreatePoints)
            {
                if (item.X >= rect.Location.X && item.Y >= rect.Location.Y && item.X <= rect.Location.X + rect.Width && item.Y <= rect.Location.Y + rect.Height)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool IsMouseHover(PointF p)
        {
            return false;
        }

        public override bool IsMouseInSide(PointF p)
        {
            //射线法判断点是否在多边形内部
            if (CreatePoints == null || CreatePoints.Count == 0)
                return false;

            // j follows the vertex after i and wraps to 0 at the last vertex, so the closing edge
            // back to the first point is also tested.
            int i, j = 0, crossPointCount = 0;
            for (i = 0; i < CreatePoints.Count; i++)
            {
                if (i == CreatePoints.Count - 1)
                    j = 0;
                else
                    j++;

                // An edge counts only if it is not horizontal and p.Y lies in the half-open span
                // between its two y values. The half-open span keeps a vertex shared by two edges
                // from being counted twice.
                if ((CreatePoints[i].Y != CreatePoints[j].Y) && (((p.Y >= CreatePoints[i].Y) && (p.Y < CreatePoints[j].Y)) || ((p.Y >= CreatePoints[j].Y) && (p.Y < CreatePoints[i].Y))))
                {
                    // Finds the x where the edge crosses the horizontal line through p, and counts
                    // the crossing when that x lies to the right of p. For example, edge
                    // (10,0)-(10,20) and p (5,5) cross at x 10, which is greater than 5.
                    if (p.X < (CreatePoints[j].X - CreatePoints[i].X) * (p.Y - CreatePoints[i].Y) / (CreatePoints[j].Y - CreatePoints[i].Y) + CreatePoints[i].X)
                        crossPointCount++;//偶数在多边形外
                }
            }

            return ((crossPointCount % 2) > 0);//奇数在多边形内
        }

        public override bool IsMouseCanMoveElement(PointF p)
        {
            return IsMouseInSide(p);
        }

        public override void OnKeyDown(object sender, KeyEventArgs e)
        {

        }
        public override void OnKeyUp(object sender, KeyEventArgs e)
        {
        }

        public override void OnMouseDownWhenNew(PointF p)
        {
            // Each press adds a vertex; mouse up adds nothing.
            CreatePoints.Add(p);
        }

        public override void OnMouseMoveWhenNew(PointF p)
        {
            _mouseMovePoint = p;
        }

        public override void OnMouseUpWhenNew(PointF p)
        {

        }
        public override void Translate(float x, float y)
        {
            // The shifted vertices go into a new NoticedPoints that replaces the reference held by
            // CreatePoints, so anything still holding the old list keeps the old coordinates.
            this.CreatePoints = new NoticedPoints(this.CreatePoints.Select(u => new PointF(u.X + x, u.Y + y)).ToList());
        }
        /// <summary>
        /// 绘制结果
        /// </summary>
        /// <param name="g"></param>
        protected override void DrawResult(Graphics g)
        {
        }
    }
}
