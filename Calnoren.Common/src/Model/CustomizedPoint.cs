/*
 * A mutable 2-D point used for display, CSV output and ordering, with change notification on X and
 * Y. Constructors copy from System.Drawing points, another CustomizedPoint or a list of PLC
 * register values. The operators and OffsetClone return new points, while Offset changes this one
 * in place. CompareTo orders points by X and then Y, and GetHashCode is built from the same two
 * values, so points with equal coordinates sort and hash alike.
 */
using System.ComponentModel;
using System.Drawing;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 模型点坐标
    /// </summary>

    public class CustomizedPoint : IComplexDisplay, ICSVOutput, INotifyPropertyChanged, IComparable<CustomizedPoint>
    {
        #region 坐标
        private double x = 0;
        /// <summary>
        /// 模型点X坐标
        /// </summary>
        [ResCategory("坐标设置")]
        [ResDescription("X坐标")]

        public double X
        {
            get => x;
            set
            {
                // The event fires only on a real change. When set from a constructor it reaches no
                // one, since no handler can be attached yet.
                if (value != x)
                {
                    x = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("X"));
                }
            }
        }

        private double y = 0;
        /// <summary>
        /// 模型点Y坐标
        /// </summary>


        [ResCategory("坐标设置")]
        [ResDescription("Y坐标")]
        public double Y
        {
            get => y;
            set
            {
                if (value != y)
                {
                    y = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Y"));
                }
            }
        }

        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public CustomizedPoint()
        {
        }

        /// <summary>
        /// 带参构造方法
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public CustomizedPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// 带参构造方法
        /// </summary>
        /// <param name="p"></param>
        public CustomizedPoint(Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        /// <summary>
        /// 带参构造方法
        /// </summary>
        /// <param name="p"></param>
        public CustomizedPoint(PointF p)
        {
            this.X = p.X;
            this.Y = p.Y;
        }

        /// <summary>
        /// 带参构造方法
        /// </summary>
        /// <param name="p"></param>
        public CustomizedPoint(CustomizedPoint p)
        {
            this.X = p.X;
            this.Y = p.Y;
        }

        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="plcValues"></param>
        public CustomizedPoint(List<int> plcValues)
        {
            // Exactly four values are required. A null list or any other count leaves the point at
            // (0, 0) without error.
            if (plcValues == null || plcValues.Count != 4) return;
            // X and Y take the first two results of the helper's conversion of the four values.
            var temp = StaticHelper.ParseUnsignShortListToInt(plcValues, 2, false);
            this.X = temp[0];
            this.Y = temp[1];
        }



        /// <summary>
        /// 根据X，Y构建点位
        /// </summary>
        /// <param name="Xs"></param>
        /// <param name="Ys"></param>
        public static List<CustomizedPoint> GetPoints(List<double> Xs, List<double> Ys)
        {
            List<CustomizedPoint> points = new List<CustomizedPoint>();
            // Pairing stops at the shorter list: 3 Xs and 2 Ys give 2 points, and an empty list
            // gives none.
            for (int i = 0; i < Xs.Count && i < Ys.Count; i++)
            {
                points.Add(new(Xs[i], Ys[i]));
            }
            return points;
        }
        /// <summary>
        /// 获取两点间的直线距离
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double GetDistance(CustomizedPoint p1, CustomizedPoint p2) => Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));



        /// <summary>
        /// ToString函数
        /// </summary>
        /// <returns></returns>
        public override string ToString() => GetDisplayText();
        /// <summary>
        /// 用于前端显示的下拉文本
        /// </summary>
        /// <returns></returns>
        public virtual string GetDisplayText()
        {
            // Uses default double formatting, unlike the three-decimal CSV output, so (1.5, 0)
            // shows as "X:1.5;Y:0".
            return $"X:{X};Y:{Y}";
        }
        /// <summary>
        /// 获取CSV的表头
        /// </summary>
        public virtual string GetCSVHead() => "X,Y";
        /// <summary>
        /// 获取CSV的数据
        /// </summary>
        /// <returns></returns>
        public virtual string GetCSVData()
        {
            // Values are split by ',' as in the header, with three decimals, e.g. (1.5, 2) gives
            // "1.500,2.000".
            return X.ToString("f3") + "," + Y.ToString("f3");
        }

        /// <summary>
        /// 克隆当前点，按照输入的点位进行偏移
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public CustomizedPoint OffsetClone(CustomizedPoint point) => new CustomizedPoint(X + point.X, Y + point.Y);

        /// <summary>
        /// 偏移当前点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public void Offset(CustomizedPoint point)
        {
            // Goes through the setters, so subscribers see X and Y change as two separate events.
            // OffsetClone, by contrast, leaves this point untouched.
            X += point.X;
            Y += point.Y;
        }
        /// <summary>
        /// 实现SortedSet接口
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(CustomizedPoint other)
        {
            // Lexicographic order: X decides first and Y only breaks ties. (1, 5) sorts before (2,
            // 0) and after (1, 3). A null other throws when other.X is read.
            if (X == other.X && Y == other.Y) return 0;
            int result = X.CompareTo(other.X);
            if (result != 0) return result;
            return Y.CompareTo(other.Y);
        }

        /// <summary>
        /// 重载GetHashCode方法
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash comes from the tuple of the two coordinates, so it changes whenever X or Y
            // is set. A point changed after being placed in a hashed or sorted collection no
            // longer sits where that collection expects it.
            return new Tuple<double, double>(X, Y).GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region operator
        /// <summary>
        /// Every operator returns a new point and leaves both operands unchanged.
        /// </summary>
        public static CustomizedPoint operator -(CustomizedPoint p1, CustomizedPoint p2) => new CustomizedPoint(p1.X - p2.X, p1.Y - p2.Y);
        public static CustomizedPoint operator +(CustomizedPoint p1, CustomizedPoint p2) => new CustomizedPoint(p1.X + p2.X, p1.Y + p2.Y);
        /// <summary>
        /// Dividing by zero follows double rules and gives infinities or NaN rather than an
        /// exception.
        /// </summary>
        public static CustomizedPoint operator /(CustomizedPoint p1, double ratio)
        {
            return new CustomizedPoint(p1.X / ratio, p1.Y / ratio);
        }

        public static CustomizedPoint operator *(CustomizedPoint p1, double ratio)
        {
            return new CustomizedPoint(p1.X * ratio, p1.Y * ratio);
        }
        #endregion
    }
}
