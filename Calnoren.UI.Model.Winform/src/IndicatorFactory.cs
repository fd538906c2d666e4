using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// Builds indicators from a tuple whose first value selects the type and whose remaining values
    /// are passed to the constructor.
    /// </summary>
    public static class IndicatorFactory
    {
        static Dictionary<IndicatorTypeAttribute, Type> _typeDict = null;

        static IndicatorFactory()
        {
            _typeDict = FactoryHelper.GetAttributeType<IndicatorTypeAttribute>();
        }

        public static UIIndicator GetIndicatorByTuple(List<double> hTuple)
        {
            foreach (var item in _typeDict)
            {
                // The first value is truncated to int and compared with the enum's numeric value;
                // an empty list matches no type.
                if (hTuple.Count > 0 && (int)item.Key.IndicatorType == (int)hTuple[0])
                {
                    // The target type needs a constructor that takes a List<double>.
                    return Activator.CreateInstance(item.Value, hTuple.Skip(1).ToList()) as UIIndicator;
                }
            }
            return null;
        }
    }
}
