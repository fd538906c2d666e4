/*
 * Runs once when the test assembly loads, before any test. It raises the thread-pool minimum from
 * settings, then builds a station process with its config and logging turned off.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so the compiler accepts the module-initializer attribute where the framework
    /// lacks the type, and emits Init to run on assembly load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Calnoren.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// 与程序启动一样按设置放大线程池：设备的监控和日志循环各占一个线程；
        /// 并像程序一样先建流程，使容器在首次使用前已注册流程的配置、设备和方法
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            ThreadPool.SetMinThreads(SettingHelper.SettingInfo.MinThreads, SettingHelper.SettingInfo.MinThreads);
            var process = ProcessFactory.CreateStationProcess(StationProcess.PROCESSCODE, "Tests", out _);
            process.IConfig = ProcessFactory.CreateStationConfig(StationProcess.PROCESSCODE, out _);
            // Set on the config before InitialProcess, so the process starts with logging already
            // off.
            process.IConfig.IsLogEnabled = false;
            process.InitialProcess();
        }
    }
}
