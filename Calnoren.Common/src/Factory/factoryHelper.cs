/*
 * Finds attribute-marked types by loading each Calnoren.*.dll in the application base directory
 * and reading the attribute off every type. TYPES caches the DeviceAttribute-marked types from the
 * first non-empty scan. GetTypeByAtrributeTypeName searches that cache for a type whose
 * comma-separated TypeCode contains a code and whose attribute kind matches. It can optionally
 * fall back to the codes on a device's base class.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Calnoren.Common.Factory
{
    /// <summary>
    /// 属性帮助类
    /// </summary>
    public static class FactoryHelper
    {
        /// <summary>
        /// Only files directly in the base directory match, because GetFiles with a pattern does
        /// not search subfolders.
        /// </summary>
        const string DLLPATTERN = "Calnoren.*.dll";

        static List<Type> types = new List<Type>();

        /// <summary>
        /// 所有的类
        /// </summary>
        public static List<Type> TYPES
        {
            get
            {
                // An empty result does not count as cached, so each access rescans until at least
                // one DeviceAttribute type has been found.
                if (types.Count <= 0)
                    types = GetAttributeType<DeviceAttribute>().Values.ToList();
                return types;
            }
        }

        /// <summary>
        /// 获取指定属性类型的类
        /// </summary>
        /// <typeparam name="T">属性类型，Attribute的派生类</typeparam>
        /// <returns></returns>
        public static Dictionary<T, Type> GetAttributeType<T>() where T : Attribute
        {
            Dictionary<T, Type> attrTypeDict = new Dictionary<T, Type>();
            // Every call loads and inspects the assemblies again; nothing is cached here.
            List<string> files = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).GetFiles(DLLPATTERN).Select(u => u.FullName).ToList();
            files.ForEach(f =>
            {
                // An assembly that fails to load or to list its types is skipped silently.
                try
                {
                    var assemblie = System.Reflection.Assembly.LoadFrom(f);
                    if (assemblie != null)
                        assemblie.GetTypes().ToList().ForEach(t =>
                        {
                            T? a = t.GetCustomAttribute<T>();
                            if (a != null)
                            {
                                // Attribute equality compares field values, so two types whose
                                // attributes carry identical values share one key, and the type
                                // seen later wins.
                                attrTypeDict[a] = t;
                            }
                        });

                }
                catch (Exception) { }
            });
            return attrTypeDict;
        }
        public static Type? GetTypeByAtrributeTypeName(string attrTypeName, EnumHelper.DeviceAttributeType attrType, bool isInCludeInherit = false)
        {
            // FirstOrDefault means the earliest type in TYPES wins when several carry the same
            // code and kind.
            Type? type = TYPES.FirstOrDefault(t =>
            {
                var deviceAttr = t.GetCustomAttribute<DeviceAttribute>();
                if (deviceAttr == null)
                    return false;
                // A code matches only as a whole, case-sensitive token: TypeCode "A,B" matches "B"
                // but not "a" or "A,B".
                var typeCodes = deviceAttr.TypeCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                return typeCodes.Contains(attrTypeName) && deviceAttr.AttrType == attrType;
            });

            // Fallback example: no RunCtrl is registered for code X, so the Device type for X is
            // found. If its base class is marked with code Y, the search repeats for a RunCtrl
            // under Y, and so on up the base chain, because inheritance stays enabled in the
            // recursive call.
            if (type == null && isInCludeInherit)
            {
                var currentType = GetTypeByAtrributeTypeName(attrTypeName, EnumHelper.DeviceAttributeType.Device);
                if (currentType != null)
                {
                    // Only the direct base class is read here. A base without a DeviceAttribute
                    // ends the fallback with a null result.
                    var deviceAttrp = currentType.BaseType!.GetCustomAttribute<DeviceAttribute>();

                    if (deviceAttrp != null)
                    {
                        // Each code listed on the base class is tried in turn, and the first
                        // match is returned.
                        foreach (var baseCode in deviceAttrp!.TypeCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var baseMatch = GetTypeByAtrributeTypeName(baseCode, attrType, isInCludeInherit);
                            if (baseMatch != null)
                                return baseMatch;
                        }
                    }
                }
            }
            return type;
        }
    }
}
