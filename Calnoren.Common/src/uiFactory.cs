/*
 * Builds the run-time control for a device and checks whether a control type exists for a code.
 * Both go through FactoryHelper with base-class fallback enabled.
 */
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System;
using System.Reflection;

namespace Calnoren.Common
{
    public class UIFactory
    {
        public static IRunCtrl? GetRunCtrl(IDevice device)
        {
            var da = device.GetType().GetCustomAttribute<DeviceAttribute>();
            if (da == null) return null;
            // The device's whole TypeCode text is the lookup key, and the control type must have a
            // constructor taking the device.
            Type? t = FactoryHelper.GetTypeByAtrributeTypeName(da.TypeCode, EnumHelper.DeviceAttributeType.RunCtrl, true);
            if (t == null) return null;
            var runCtrl = Activator.CreateInstance(t, device) as IRunCtrl;
            return runCtrl;
        }

        public static bool IsDeviceCtrlExisted(string typeName,EnumHelper.DeviceAttributeType ctrlType)
        {
            Type? t = FactoryHelper.GetTypeByAtrributeTypeName(typeName, ctrlType, true);
            return t != null;
        }
    }
}
