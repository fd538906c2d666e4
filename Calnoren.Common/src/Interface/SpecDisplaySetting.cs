/*
 * Lets a user pick one SPEC code and choose when it is shown and whether it is output. The code's
 * dropdown is filled by SpecSelectorConverter from the resolved process config.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.ComponentModel;

namespace Calnoren.Common.Interface {
    /// <summary>
    ///     SPEC管理附加的监控设置
    /// </summary>
    public class SpecDisplaySetting : IComplexDisplay {
        /// <summary>
        ///     SPEC编号
        /// </summary>
        [ResCategory("检测项")]
        [ResDisplayName("选择检测项")]
        [ResDescription("选择检测项")]
        [TypeConverter(typeof(SpecSelectorConverter))]
        public string SpecCode { get; set; }

        /// <summary>
        /// The summary text appears only when a code is chosen.
        /// </summary>
        public string GetDisplayText() {
            if (string.IsNullOrWhiteSpace(SpecCode)) return "未指定";

            // For example, "A1" with only NG display on gives "A1  NG时显示": an unset flag leaves an
            // empty part between the spaces.
            return $"{SpecCode} {(IsShowWhenOK ? "OK时显示" : "")} {(IsShowWhenNG ? "NG时显示" : "")}";
        }


        /// <summary>
        ///     OK时是否显示
        /// </summary>
        [ResCategory("显示设置")]
        [ResDescription("检测OK时显示")]
        [ResDisplayName("检测OK时显示")]
        public bool IsShowWhenOK { get; set; } = false;

        /// <summary>
        ///     NG时是否显示
        /// </summary>
        [ResCategory("显示设置")]
        [ResDescription("检测NG时显示")]
        [ResDisplayName("检测NG时显示")]
        public bool IsShowWhenNG { get; set; } = true;

        /// <summary>
        ///     印出CSV
        /// </summary>
        [ResCategory("输出设置")]
        [ResDescription("true：SPEC检测输出到相关CSV文件 false：SPEC检测不输出")]
        [ResDisplayName("检测输出")]
        public bool IsDataOutput { get; set; } = true;
    }

    /// <summary>
    /// Supplies the value-to-text dictionary for the SpecCode dropdown through the TypeConverter
    /// attribute on that property.
    /// </summary>
    internal class SpecSelectorConverter : ComboBoxItemTypeConvert {
        /// <summary>
        ///     item值转化为显示值
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context) {
            var dict = new Dictionary<string, string>();
            // The empty key lets the user clear the selection; it is shown as unassigned.
            dict[""] = "未指定";
            // Resolves IProcessConfig inside a new lifetime scope that is disposed once the
            // dictionary has been built.
            using (var scope = GlobalVar.Container.BeginLifetimeScope()) {
                var config = scope.Resolve<IProcessConfig>();
                // Configs that do not collect specs leave only the empty entry.
                if (config is ISpecCollector sc) {
                    sc.GetSpecList().ForEach(s => {
                        // Blank codes are skipped. A duplicate code writes the same key again, so
                        // it appears once.
                        if (!String.IsNullOrWhiteSpace(s.Code))
                            dict[s.Code] = s.Code;
                    });
                }
            }
            return dict;
        }
    }
}
