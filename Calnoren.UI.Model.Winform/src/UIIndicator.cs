/*
 * Base for display-only indicators: every hit test here returns false, and every key, mouse,
 * translate and result-drawing hook does nothing. Subclasses override only what they need, as the
 * polygon indicator does for IsMouseInSide.
 */
using Calnoren.Common.Model;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    public abstract class UIIndicator : ElementBase
    {
        public override bool IsIntersect(RectangleF rect)
        {
            // No rectangle ever counts as overlapping an indicator.
            return false;
        }

        /// <summary>
        /// 指示标记的鼠标悬停逻辑无须实现
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public override bool IsMouseHover(PointF p)
        {
            return false;
        }
        /// <summary>
        /// 指示标记的点击判定逻辑无须实现
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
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
