/*
 * Resolves configuration objects for a device type code by asking FactoryHelper for the type whose
 * DeviceAttribute lists that code with the wanted attribute kind, then creating it with its
 * parameterless constructor. Operation configs fall back to OperationConfigBase when no type is
 * registered, while initial configs yield null. GetAllOpConfigTypes lists every registered
 * operation-config type, keyed by its raw TypeCode text.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calnoren.Common.Factory
{
    /// <summary>
    /// 设备操作全局配置工厂
    /// </summary>
    public static class ConfigFactory
    {
        /// <summary>
        /// 获取设备普通操作配置接口
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public static Interface.IOperationConfig GetOperationConfig(string typeName)
        {
            var t = FactoryHelper.GetTypeByAtrributeTypeName(typeName, EnumHelper.DeviceAttributeType.OperationConfig);

            // With no registered type, callers still get a usable default. A type that is found
            // but does not implement IOperationConfig yields null from the cast below.
            if (t == null)
                return new Base.OperationConfigBase();

            // Activator.CreateInstance needs a public parameterless constructor and throws when
            // the type lacks one; the exception is not caught here.
            var Instance = Activator.CreateInstance(t);
            return Instance as Interface.IOperationConfig;
        }

        public static Interface.IInitialConfig? GetInitialConfig(string typeName)
        {
            var t = FactoryHelper.GetTypeByAtrributeTypeName(typeName, EnumHelper.DeviceAttributeType.InitialConfig);

            if (t == null)
                return null;

            var Instance = Activator.CreateInstance(t);
            return Instance as Interface.IInitialConfig;
        }
        /// <summary>
        /// 获取操作配置实现类
        /// </summary>
        /// <returns>返回 <see cref="Interface.IOperationConfig"/>类型的实现类</returns>
        public static Dictionary<string, Type> GetAllOpConfigTypes()
        {
            Dictionary<string, Type> opConfigTypeDict = new Dictionary<string, Type>();

            FactoryHelper.TYPES.ForEach(t =>
            {
                DeviceAttribute? a = t.GetCustomAttribute<DeviceAttribute>();
                if (a != null && a.AttrType == EnumHelper.DeviceAttributeType.OperationConfig)
                {
                    // The key is the whole TypeCode string, not split on commas, so "A,B" stays
                    // one key. A later type with the same TypeCode replaces the earlier one.
                    opConfigTypeDict[a.TypeCode] = t;
                }
            });
            return opConfigTypeDict;
        }
    }
}
