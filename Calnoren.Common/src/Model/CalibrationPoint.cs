/*
 * Holds one calibration pair, a platform position X/Y and an image position U/V, with change
 * notification for bound editors. The numeric setters raise PropertyChanged only when the value
 * actually changes, while IsBasePoint raises it on every set. The constructors fill either side or
 * both from PointF or CustomizedPoint values, truncating the platform side to whole numbers.
 */
using System.ComponentModel;
using System.Drawing;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 校正点模型数据(平台坐标->像素坐标)
    /// </summary>
    public class CalibrationPoint : IComplexDisplay, INotifyPropertyChanged
    {
        private double x;
        /// <summary>
        /// 设备坐标-X
        /// </summary>
        [ResCategory("标定坐标")]
        [ResDescription("平台坐标-X")]

        public double X
        {
            get => x; set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // fires the event, while assigning the same value again fires nothing.
                if (x != value)
                {
                    x = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("X"));
                    }
                }
            }
        }
        private double y;

        /// <summary>
        /// 设备坐标-Y
        /// </summary>
        [ResCategory("标定坐标")]
        [ResDescription("平台坐标-Y")]
        public double Y
        {
            get => y; set
            {
                if (y != value)
                {
                    y = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Y"));
                    }
                }
            }
        }

        private double u;

        /// <summary>
        /// 手眼校准点-U
        /// </summary>
        [ResCategory("像素坐标")]
        [ResDescription("像素坐标-U")]
        public double U
        {
            get => u; set
            {
                if (u != value)
                {
                    u = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("U"));
                    }
                }
            }
        }
        private double v;

        /// <summary>
        /// 手眼校准点-V
        /// </summary>
        [ResCategory("像素坐标")]
        [ResDescription("像素坐标-V")]
        public double V
        {
            get => v; set
            {
                if (v != value)
                {
                    v = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("V"));
                    }
                }
            }
        }

        private bool isBasePoint = false;

        [ResCategory("快捷设置")]
        [ResDescription("是否基准点")]
        [ResDisplayName("基准点")]

        public bool IsBasePoint
        {
            // No equality check here, so assigning the current value still notifies listeners.
            get => isBasePoint; set
            {
                isBasePoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBasePoint"));
            }
        }

        /// <summary>
        /// 唯一标记
        /// </summary>

        [Browsable(false)]

        public string Id { get; set; } = Guid.NewGuid().ToString();


        /// <summary>
        /// 实现类的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// 构造函数
        /// </summary>
        public CalibrationPoint()
        {
        }

        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="p"></param>
        /// <param name="isImagePoint"></param>
        public CalibrationPoint(PointF p, bool isImagePoint = true)
        {
            // With the default isImagePoint of true, only U and V are filled, at full precision,
            // and X and Y stay 0.
            if (isImagePoint)
            {
                U = p.X;
                V = p.Y;
            }
            else
            {
                // Platform coordinates are cast to int, truncating toward zero, then stored back
                // as double: 12.7 becomes 12 and -3.6 becomes -3.
                X = (int)p.X;
                Y = (int)p.Y;
            }
        }

        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="imagePoint"></param>
        /// <param name="platPoint"></param>
        public CalibrationPoint(CustomizedPoint imagePoint, CustomizedPoint platPoint)
        {
            // The image side keeps its fractions, while the platform side is truncated as in the
            // PointF constructor. A platform point of (10.9, -0.5) gives X 10 and Y 0.
            U = imagePoint.X;
            V = imagePoint.Y;
            X = (int)platPoint.X;
            Y = (int)platPoint.Y;
        }

        #region ToString显示
        /// <summary>
        /// ToString函数
        /// </summary>
        /// <returns></returns>
        public override string ToString() => this.GetDisplayText();

        /// <summary>
        /// ToString函数
        /// </summary>
        /// <returns></returns>
        public string GetDisplayText()
        {
            // Each value gets three decimals in the current culture. X 10, Y 0, U 1.25, V 2 gives
            // "X:10.000,Y:0.000;U:1.250,V:2.000".
            return $"X:{X.ToString("f3")},Y:{Y.ToString("f3")};U:{U.ToString("f3")},V:{V.ToString("f3")}";
        }

        #endregion
    }
}
