/*
 * Copies labels, geometry or both from defects found by a first network pass onto overlapping
 * defects from a later pass. Each pair of first-pass and later rectangles becomes a filled Halcon
 * region, and their shared area is measured as a fraction of each. Pairs are then matched
 * greedily, starting from the largest combined overlap, with each defect used at most once. The
 * option flags decide what is copied, and later defects left without a match are logged as
 * warnings.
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
    /// <summary>
    /// The base class of machine learning
    /// </summary>
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        #region InheriteTester

        /// <summary>
        /// Inherit defect name from the 1st net result
        /// </summary>
        private void InheritDefectNameFrom1stNetResult(List<DefectDetail> curDefectList, List<DefectDetail> originDefectList, InheriteOption inheriteOption)
        {
            // The other options are tested as bit flags below, so this value alone skips all
            // region work.
            if (inheriteOption == InheriteOption.NoneInherite)
            {
                return;
            }

            // Matched defects are removed from this copy, so whatever remains at the end is
            // exactly the set with no partner.
            var needMatch = new List<DefectDetail>(curDefectList);
            // Holds one entry per first-pass and later pair, so its size is the product of the two
            // list counts.
            List<dynamic> matchDetails = new ();
            originDefectList.ForEach(origin =>
            {
                // The polygon takes rows before columns, hence Y values first and X values second.
                HOperatorSet.GenRegionPolygonFilled(out HObject regionOrigin, new HTuple(origin.Rect.GetPoints().Select(u => u.Y).ToArray()), new HTuple(origin.Rect.GetPoints().Select(u => u.X).ToArray()));
                HOperatorSet.AreaCenter(regionOrigin, out HTuple originArea, out _, out _);
                curDefectList.ForEach(cur =>
                {
                    HOperatorSet.GenRegionPolygonFilled(out HObject regionCur, new HTuple(cur.Rect.GetPoints().Select(u => u.Y).ToArray()), new HTuple(cur.Rect.GetPoints().Select(u => u.X).ToArray()));
                    HOperatorSet.AreaCenter(regionCur, out HTuple curArea, out _, out _);
                    HOperatorSet.Intersection(regionOrigin, regionCur, out HObject regionIntersection);
                    HOperatorSet.AreaCenter(regionIntersection, out HTuple intersectionArea, out _, out _);
                    // For example, a first-pass area of 100, a later area of 50 and an overlap of
                    // 45 give RatioOrigin 0.45, RatioCur 0.9 and a Score of 1.35.
                    double scoreRatioOrigin = intersectionArea.D / originArea.D;
                    double scoreRatioCur = intersectionArea.D / curArea.D;
                    matchDetails.Add(new { Score = scoreRatioCur + scoreRatioOrigin, RatioOrigin = scoreRatioOrigin, RatioCur = scoreRatioCur, CurDefect = cur, OriginDefect = origin });
                    regionIntersection.Dispose();
                    regionCur.Dispose();
                });
                regionOrigin.Dispose();
            });

            matchDetails = matchDetails.OrderByDescending(u => u.Score).ToList();
            while (matchDetails.Count > 0)
            {
                var curMax = matchDetails[0];
                // A pair matches when the overlap covers at least 90% of the first-pass defect, or
                // at least 80% of the later defect; the third clause adds nothing beyond the
                // second. The list is sorted by the sum of the ratios, not by these thresholds,
                // so a failing pair is dropped and the pairs below it are still checked.
                if (curMax.RatioOrigin >= 0.9 || curMax.RatioCur >= 0.8 || (curMax.RatioOrigin >= 0.8 && curMax.RatioCur >= 0.8))
                {
                    matchDetails.Remove(curMax);
                    // Dropping every pair that shares either defect keeps the matching one-to-one.
                    matchDetails.RemoveAll(u => u.CurDefect == curMax.CurDefect || u.OriginDefect == curMax.OriginDefect);
                    needMatch.Remove(curMax.CurDefect);

                    if ((inheriteOption & InheriteOption.InheriteName) == InheriteOption.InheriteName)
                    {
                        // Class, number and confidence are taken together so the later defect
                        // reports the first pass's verdict consistently.
                        curMax.CurDefect.ClassName = curMax.OriginDefect.ClassName;
                        curMax.CurDefect.ClassNo = curMax.OriginDefect.ClassNo;
                        curMax.CurDefect.Probability = curMax.OriginDefect.Probability;
                        curMax.CurDefect.Uncertainty = curMax.OriginDefect.Uncertainty;
                    }

                    if ((inheriteOption & InheriteOption.InheritePoints) == InheriteOption.InheritePoints)
                    {
                        // A new list and a new rectangle are built so the later defect does not
                        // share mutable objects with the first-pass defect.
                        curMax.CurDefect.Points = new List<PointF>(curMax.OriginDefect.Points);
                        curMax.CurDefect.Rect = new PointRectangle(curMax.OriginDefect.Rect.X, curMax.OriginDefect.Rect.Y, curMax.OriginDefect.Rect.Width, curMax.OriginDefect.Rect.Height);
                        curMax.CurDefect.Area = curMax.OriginDefect.Area;
                        curMax.CurDefect.AreaInActual = curMax.OriginDefect.AreaInActual;
                    }
                }
                else
                {
                    // Each pass removes at least one entry, so the loop always ends.
                    matchDetails.Remove(curMax);
                }
            }

            if (needMatch.Count > 0)
            {
                needMatch.ForEach(defectDetail =>
                {
                    LogAsync(DateTime.Now, EnumHelper.LogLevel.Warning, $"{defectDetail.NetName} {defectDetail.ClassName} {defectDetail.Rect.GetDisplayText()}未能获取匹配缺陷");
                });
            }
        }
        #endregion
    }
}
