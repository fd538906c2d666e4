using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 带变更通知的点集合 (NoticedList needs reference types, PointF is a value type)
    /// </summary>
    public class NoticedPoints : ObservableCollection<PointF>
    {
        public NoticedPoints()
        {
        }

        public NoticedPoints(IEnumerable<PointF> points) : base(points)
        {
        }
    }
}
