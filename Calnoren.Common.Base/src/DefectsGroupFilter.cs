/*
 * Holds a configurable rule that checks whether all the defects from a set of detection results,
 * taken together, meet count and property conditions, and then overrides their verdict.
 * DefectsGroupFilter holds AND-joined groups. Each group holds OR-joined conditions that name a
 * defect class and give an inclusive count range. Each condition uses FilterConditionsHelper to
 * test single defects against AND-of-OR property ranges built from FilterConditions and
 * FilterCondition. Every level also renders a readable text form for the property grid.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 整体缺陷过滤
    /// </summary>
    public class DefectsGroupFilter : IComplexDisplay
    {
        public override string ToString()
        {
            return GetDisplayText();
        }

        public string GetDisplayText()
        {
            // Puts a disabled marker first when IsEnabled is false, then the verdict description,
            // then the groups joined by AND, each shown as its OR list in parentheses.
            return $@"{(IsEnabled ? "" : "禁用 ")} 判定{EnumHelper.GetEnumDescription(ResultState)} {string.Join(" AND ", GroupFilterConditionsCollection.Select(u => u.GetDisplayText()))}";
        }

        /// <summary>
        /// Returns true only if every group has at least one condition whose matching-defect count
        /// is in range. IsEnabled is not read here, so callers decide whether to invoke it. An
        /// empty group list passes with nothing to relabel.
        /// </summary>
        public bool FilterOperation(List<DetectResult> detectResults)
        {
            List<DefectDetail> matchedDetails = new List<DefectDetail>();
            // All and Any both short-circuit: after the first in-range branch in a group, later
            // branches are neither counted nor collected, and a failing group stops evaluation of
            // the groups after it.
            var allGroupsMatch = GroupFilterConditionsCollection.All(f =>
            {
                // A group with no conditions makes Any false, so the whole rule fails.
                return f.FilterConditionCollection.Any(k =>
                 {
                     List<DefectDetail> branchDetails = new List<DefectDetail>();
                     // Skips NG results, NG or abandoned nets, and NG or abandoned details.
                     // Details that an earlier rule has set to NG are therefore invisible to later
                     // rules.
                     var matches = detectResults.Where(u => u.ResultState != EnumHelper.ResultState.NG)
                     .SelectMany(u => u.NetResults.Where(d => !d.IsAbandoned && d.CurResult != EnumHelper.ResultState.NG))
                     .SelectMany(d => d.DetectDetails.Where(m => !m.IsAbandoned && m.FinalResult != EnumHelper.ResultState.NG))
                     .Where(u =>
                     {
                        if (u.ClassName == k.DefectName)
                        {
                            var isMatch = FilterConditionsHelper.FilterOperation(k.FilterConditionsCollection, u);
                            if (isMatch)
                            {
                                // Matches are gathered per OR branch and kept only when that
                                // branch's count falls inside the range.
                                branchDetails.Add(u);
                            }
                            return isMatch;
                        }
                        else { return false; }
                     });
                    // The query is lazy; Count() runs the Where lambda here, so branchDetails
                    // fills at this point, and again each time this condition is evaluated.
                    var count = matches.Count();
                    // Both bounds are inclusive: with the defaults 0 and 1, zero or one matching
                    // defect passes and two fail.
                    var inRange = count >= k.MinAmount && count <= k.MaxAmount;
                    if (inRange)
                    {
                        matchedDetails.AddRange(branchDetails);
                    }
                    return inRange;
                 });
            });
            // Details collected for groups checked before a failing group are discarded, because
            // the relabel happens only when every group matched.
            if (allGroupsMatch)
            {
                // Every collected detail takes this rule's verdict; only OR branches that
                // satisfied their count range contribute details.
                matchedDetails.ForEach(u => u.FinalResult = this.ResultState);
            }
            return allGroupsMatch;
        }

        /// <summary>
        /// 启动标志
        /// </summary>
        [ResCategory("启用标志"),
            ResDescription("true：启用整体缺陷过滤 false：不启用整体缺陷过滤"),
            ResDisplayName("启用标志")]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// 判断结果
        /// </summary>
        [ResCategory("结果判定"),
            ResDescription("过滤器判定检测结果"),
            ResDisplayName("判定结果")]
        public EnumHelper.ResultState ResultState { get; set; } = EnumHelper.ResultState.OK;
        /// <summary>
        /// OR条件集合
        /// </summary>
        [ResCategory("过滤条件"),
            ResDescription("过滤条件集合，集合之间为“且”关系"),
            ResDisplayName("过滤判断条件集合"),
            TypeConverter(typeof(CollectionCountConvert)),
            Editor(typeof(ComplexCollectionEditor<DefectGroupFilterConditions>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<DefectGroupFilterConditions> GroupFilterConditionsCollection { get; set; } = new List<DefectGroupFilterConditions>();

        /// <summary>
        /// One AND group; its conditions are alternatives, and one in-range condition is enough.
        /// </summary>
        public class DefectGroupFilterConditions : IComplexDisplay
        {
            public string GetDisplayText()
            {
                return $@"({string.Join(" OR ", FilterConditionCollection.Select(u => u.GetDisplayText()))})";
            }

            /// <summary>
            /// OR条件集合
            /// </summary>
            [ResCategory("过滤条件"),
                ResDescription("过滤条件集合，集合之间为“或”关系"),
                ResDisplayName("过滤判断条件集合"),
                TypeConverter(typeof(CollectionCountConvert)),
                Editor(typeof(ComplexCollectionEditor<DefectGroupFilterCondition>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<DefectGroupFilterCondition> FilterConditionCollection { get; set; } = new List<DefectGroupFilterCondition>();
        }
        /// <summary>
        /// Selects defects by exact ClassName equality with DefectName and bounds how many of them
        /// may match.
        /// </summary>
        public class DefectGroupFilterCondition : IComplexDisplay
        {
            [ResCategory("缺陷信息"),
                ResDescription("缺陷信息"),
                TypeConverter(typeof(DefectNameConverter)),
                ResDisplayName("缺陷名称")]
            public string DefectName { get; set; }

            [ResCategory("数量过滤"),
                ResDisplayName("最小数量"), ResDescription("最小数量，比较时最小值包含在内，实际值≥最小值满足条件")]
            public int MinAmount { get; set; } = 0;

            public string GetDisplayText()
            {
                var fd = FilterConditionsHelper.GetDisplayText(FilterConditionsCollection);
                return $"[{DefectName}过滤条件：{fd}。数量限制：{MinAmount}~{MaxAmount}]";
            }

            /// <summary>
            /// AND条件集合
            /// </summary>
            [ResCategory("过滤条件"),
                ResDescription("过滤条件集合，集合之间为“且”关系"),
                ResDisplayName("过滤判断条件集合"),
                TypeConverter(typeof(CollectionCountConvert)),
                Editor(typeof(ComplexCollectionEditor<FilterConditions>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<FilterConditions> FilterConditionsCollection { get; set; } = new List<FilterConditions>();

            [ResCategory("数量过滤"),
                ResDisplayName("最大数量"), ResDescription("最大数量，比较时最大值包含在内，实际值≤最大值满足条件")]
            public int MaxAmount { get; set; } = 1;
        }
    }
    /// <summary>
    /// 过滤条件
    /// </summary>
    public static class FilterConditionsHelper
    {
        /// <summary>
        /// A defect passes when every FilterConditions entry has at least one FilterCondition whose
        /// value lies within MinValue..MaxValue inclusive. An empty list passes every defect, and
        /// an entry with an empty inner list fails every defect.
        /// </summary>
        public static bool FilterOperation(this List<FilterConditions> conditions, DefectDetail defect)
        {
            return conditions.All(u =>
            {
                return u.FilterConditionCollection.Any(c =>
                {
                    double valueCompare = 0;
                    // Derives the compared value from the defect. Any property not listed keeps 0
                    // and is compared as 0.
                    switch (c.FilterProperty)
                    {
                        case DefectFilterProperty.CenterX:
                            // Centre is the rectangle's origin plus half its size: X 10 and Width
                            // 5 give 12.5.
                            valueCompare = defect.Rect.X + defect.Rect.Width / 2.0;
                            break;
                        case DefectFilterProperty.CenterY:
                            valueCompare = defect.Rect.Y + defect.Rect.Height / 2.0;
                            break;
                        case DefectFilterProperty.Width:
                            valueCompare = defect.Rect.Width;
                            break;
                        case DefectFilterProperty.Height:
                            valueCompare = defect.Rect.Height;
                            break;
                        case DefectFilterProperty.Area:
                            valueCompare = defect.Area;
                            break;
                        case DefectFilterProperty.Probability:
                            valueCompare = defect.Probability;
                            break;
                        case DefectFilterProperty.Uncertainty:
                            valueCompare = defect.Uncertainty;
                            break;
                        case DefectFilterProperty.AreaInActual:
                            valueCompare = defect.AreaInActual;
                            break;
                        case DefectFilterProperty.WidthInActual:
                            // Converts pixel width to a physical width by multiplying by
                            // PixelSize; for example, 40 px at 0.05 gives 2.
                            valueCompare = defect.Rect.Width * defect.PixelSize;
                            break;
                        case DefectFilterProperty.HeightInActual:
                            valueCompare = defect.Rect.Height * defect.PixelSize;
                            break;
                        default:
                            break;
                    }

                    return valueCompare >= c.MinValue && valueCompare <= c.MaxValue;
                }); //只要有一个条件满足即可，即结果为真
            });
        }

        /// <summary>
        /// Returns an empty string when there are no conditions, otherwise the entries joined by
        /// AND.
        /// </summary>
        public static string GetDisplayText(this List<FilterConditions> conditions)
        {
            var s = "";
            if (conditions.Count > 0)
            {
                s = string.Join(" AND ", conditions.Select(u => u.GetDisplayText()));
            }
            return s;
        }
    }
    public class FilterConditions : IComplexDisplay
    {
        /// <summary>
        /// Shows the literal 空 for an empty OR list, and adds parentheses only when there are two
        /// or more alternatives, so a single range prints bare.
        /// </summary>
        public string GetDisplayText()
        {
            if (this.FilterConditionCollection.Count == 0)
            {
                return "空";
            }
            else
            {
                var s = string.Join(" OR ", FilterConditionCollection.Select(u => u.GetDisplayText()));
                if (FilterConditionCollection.Count > 1)
                {
                    s = $"({s})";
                }
                return s;
            }
        }

        /// <summary>
        /// OR条件集合
        /// </summary>
        [ResCategory("过滤条件"),
            ResDescription("过滤条件集合，集合之间为“或”关系"),
            ResDisplayName("过滤判断条件集合"),
            TypeConverter(typeof(CollectionCountConvert)),
            Editor(typeof(ComplexCollectionEditor<FilterCondition>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<FilterCondition> FilterConditionCollection { get; set; } = new List<FilterCondition>();
    }
    /// <summary>
    /// One inclusive range test on a single defect property.
    /// </summary>
    public class FilterCondition : IComplexDisplay
    {
        /// <summary>
        /// 缺陷过滤属性
        /// </summary>
        [ResCategory("缺陷属性"),
            ResDisplayName("缺陷过滤属性"),
            ResDescription("缺陷过滤针对的属性"),
            TypeConverter(typeof(EnumDescriptionConverter<DefectFilterProperty>))]
        public DefectFilterProperty FilterProperty { get; set; } = DefectFilterProperty.Width;

        /// <summary>
        /// 最小值
        /// </summary>
        [ResCategory("缺陷属性"),
            ResDisplayName("最小值"),
            ResDescription("最小值，比较时最小值包含在内，实际值≥最小值满足条件")]
        public double MinValue { get; set; }

        /// <summary>
        /// 最大值
        /// </summary>
        [ResCategory("缺陷属性"),
            ResDisplayName("最大值"),
            ResDescription("最大值，比较时最大值包含在内，实际值≤最大值满足条件")]
        public double MaxValue { get; set; }

        public string GetDisplayText()
        {
            // Renders as property description, then the colon, then min-max, such as Width:0-5.
            return $@"{EnumHelper.GetEnumDescription(FilterProperty)}:{MinValue}-{MaxValue}";
        }
    }
}
