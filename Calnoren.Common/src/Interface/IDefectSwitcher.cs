/*
 * Holds a list of DefectSwitchStatus entries through a settable property and through separate Set
 * and Get methods; implementers decide whether these share one backing list.
 */
using Calnoren.Common.Model;
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    public interface IDefectSwitcher
    {
        List<DefectSwitchStatus> DefectSwitchCollection { get; set; }
        void SetDefectSwitch(List<DefectSwitchStatus> defectStatusList);

        List<DefectSwitchStatus> GetDefectSwitch();
    }
}
