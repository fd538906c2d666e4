/*
 * Draws a defect as a polygon outline built from its point list, with a caption centred under its
 * lowest point. The interior is shaded according to the selection state and the fill setting.
 * DrawDefectWithClassNo repaints the same polygon as a solid grey whose level is the defect's
 * class number. Hit tests always report no hit and the creation and key handlers do nothing, so
 * the element only displays. Translate shifts the defect's points in place.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;

namespace Calnoren.UI.Model.Winform
{
    public class PolygonResultDisplay : DefectResultDisplay
    {
        public PolygonResultDisplay()
            : base()
        {
        }

        public PolygonResultDisplay(DefectDetail _defect, string _displayTxt,  Color _fillColor, bool _isFilled, int _fontSize)
        {
            this.DefectInfo = _defect;
            this.DisplayTxt =_displayTxt ;
            this.FillColor = _fillColor;
            this.IsFilled = _isFilled;
            this.FontSize = _fontSize;
        }

        public override object Clone()
        {
            return new PolygonResultDisplay(this.DefectInfo.Clone(), this.DisplayTxt, this.FillColor, this.IsFilled, this.FontSize);
        }

        public override void Draw(Graphics g)
        {
            var _points = this.DefectInfo.Points.ToArray();
            // Two points or fewer enclose no area. Returning here also keeps the caption code
            // below from calling Last and Average on an empty point list, where they would throw.
            if (_points.Length <= 2)
            {
                return;
            }

            g.DrawPolygon(new Pen(this.FillColor, 1), _points);

            //检测高亮标注时
            if (State == EnumHelper.ElementState.Selected)
            {
                // A selected defect also gets a 3-pixel frame around its bounding Rect, which is
                // stored apart from Points.
                g.DrawRectangle(new Pen(this.FillColor, 3), DefectInfo.Rect.X, DefectInfo.Rect.Y, DefectInfo.Rect.Width, DefectInfo.Rect.Height);
            }


            //当遮罩为true时，遮罩   
            if (this.IsFilled)
            {
                // When IsFilled is set, alpha 20 gives a faint tint in the Normal state, and every
                // other state fills at alpha 120, a little under half opacity.
                if (State == EnumHelper.ElementState.Normal)
                {
                    g.FillPolygon(new SolidBrush(Color.FromArgb(20, this.FillColor)), _points);
                }
                else
                {
                    g.FillPolygon(new SolidBrush(Color.FromArgb(120, this.FillColor)), _points);
                }
            }

            // A selected polygon is filled at alpha 120 even when IsFilled is false.
            if (State == EnumHelper.ElementState.Selected)
            {
                g.FillPolygon(new SolidBrush(Color.FromArgb(120, this.FillColor)), _points);
            }

            Font font = new Font("Tahoma", this.FontSize);
            var width = g.MeasureString(this.DisplayTxt, font);

            // The caption is anchored 5 px below the largest y, centred on the mean vertex x and
            // shifted left by half its measured width. For example, points (0,0), (10,0) and
            // (10,20) give avgX 6.67 and a text top of 25.
            float maxY = this.DefectInfo.Points.OrderBy(u => u.Y).Last().Y;
            float avgX = this.DefectInfo.Points.Average(u => u.X);
            g.DrawString(this.DisplayTxt, font, new SolidBrush(this.FillColor), avgX - width.Width / 2, maxY + 5);

        }

        public override void DrawDefectWithClassNo(Graphics g)
        {
            // All three channels get ClassNo, so the pixel value encodes the class. FromArgb
            // throws if ClassNo falls outside 0–255.
            g.FillPolygon(new SolidBrush(Color.FromArgb(this.DefectInfo.ClassNo, this.DefectInfo.ClassNo, this.DefectInfo.ClassNo)), this.DefectInfo .Points.ToArray());
        }

        public override string GetDisplayText()
        {
            return DisplayTxt;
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
            return false;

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

        //位移Translate方法，为各个子类实现
        public override void Translate(float x, float y)
        {
            // PointF is a value type, so each shifted point has to be written back through the
            // indexer for the stored entry to change.
            for (int i = 0; i < this.DefectInfo.Points.Count; i++)
            {
                this.DefectInfo.Points[i] = new PointF(this.DefectInfo.Points[i].X + x, this.DefectInfo.Points[i].Y + y);
            }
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
