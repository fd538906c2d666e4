/*
 * Holds minimum-standard thresholds for one defect chosen by Id: a probability and an uncertainty
 * limit, each clamped to 0 to 1, a minimum size, and whether both size dimensions must pass. Per
 * its descriptions, a defect below this minimum is judged OK. GetDisplayText turns the Id back
 * into a name by resolving the process configuration from a child scope of the global container
 * and scanning each ML device's networks in order.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 缺陷判漏配置
    /// </summary>
    public class DefectSetting : IComplexDisplay
    {
        /// <summary>
        /// Only the Id is stored, so the name is looked up again each time the text is built.
        /// </summary>
        [ResCategory("缺陷信息")]
        [ResDescription("缺陷信息")]
        [TypeConverter(typeof(DefectIdConverter))]
        public string DefectId { get; set; }

        /// <summary>
        /// Defaults to 0, the lowest threshold.
        /// </summary>
        private float probability = 0;

        [ResCategory("阈值配置（最低标准）")]
        [ResDescription("最低标准可能性阈值，设置在0~1之间,缺陷不满足最低标准，判断为绝对OK")]
        public float Probability { get
            {
                return probability;
            }
            // Out-of-range values are clamped, not rejected. For example, 1.5 is stored as 1 and
            // -0.2 as 0.
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if(value > 1)
                {
                    value = 1;
                }
                probability = value;
            }
        }

        /// <summary>
        /// Defaults to 1, the top of the 0 to 1 range.
        /// </summary>
        private float uncertainty = 1;

        [ResCategory("阈值配置（最低标准）")]
        [ResDescription("最低标准不确定性阈值，设置在0~1之间")]
        public float Uncertainty { 
            get
            {
                return uncertainty;
            }
            // Clamped the same way as Probability, so 2 is stored as 1 and -1 as 0.
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 1)
                {
                    value = 1;
                }
                uncertainty = value;
            }
        }

        /// <summary>
        /// Edited as a nested object; its own GetDisplayText supplies the last part of this
        /// setting's display text.
        /// </summary>
        [ResCategory("阈值配置（最低标准）")]
        [ResDescription("最低标准缺陷大小阈值")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public CustomizedPoint MinDefectSize { get; set; } = new CustomizedPoint();

        /// <summary>
        /// When true, both length and width must meet MinDefectSize; when false, meeting either one
        /// is enough.
        /// </summary>
        [ResCategory("阈值配置（最低标准）")]
        [ResDescription("最低标准缺陷长宽关系，true：必须长宽都满足；false：长或者宽有一个满足即可")]
        public bool IsMinDefectSizeAndCondition { get; set; } = true;

        /// <summary>
        /// Resolves the defect name the same way DefectFilter does; it stays empty when the id is
        /// not found.
        /// </summary>
        public string GetDisplayText()
        {
            string defectName = "";
            if (!string.IsNullOrWhiteSpace(DefectId))
            {
                // The scope is disposed after the lookup, so the resolved configuration is used
                // only inside it.
                using (var childScope = GlobalVar.Container.BeginLifetimeScope())
                {
                    IProcessConfig cfg = childScope.Resolve<IProcessConfig>();
                    for (int j = 0; j < cfg.DeviceConfigs.Count; j++)
                    {
                        var device = cfg.DeviceConfigs[j];
                        if (device is MLInitialConfigBase mlBase)
                        {
                            // Flattens every network's defects on this device into one list, so
                            // one loop checks them in network order.
                            List<DefectDefinition> defects = mlBase.NetCollections.SelectMany(u => u.DefectList).ToList();
                            for (int i = 0; i < defects.Count; i++)
                            {
                                if (defects[i].Id == DefectId)
                                {
                                    defectName = defects[i].ShowName;
                                    break;
                                }
                            }
                        }
                        // If the matched defect's ShowName is empty, this test fails, so the scan
                        // goes on to later devices.
                        if (defectName != "")
                        {
                            break;
                        }
                    }
                }
            }
            // For example, a defect named "Scratch" with probability 0.5 and uncertainty 1 gives
            // "Scratch 0.5 1 " followed by the size text. The numbers are formatted with the
            // current culture.
            return $"{defectName} {Probability} {Uncertainty} {MinDefectSize.GetDisplayText()}";
        }
    }
}
