/*
 * Extends the simple defect record with a detection result and a point set, and supplies copies of
 * it. It offers a constructor that lifts a simple record, a deep Clone, and a method that rebuilds
 * the bounding rectangle from the points. Both copying paths copy Rect through its own Clone, so a
 * copy's rectangle can change without touching the source.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class DefectDetail : DefectDetailSimple
    {
        public EnumHelper.ResultState DetectResult { get; set; }
        /// <summary>
        /// 缺陷包含的点集
        /// 其中第一个点为该缺陷对应的检出结果中的code值
        /// </summary>
        public List<PointF> Points { get; set; } = new List<PointF>();

        #region 构造函数
        public DefectDetail() { }
        /// <summary>
        /// Takes only class, scores, area, rectangle, attach info and final result from the simple
        /// record. Id, ParentIds, PixelSize, the other areas and Points keep their defaults.
        /// </summary>
        public DefectDetail(DefectDetailSimple simple)
        {
            ClassNo = simple.ClassNo;
            ClassName = simple.ClassName;
            Probability = simple.Probability;
            Uncertainty = simple.Uncertainty;
            Area = simple.Area;
            Rect = simple.Rect.Clone();
            AttachInfo = simple.AttachInfo;
            FinalResult = simple.FinalResult;
        }
        #endregion 构造函数

        public DefectDetail Clone()
        {
            DefectDetail defect = new DefectDetail();
            defect.ClassNo = ClassNo;
            defect.ClassName = ClassName;
            defect.Probability = Probability;
            defect.Uncertainty = Uncertainty;
            defect.Area = Area;
            defect.AreaInActual = AreaInActual;
            defect.AreaInCrop = AreaInCrop;
            defect.Rect = Rect.Clone();
            // With no points the copy keeps the fresh empty list from the initializer, so it never
            // shares the source's list.
            if (Points.Count > 0)
            {
                defect.Points = Points.ConvertAll(u => new PointF(u.X, u.Y));
            }
            defect.PixelSize = PixelSize;
            defect.DetectResult = this.DetectResult;
            defect.FinalResult = FinalResult;
            defect.Id = Id;
            defect.ParentIds = new List<string>(this.ParentIds);
            defect.Remark = this.Remark;
            defect.AttachInfo = this.AttachInfo;
            defect.IsAbandoned = this.IsAbandoned;
            return defect;
        }

        public void RefreshRectByPoints()
        {
            // Points must not be empty, since Max and Min throw on an empty sequence. Example:
            // points (2,3), (5,1) and (4,7) give the minimum corner (2,1) and extents of 3 by 6.
            var maxX = Points.Max(u => u.X);
            var minX = Points.Min(u => u.X);
            var maxY = Points.Max(u => u.Y);
            var minY = Points.Min(u => u.Y);
            Rect = new PointRectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
