/*
 * Describes one defect class as a property-grid object: its identifier, name, optional alias,
 * class number, display colour and fill, detection conditions and enable flag. ShowName is the
 * label used elsewhere and prefers the alias over the name. The two combo-box converters resolve
 * the process configuration from the global container and walk every ML device's net collections
 * and their defect lists. Both build a drop-down dictionary from that walk; one is keyed by defect
 * Id, the other by display name.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 缺陷定义类。
    /// </summary>
    public class DefectDefinition : IComplexDisplay
    {
        /// <summary>
        /// 缺陷对外显示名称
        /// </summary>
        [Browsable(false)]
        public string ShowName
        {
            // A whitespace-only alias counts as unset, so an alias of " " still shows DefectName.
            get { return string.IsNullOrWhiteSpace(AliasName) ? DefectName : AliasName; }
        }

        /// <summary>
        /// Each new instance gets a fresh GUID string. DefectIdConverter keys by this value, and
        /// DefectFilter.GetDisplayText finds defects by it, so edits elsewhere refer to the defect
        /// by this Id and not by its name.
        /// </summary>
        [ResCategory("缺陷定义")]
        [ResDescription("缺陷编码")]
        [ResDisplayName("缺陷ID")]
        [ReadOnly(true)]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [ResCategory("缺陷定义")]
        [ResDescription("缺陷名称，和网络模型名称保持一致")]
        [ResDisplayName("缺陷名称")]
        public string DefectName { get; set; } = "";

        [ResCategory("缺陷定义")]
        [ResDescription("缺陷别名，缺陷显示名称。不设置时，对外显示缺陷名称")]
        [ResDisplayName("缺陷别名")]
        public string AliasName { get; set; } = "";

        [ResCategory("缺陷定义")]
        [ResDescription("缺陷序号，表现为缺陷的灰度信息")]
        [ResDisplayName("缺陷序号")]
        public int ClassNo { get; set; }

        [ResCategory("显示配置")]
        [ResDescription("缺陷显示颜色")]
        [ResDisplayName("缺陷显示颜色")]
        public Color DisplayColor { get; set; } = Color.Red;

        [ResCategory("显示配置")]
        [ResDescription("缺陷填充")]
        [ResDisplayName("缺陷填充")]
        public bool IsFilled { get; set; } = true;

        [ResCategory("启用设置")]
        [ResDescription("检出条件集合，集合之间为“且”关系。满足检出条件时缺陷被输出")]
        [ResDisplayName("检出判断条件集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<FilterConditions>), typeof(UITypeEditor))]
        public List<FilterConditions> FilterConditionsCollection { get; set; } = new List<FilterConditions>();

        [ResCategory("启用设置")]
        [ResDescription("true：缺陷已启用 可正常检出 false：缺陷未启用，无法检出")]
        [ResDisplayName("启用开关")]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// For example, with no alias, DefectName "Scratch" and ClassNo 3, this gives "Scratch
        /// 索引：3".
        /// </summary>
        public string GetDisplayText()
        {
            return $"{ShowName} 索引：{ClassNo}";
        }
    }

    /// <summary>
    /// Drop-down source keyed by defect Id, so defects that share a name in different nets stay
    /// separate choices.
    /// </summary>
    public class DefectIdConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // The child scope is disposed when the using block ends, so the resolved configuration
            // is only read inside it.
            using (var childScope = GlobalVar.Container.BeginLifetimeScope())
            {
                IProcessConfig cfg = childScope.Resolve<IProcessConfig>();
                cfg.DeviceConfigs.ForEach(device =>
                {
                    // Devices that are not MLInitialConfigBase add nothing, and neither do nets
                    // with empty defect lists.
                    if (device is MLInitialConfigBase iConfig)
                    {
                        iConfig.NetCollections.ForEach(n =>
                        {
                            n.DefectList.ForEach(defect =>
                            {
                                // The label reads device--net--defect, for example
                                // "Cam1--Top--Scratch". A blank net name becomes a tab character.
                                // Assigning through the indexer means a repeated Id overwrites the
                                // earlier label instead of throwing.
                                result[defect.Id] = $"{iConfig.Name}--{(string.IsNullOrWhiteSpace(n.Name) ? "\t" : n.Name)}--{defect.ShowName}";
                            });
                        });
                    }
                });
            }
            return result;
        }
    }

    /// <summary>
    /// Keyed by ShowName instead of Id, so the stored value is the display name.
    /// </summary>
    public class DefectNameConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            using (var childScope = GlobalVar.Container.BeginLifetimeScope())
            {
                IProcessConfig cfg = childScope.Resolve<IProcessConfig>();
                cfg.DeviceConfigs.ForEach(device =>
                {
                    if (device is MLInitialConfigBase iConfig)
                    {
                        iConfig.NetCollections.ForEach(n =>
                        {
                            n.DefectList.ForEach(defect =>
                            {
                                // Defects that share a display name across devices or nets
                                // collapse into one entry, and the label of the last one visited
                                // wins.
                                result[defect.ShowName] = $"{iConfig.Name}--{(string.IsNullOrWhiteSpace(n.Name) ? "\t" : n.Name)}--{defect.ShowName}";
                            });
                        });
                    }
                });
            }
            return result;
        }
    }
}
