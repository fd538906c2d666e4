/*
 * Abstract base for defect overlays: it wraps a DefectDetail and exposes its measurements as
 * formatted strings for display. Subclasses supply the drawing, including a pass that paints the
 * defect in a grey level taken from its class number.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;

namespace Calnoren.UI.Model.Winform
{
    public abstract class DefectResultDisplay : ElementBase
    {
        /// <summary>
        /// 缺陷
        /// </summary>
        public DefectDetail DefectInfo { get; set; } = new DefectDetail();

        public string DisplayTxt = "";
        public int FontSize = 15;
        public bool IsLabel { get; set; } = false;
        public virtual void SetDefectColor(System.Drawing.Color defectColor)
        {
            FillColor = defectColor;
        }
        public string AreaStr { get => DefectInfo .AreaInActual.ToString("f4");  }

        /// <summary>
        /// Width and height are converted from pixels by multiplying the bounding Rect extent by
        /// PixelSize, so a 40 px width at 0.005 gives "0.2000"; AreaStr, by contrast, formats
        /// AreaInActual as stored.
        /// </summary>
        public string WidthStr { get => (DefectInfo.Rect.Width * DefectInfo.PixelSize).ToString("f4"); }
        public string HeightStr { get => (DefectInfo.Rect.Height * DefectInfo.PixelSize).ToString("f4"); }
        /// <summary>
        /// The factor 100 turns a fraction into a percentage, so 0.8731 is shown as "87.31".
        /// </summary>
        public string Probability { get => (DefectInfo.Probability * 100).ToString("f2"); }
        public string Uncertainty { get => (DefectInfo.Uncertainty * 100).ToString("f2"); }
        public string ResultStr { get => EnumHelper.GetEnumDescription(DefectInfo.FinalResult); }
        public string ClassName { get => DefectInfo.ClassName; set => DefectInfo.ClassName = value; }
        /// <summary>
        /// Enum.Parse here is case-sensitive and throws on any text that is not an exact
        /// ResultState member name.
        /// </summary>
        public string Result { get => DefectInfo.FinalResult.ToString(); set => DefectInfo.FinalResult =(EnumHelper.ResultState)System.Enum.Parse(typeof(EnumHelper.ResultState), value); }
        public abstract void DrawDefectWithClassNo(System.Drawing.Graphics g);
    }
}
