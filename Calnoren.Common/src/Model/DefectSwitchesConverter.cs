/*
 * Shows a list of defect switches in a property grid as one summary string: the names of the
 * disabled defects, joined by spaces after the "已关闭：" prefix, or "全部启用" when none is disabled.
 */
using Calnoren.Common.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Calnoren.Common.Model
{
    public class DefectSwitchesConverter : StringConverter
    {
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is List<DefectSwitchStatus>)
            {
                List<DefectSwitchStatus> switchers = value as List<DefectSwitchStatus>;
                List<string> defectNames = switchers.Where(u => u.IsEnable == false).Select(u => u.DefectName).ToList();
                if (defectNames.Count > 0)
                {
                    return "已关闭：" + string.Join(" ", defectNames);
                }
                return "全部启用";
            }
            // Values that are not a defect switch list fall back to StringConverter's normal
            // conversion.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
