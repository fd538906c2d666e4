/*
 * A text overlay element that draws parallel lists of lines, font colors and optional back colors,
 * starting at StartX and StartY. Line i uses color entry i, and when a color list is shorter than
 * the text, its last entry is reused. Draw can first stack the leading StartLineForAnotherColumns
 * lines as one column. It then lays out the remaining lines in columns of LineLimit lines side by
 * side, starting below that lead column. Hit tests return false and the creation and key handlers
 * do nothing, so the element is drawn without taking part in mouse or keyboard editing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public class TextDisplay : ElementBase
    {
        public int StartX { get; set; }
        public int StartY { get; set; }
        public List<string> Text { get; set; } = new List<string>();
        public List<Color> FontColor { get; set; } = new List<Color>();
        public List<Color?> BackColor { get; set; } = new List<Color?>();
        public int FontSize { get; set; } = 15;
        public int LineLimit { get; set; } = 10;
        public int StartLineForAnotherColumns { get; set; } = 0;

        public TextDisplay()
        {
        }

        /// <summary>
        /// The back color defaults to null, which means no background box is drawn behind this
        /// line.
        /// </summary>
        public TextDisplay(string text, int startX, int startY, int fontSize, Color fontColor, Color? backColor = default)
        {
            this.Text.Add(text);
            this.StartX = startX;
            this.StartY = startY;
            this.FontSize = fontSize;
            this.FontColor.Add(fontColor);
            this.BackColor.Add(backColor);
        }

        public TextDisplay(int startX, int startY, int fontSize, List<string> textList, List<Color> fontColorList, List<Color?> backColorList)
        {
            // Copies the lists, so later changes to the caller's lists do not affect this element.
            this.Text = new List<string>(textList);
            this.StartX = startX;
            this.StartY = startY;
            this.FontSize = fontSize;
            this.FontColor = new List<Color>(fontColorList);
            this.BackColor = new List<Color?>(backColorList);
        }

        /// <summary>
        /// Clears all three lists together so their indexes stay aligned.
        /// </summary>
        public void ClearText()
        {
            this.Text.Clear();
            this.FontColor.Clear();
            this.BackColor.Clear();
        }

        /// <summary>
        /// Lines added here always get a non-null back color.
        /// </summary>
        public void AddText(string text, Color foreColor, Color backColor)
        {
            this.Text.Add(text);
            this.FontColor.Add(foreColor);
            this.BackColor.Add(new Color?(backColor));
        }

        public override object Clone()
        {
            return null;
        }

        public override void Draw(Graphics g)
        {
            // Passed by ref across all columns, so colors follow each line's overall position
            // rather than its place within a column.
            int currentIndex = 0;
            float topLeftY = StartY;
            float startX = StartX;

            // The lead column is stacked at StartX. The following columns start below it at the
            // same x.
            if (StartLineForAnotherColumns > 0 && Text.Count > 0)
            {
                List<string> list = Text.Take<string>(this.StartLineForAnotherColumns).ToList<string>();
                List<SizeF> sizeFList = list.Select<string, SizeF>(u => g.MeasureString(u, new Font(this.Font.FontFamily, this.FontSize))).ToList<SizeF>();
                // The row height is taken from the first measured line, and every row in the
                // column uses it.
                float height = sizeFList[0].Height;
                float maxWidth = sizeFList.Max(u => u.Width);
                DrawTextColumn(g, ref currentIndex, ref topLeftY, startX, list, height, maxWidth);
            }

            float columnStartY = topLeftY;
            int index = 0;
            for (; ; index++)
            {
                List<string> list = Text.Skip(StartLineForAnotherColumns + LineLimit * index).Take(LineLimit).ToList();
                if (list.Count > 0)
                {
                    topLeftY = columnStartY;
                    List<SizeF> sizeFList = list.Select<string, SizeF>(u => g.MeasureString(u, new Font(this.Font.FontFamily, this.FontSize))).ToList<SizeF>();
                    float height = sizeFList[0].Height;
                    float maxWidth = sizeFList.Max(u => u.Width);
                    DrawTextColumn(g, ref currentIndex, ref topLeftY, startX, list, height, maxWidth);
                    // The next column starts 10 units to the right of this column's widest line.
                    startX += maxWidth + 10f;
                }
                else
                    break;
            }
        }

        private void DrawTextColumn(
          Graphics g,
          ref int index,
          ref float topLeftY,
          float topLeftX,
          List<string> list,
          float height,
          float maxWidth)
        {
            foreach (string text in list)
            {
                Color? backColor = new Color?();
                if (this.BackColor != null && this.BackColor.Count != 0)
                {
                    // An index past the end of the list reuses the last back color.
                    backColor = index >= this.BackColor.Count ? this.BackColor[this.BackColor.Count - 1] : this.BackColor[index];
                    // Any back color other than Transparent is redrawn with alpha 80 so the canvas
                    // shows through.
                    if (backColor.HasValue && backColor.Value != Color.Transparent)
                        backColor = new Color?(Color.FromArgb(80, backColor.Value));
                }
                // Red is used when no font colors are given.
                Color fontColor = Color.Red;
                if (this.FontColor.Count > 0)
                    fontColor = index >= this.FontColor.Count ? this.FontColor[this.FontColor.Count - 1] : this.FontColor[index];
                // Y advances before drawing. With StartY 0 and a row height of 20, the first box
                // top lands at 24 and its text at 33.
                topLeftY = topLeftY + height + 8f;
                if (backColor.HasValue)
                    g.FillRectangle(new SolidBrush(backColor.Value), topLeftX - 5f, topLeftY - 4f, maxWidth + 10f, height + 8f);
                g.DrawString(text, new Font(this.Font.FontFamily, this.FontSize), new SolidBrush(fontColor), new PointF(topLeftX, topLeftY + 5f));
                ++index;
            }
        }

        public override string GetDisplayText()
        {
            // All lines are joined on a single line, separated by spaces.
            return string.Join(" ", this.Text);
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

        public override void Translate(float x, float y)
        {
        }

        protected override void DrawResult(Graphics g)
        {
        }
    }
}
