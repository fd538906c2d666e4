/*
 * Discovers process stations through ProcessAttribute, which carries a process code. Both creators
 * rescan the assemblies, walk the attribute-to-type map and pick the first type that matches the
 * code and implements the wanted interface. This lets one code name both a station type and its
 * config type. Failures during the scan or construction are reported through msg instead of being
 * thrown.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnoren.Common.Factory
{
    /// <summary>
    /// 工站回产工厂
    /// 生成不同的工站和回产的实例
    /// </summary>
    public static class ProcessFactory
    {
        /// <summary>
        /// 获取所有工站回产编码
        /// </summary>
        /// <returns></returns>
        public static List<string> GetProcessCodes()
        {
            var all = FactoryHelper.GetAttributeType<ProcessAttribute>().Keys;
            // A station and its config can share a code, so Distinct keeps each code once.
            var allCode = all.Select(u => u.ProcessCode).Distinct().ToList();
            return allCode;
        }
        /// <summary>
        /// 创建工站回产
        /// </summary>
        /// <param name="processCode">生产工艺类别</param>
        /// <param name="productionCode">多机运行，进行唯一索引编码，例如FQC-1号机，FQC-2号机</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Interface.IProcess? CreateStationProcess(string processCode, string productionCode, out string msg)
        {
            Interface.IProcess? instance = null;
            msg = "";
            try
            {
                var processAttrs = FactoryHelper.GetAttributeType<ProcessAttribute>();
                foreach (var kv in processAttrs)
                {
                    // The interface check separates station types from config types under the same
                    // process code. Between two station types with one code, whichever the map
                    // yields first is used.
                    if (typeof(Interface.IProcess).IsAssignableFrom(kv.Value) && kv.Key.ProcessCode == processCode)
                    {
                        // The type needs a public constructor taking one string. A missing
                        // constructor throws, and the error is reported through msg.
                        instance = Activator.CreateInstance(kv.Value, productionCode) as Interface.IProcess;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A null result with an empty msg means no matching type. A non-empty msg means
                // the search or construction failed.
                msg = ExceptionHelper.GetExceptionMessage(ex);
            }
            return instance;
        }

        public static Interface.IProcessConfig? CreateStationConfig(string processCode, out string msg)
        {
            Interface.IProcessConfig? instance = null;
            msg = "";
            try
            {
                var processAttrs = FactoryHelper.GetAttributeType<ProcessAttribute>();
                foreach (var kv in processAttrs)
                {
                    if (typeof(Interface.IProcessConfig).IsAssignableFrom(kv.Value) && kv.Key.ProcessCode == processCode)
                    {
                        instance = Activator.CreateInstance(kv.Value) as Interface.IProcessConfig;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ExceptionHelper.GetExceptionMessage(ex);
            }
            return instance;
        }
    }
}
