/*
 * Lists every ElementAttribute-marked type, keyed by its attribute, rescanning the Calnoren
 * assemblies on each call.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;

namespace Calnoren.Common.Factory
{
    public static class ElementFactory
    {
        public static Dictionary<ElementAttribute, Type> GetAllElementsInfo()
        {
            return FactoryHelper.GetAttributeType<ElementAttribute>();
        }
    }
}
