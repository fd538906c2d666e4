/*
 * Copies class labels and geometry from matching defects in originDefectList onto defects in
 * curDefectList, matching by how much their rectangles overlap as filled HALCON regions. Every
 * origin/current pair gets two overlap ratios and a score that adds them. Pairs are then taken
 * greedily from the highest score down. Accepting a pair removes every other pair that shares
 * either defect, so each defect is matched at most once. Current defects left unmatched keep their
 * own values and are logged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;

namespace Calnoren.Common.Base
{
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        private void InheritDefectNameFrom1stNetResult(List<DefectDetail> curDefectList, List<DefectDetail> originDefectList)
        {
            // A copy, so matched defects can be removed without changing the caller's list;
            // whatever remains is logged at the end.
            var unmatchedCurDefects = new List<DefectDetail>(curDefectList);
            // Holds anonymous objects, so it is typed dynamic to reach their fields after sorting.
            var matchDetails = new List<dynamic>();
            originDefectList.ForEach(origin =>
            {
                // HALCON takes rows before columns, so the Y values are passed first.
                HOperatorSet.GenRegionPolygonFilled(out HObject regionOrigin, origin.Rect.GetPoints().Select(u => u.Y).ToArray(), origin.Rect.GetPoints().Select(u => u.X).ToArray());
                HOperatorSet.AreaCenter(regionOrigin, out HTuple originArea, out HTuple _, out HTuple _);
                curDefectList.ForEach(cur =>
                {
                    HOperatorSet.GenRegionPolygonFilled(out HObject regionCurrent, cur.Rect.GetPoints().Select(u => u.Y).ToArray(), cur.Rect.GetPoints().Select(u => u.X).ToArray());
                    HOperatorSet.AreaCenter(regionCurrent, out HTuple curArea, out HTuple _, out HTuple _);
                    HOperatorSet.Intersection(regionOrigin, regionCurrent, out HObject regionIntersection);
                    HOperatorSet.AreaCenter(regionIntersection, out HTuple areaOfIntersection, out _, out _);

                    // Example: origin area 100, current area 120, intersection 90 gives
                    // RatioOrigin 0.9, RatioCur 0.75 and Score 1.65, which matches on the 90%
                    // rule.
                    var ratioOrigin = areaOfIntersection.D / originArea.D;
                    var ratioCurrent = areaOfIntersection.D / curArea.D;
                    matchDetails.Add(new
                    {
                        Score = ratioCurrent + ratioOrigin,
                        RatioOrigin = ratioOrigin,
                        RatioCur = ratioCurrent,
                        CurDefect = cur,
                        OriginDefect = origin
                    });
                    regionIntersection.Dispose();
                    regionCurrent.Dispose();
                });
                regionOrigin.Dispose();
            });
            // With descending order, index 0 is always the best pair still left.
            matchDetails = matchDetails.OrderByDescending(u => u.Score).ToList();
            while (matchDetails.Count > 0)
            {
                var curMax = matchDetails[0];
                // Match when the intersection covers at least 90% of the origin, or at least 80%
                // of both regions. The list is sorted by Score, not by these ratios, so a failing
                // pair is dropped and the pairs below it are still checked.
                if (curMax.RatioOrigin >= 0.9 || (curMax.RatioOrigin >= 0.8 && curMax.RatioCur >= 0.8))
                {
                    matchDetails.Remove(curMax);
                    // Drops every remaining pair that uses either defect, which keeps the matching
                    // one-to-one.
                    matchDetails.RemoveAll(u => u.CurDefect == curMax.CurDefect || u.OriginDefect == curMax.OriginDefect);
                    unmatchedCurDefects.Remove(curMax.CurDefect);
                    curMax.CurDefect.ClassName = curMax.OriginDefect.ClassName;
                    curMax.CurDefect.ClassNo = curMax.OriginDefect.ClassNo;
                    // A new list, so later edits to one defect's points don't reach the other.
                    curMax.CurDefect.Points = new List<PointF>(curMax.OriginDefect.Points);
                    curMax.CurDefect.Rect = new PointRectangle(curMax.OriginDefect.Rect.X, curMax.OriginDefect.Rect.Y, curMax.OriginDefect.Rect.Width, curMax.OriginDefect.Rect.Height);
                    curMax.CurDefect.Area = curMax.OriginDefect.Area;
                    curMax.CurDefect.Probability = curMax.OriginDefect.Probability;
                    curMax.CurDefect.Uncertainty = curMax.OriginDefect.Uncertainty;
                }
                else
                {
                    // Only this pair is dropped; both defects can still match through lower-scored
                    // pairs.
                    matchDetails.Remove(curMax);
                }
            }
            if (unmatchedCurDefects.Count > 0)
            {
                unmatchedCurDefects.ForEach(defectDetail =>
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Information, $"{defectDetail.NetName} {defectDetail.ClassName} {defectDetail.Rect.GetDisplayText()}未能获取匹配缺陷");
                });
            }
        }
    }
}
