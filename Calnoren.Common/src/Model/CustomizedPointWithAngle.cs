/*
 * Extends the 2-D point with an angle, and AvailablePoint further marks a position as available or
 * already used. Angle is a plain property, so unlike X and Y it raises no change notification.
 * Both classes extend the base display text.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 带R轴的点位模型
    /// </summary>

    public class CustomizedPointWithAngle : CustomizedPoint
    {
        /// <summary>
        /// 角度
        /// </summary>

        [ResCategory("坐标设置")]
        [ResDescription("角度")]
        [ResDisplayName("角度")]
        public double Angle { get; set; }

        /// <summary>
        /// 构建返回
        /// </summary>
        public CustomizedPointWithAngle() { }

        /// <summary>
        /// 通过X，Y，R参数构建返回
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="r"></param>
        public CustomizedPointWithAngle(double x, double y, double r)
        {
            X = x;
            Y = y;
            Angle = r;
        }

        /// <summary>
        /// 通过PLC值网络传输值构建返回
        /// </summary>
        /// <param name="plcValues"></param>
        public CustomizedPointWithAngle(List<int> plcValues)
        {
            // Six values are required here, against four for the plain point; otherwise X, Y and
            // Angle all stay 0. The first three helper results become X, Y and Angle.
            if (plcValues == null || plcValues.Count != 6) return;
            var temp = StaticHelper.ParseUnsignShortListToInt(plcValues, 2, false);
            X = temp[0];
            Y = temp[1];
            Angle = temp[2];
        }
        /// <summary>
        /// 通过X、Y、R构建点位
        /// </summary>
        /// <param name="Xs"></param>
        /// <param name="Ys"></param>
        /// <param name="Rs"></param>
        /// <returns></returns>
        public static List<CustomizedPointWithAngle> GetPoints(List<double> Xs, List<double> Ys, List<double> Rs)
        {
            List<CustomizedPointWithAngle> points = new List<CustomizedPointWithAngle>();
            for (int i = 0; i < Xs.Count && i < Ys.Count && i < Rs.Count; i++)
            {
                // Each value passes through float before widening back to double, so precision
                // drops: 0.1 comes back as about 0.10000000149.
                points.Add(new((float)Xs[i], (float)Ys[i], (float)Rs[i]));
            }
            return points;
        }
        /// <summary>
        /// ToString函数
        /// </summary>
        /// <returns></returns>
        public override string ToString() => GetDisplayText();

        /// <inheritdoc/>
        public override string GetDisplayText()
        {
            // Angle uses default formatting, giving e.g. "X:1;Y:2;Angle:90".
            return base.GetDisplayText() + ";Angle:" + Angle.ToString();
        }
    }

    /// <summary>
    /// 可用的角度
    /// </summary>
    public class AvailablePoint : CustomizedPointWithAngle, ICloneable
    {
        /// <summary>
        /// 是否是可用的位置
        /// </summary>

        public bool IsAvailable { get; set; } = false;

        /// <summary>
        /// 已经使用了，上一次比较过，防止重复使用
        /// </summary>
        public bool IsUsed { get; set; } = false;

        public AvailablePoint()
        {
        }

        /// <summary>
        /// ToString函数
        /// </summary>
        /// <returns></returns>
        public override string ToString() => GetDisplayText();
        /// <inheritdoc/>
        public override string GetDisplayText()
        {
            // Only unavailable points get a suffix; available ones show the plain angle text.
            return base.GetDisplayText() + (IsAvailable ? "" : " 不可用 ");
        }

        /// <inheritdoc/>
        public object Clone()
        {
            // IsUsed is not copied, so a clone always starts unused even when the source was used.
            return new AvailablePoint()
            {
                X = this.X,
                Y = this.Y,
                Angle = this.Angle,
                IsAvailable = this.IsAvailable
            };
        }
    }
}
