/*
 * Holds a rule for one defect, chosen by Id. When its flags are on, the rule can rename the defect
 * to a new class name and number and set the product result. Its conditions are kept as a list.
 * GetDisplayText looks up the defect's show name by searching the defect lists of every ML device.
 * It then builds a one-line summary, marked as disabled when neither modify flag is on.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 缺陷过滤器。设置缺陷的过滤条件，来修改缺陷信息，修改缺陷对应标签类型和产品结果
    /// </summary>
    public class DefectFilter : IComplexDisplay
    {
        /// <summary>
        /// These are plain public fields, not properties, so the property grid does not list them.
        /// </summary>
        public string NetName;
        public string DefectName;
        public string ScriptName;

        /// <summary>
        /// Holds the GUID string of a DefectDefinition. It is picked from a drop-down whose labels
        /// read device--net--defect.
        /// </summary>
        [ResCategory("基础信息")]
        [ResDescription("缺陷信息")]
        [ResDisplayName("缺陷信息")]
        [TypeConverter(typeof(DefectIdConverter))]
        public string DefectId { get; set; }

        [ResCategory("缺陷判定")]
        [ResDescription("过滤器是否修改缺陷信息 true：过滤条件修改缺陷信息 false：过滤条件不修改缺陷信息")]
        [ResDisplayName("缺陷修改启用标志")]
        public bool IsModifyClassName { get; set; } = false;

        [ResCategory("缺陷判定")]
        [ResDescription("新缺陷名称，人工输入")]
        [ResDisplayName("新缺陷名称")]
        public string NewClassName { get; set; } = "";

        [ResCategory("缺陷判定")]
        [ResDescription("新缺陷标志 人工输入。Id代表缺陷序号和灰度信息")]
        [ResDisplayName("新缺陷标志")]
        public int NewClassId { get; set; } = 0;

        [ResCategory("结果判定")]
        [ResDescription("过滤器是否判定检测结果 true：过滤条件判定影响检测结果 false：过滤条件判定不影响检测结果")]
        [ResDisplayName("结果判定启用标志")]
        public bool IsModifyFinalResult { get; set; } = false;

        [ResCategory("结果判定")]
        [ResDescription("过滤器判定检测结果")]
        [ResDisplayName("判定结果")]
        public Common.Helper.EnumHelper.ResultState ResultState { get; set; } = Common.Helper.EnumHelper.ResultState.NG;

        [ResCategory("过滤条件")]
        [ResDescription("过滤条件集合，集合之间为“且”关系")]
        [ResDisplayName("过滤判断条件集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<FilterConditions>), typeof(UITypeEditor))]
        public List<FilterConditions> FilterConditionsCollection { get; set; } = new List<FilterConditions>();

        public string GetDisplayText()
        {
            var conditionsText = FilterConditionsHelper.GetDisplayText(FilterConditionsCollection);
            string defectName = "";
            // A blank DefectId skips the lookup, and the summary then has an empty defect name.
            if (!string.IsNullOrWhiteSpace(DefectId))
            {
                using (var childScope = GlobalVar.Container.BeginLifetimeScope())
                {
                    IProcessConfig cfg = childScope.Resolve<IProcessConfig>();
                    for (int j = 0; j < cfg.DeviceConfigs.Count; j++)
                    {
                        var device = cfg.DeviceConfigs[j];
                        if (device is MLInitialConfigBase mlBase)
                        {
                            // All nets of one device are flattened into a single defect list
                            // before the Id is searched.
                            List<DefectDefinition> defects = mlBase.NetCollections.SelectMany(u => u.DefectList).ToList();
                            for (int i = 0; i < defects.Count; i++)
                            {
                                if (defects[i].Id == DefectId)
                                {
                                    defectName = defects[i].ShowName;
                                    // This break leaves only the inner loop. The check below then
                                    // ends the device loop, so the first device with a match wins.
                                    break;
                                }
                            }
                        }
                        if (defectName != "")
                        {
                            break;
                        }
                    }
                }
            }
            string result;
            // With both modify flags off, the text starts with "禁用". For example, defect "Scratch"
            // with conditions text "C" gives "禁用 Scratch C".
            if (!IsModifyFinalResult && !IsModifyClassName)
            {
                result = $"禁用 " + defectName + " " + conditionsText;
            }
            else
            {
                // Disabled parts become empty strings but keep their spaces. For example, with
                // renaming on to "Dent" and the result flag off, the text is "Scratch Dent  C",
                // with two spaces before the conditions.
                result = $"{defectName} {(IsModifyClassName ? NewClassName : "")} {(IsModifyFinalResult ? (ResultState.GetEnumDescription()) : "")} {conditionsText}";
            }
            return result;
        }
    }
}
