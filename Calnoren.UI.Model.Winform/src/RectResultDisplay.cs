/*
 * Draws one defect's bounding rectangle from DefectInfo over an image, with a label below it. The
 * outline width and the fill alpha depend on the element State: normal draws light, and any other
 * state draws stronger. DrawDefectWithClassNo paints the same rectangle as a solid grey mask
 * instead. Translate moves the rectangle, while the hit tests and the mouse-creation handlers do
 * nothing. The display is therefore built from existing defect data rather than drawn by the user.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public class RectResultDisplay : DefectResultDisplay
    {
        public RectResultDisplay()
            : base()
        {
        }

        public RectResultDisplay(DefectDetail _defect, string _displayTxt,  Color _fillColor, bool _isFilled, int _fontSize)
        {
            this.DefectInfo = _defect;
            this.DisplayTxt = _displayTxt ;
            this.FillColor = _fillColor;
            this.IsFilled = _isFilled;
            this.FontSize = _fontSize;
        }

        public override object Clone()
        {
            // Built through the parameterless constructor and then filled in; DefectInfo is cloned
            // so that moving the copy leaves this rectangle where it is. State is not set here.
            RectResultDisplay cloned = new RectResultDisplay();
            cloned.DefectInfo = this.DefectInfo.Clone();
            cloned.DisplayTxt = this.DisplayTxt;
            cloned.FillColor = this.FillColor;
            cloned.FontSize = this.FontSize;
            cloned.IsFilled = this.IsFilled;
            return cloned;
        }

        public override void Draw(Graphics g)
        {
            // Empty or inverted rectangles are skipped, including their label.
            if (this.DefectInfo.Rect.Width <= 0 || this.DefectInfo.Rect.Height <= 0)
            {
                return;
            }

            //状态为 正常时
            if (State == EnumHelper.ElementState.Normal)
            {

                g.DrawRectangle(new Pen(this.FillColor, 1), DefectInfo.Rect.X, DefectInfo.Rect.Y, DefectInfo.Rect.Width, DefectInfo.Rect.Height);

            }
            else
            {
                // Any state other than normal, such as clicked or hovered, draws a 3-pixel
                // outline.
                g.DrawRectangle(new Pen(this.FillColor, 3), DefectInfo.Rect.X, DefectInfo.Rect.Y, DefectInfo.Rect.Width, DefectInfo.Rect.Height);

            }


            //当遮罩为true时，遮罩   
            if (this.IsFilled)
            {
                // Filling at alpha 20 keeps defects faint in normal state, while alpha 120 makes a
                // highlighted rectangle clearly stand out.
                if (State == EnumHelper.ElementState.Normal)
                {
                    g.FillPolygon(new SolidBrush(Color.FromArgb(20, this.FillColor)), DefectInfo.Rect.GetPoints());
                }
                else
                {
                    g.FillPolygon(new SolidBrush(Color.FromArgb(120, this.FillColor)), DefectInfo.Rect.GetPoints());
                }
            }

            // The label font is sized from FontSize, which defaults to 15 on the base class.
            Font font = new Font("Tahoma", this.FontSize);
            var width = g.MeasureString(this.DisplayTxt, font);

            // The label is centred on the rectangle's horizontal middle and placed 5 pixels below
            // its bottom edge.
            g.DrawString(this.DisplayTxt, font, new SolidBrush(this.FillColor), (float)(DefectInfo.Rect.X + DefectInfo.Rect.Width / 2.0 - width.Width / 2.0), DefectInfo.Rect.Y + DefectInfo.Rect.Height + 5);
        }


        public override void DrawDefectWithClassNo(Graphics g)
        {
            // ClassNo becomes a grey level for a class mask and must lie within 0 to 255.
            g.FillPolygon(new SolidBrush(Color.FromArgb(this.DefectInfo .ClassNo, this.DefectInfo .ClassNo, this.DefectInfo .ClassNo)), this.DefectInfo .Rect.GetPoints());
        }

        public override string GetDisplayText()
        {
            // The text shows the result, the label and the rectangle as X, Y, width and height.
            return $"{DefectInfo.FinalResult} {DisplayTxt} ({DefectInfo.Rect.X},{DefectInfo.Rect.Y},{DefectInfo.Rect.Width},{DefectInfo.Rect.Height})";
        }

        /// <summary>
        /// Each hit test reports no hit, whatever point or rectangle is given.
        /// </summary>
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

        /// <summary>
        /// These creation handlers are empty, because the rectangle comes from DefectInfo rather
        /// than from mouse clicks.
        /// </summary>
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
        /// Shifts the stored rectangle by the given amounts; for example, (10,20,30,40) moved by
        /// (5,-5) becomes (15,15,30,40), keeping its size.
        /// </summary>
        public override void Translate(float x, float y)
        {
            this.DefectInfo.Rect.Offset(new SizeF(x, y));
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
