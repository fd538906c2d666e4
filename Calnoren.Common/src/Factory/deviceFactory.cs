/*
 * Creates device controllers from their type code and lists the available device types. Both
 * creators use FactoryHelper.GetTypeByAtrributeTypeName with the Device attribute kind, build the
 * instance through its parameterless constructor, and return null when no type carries the code.
 * The listing walks FactoryHelper.TYPES and keeps the entries marked as devices.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calnoren.Common.Factory
{
    public static class DeviceFactory
    {
        /// <summary>
        /// 根据typename获取指定typename的设备控制实例
        /// </summary>
        /// <param name="deviceTypeName"></param>
        /// <returns></returns>
        public static Interface.IDevice? GetDeviceInstanceByTypeName(string deviceTypeName)
        {
            Type? t = FactoryHelper.GetTypeByAtrributeTypeName(deviceTypeName, EnumHelper.DeviceAttributeType.Device);

            if (t != null)
            {
                var Instance = Activator.CreateInstance(t);
                return Instance as Interface.IDevice;
            }
            else
                return null;
        }
        public static T? GetDeviceInstanceByTypeName<T>(string deviceTypeName) where T : class, Interface.IDevice
        {
            var t = FactoryHelper.GetTypeByAtrributeTypeName(deviceTypeName, EnumHelper.DeviceAttributeType.Device);

            if (t != null)
            {
                var Instance = Activator.CreateInstance(t);
                // Null comes back both when no type is registered and when the created instance is
                // not a T, so the result alone cannot tell these apart.
                return Instance as T;
            }
            else
                return null;
        }
        public static List<DeviceAttribute> GetAllSupportDeviceTypeNames(Type? instanceBase = null)
        {
            List<DeviceAttribute> deviceAttrs = new List<DeviceAttribute>();
            FactoryHelper.TYPES.ForEach(t =>
            {
                var da = t.GetCustomAttribute<DeviceAttribute>();
                // The null-forgiving access holds because TYPES is built only from types found
                // carrying a DeviceAttribute.
                if (da!.AttrType == EnumHelper.DeviceAttributeType.Device)
                {
                    if (instanceBase != null)
                    {
                        // For an interface argument no check is made, so every device type is
                        // added. For a class, IsSubclassOf admits only types deriving from it and
                        // never the class itself.
                        if (instanceBase.IsInterface || t.IsSubclassOf(instanceBase))
                            deviceAttrs.Add(da);
                    }
                    else
                        deviceAttrs.Add(da);

                }

            });
            return deviceAttrs;
        }
    }
}
