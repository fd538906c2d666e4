using Calnoren.Common.Helper;

namespace System.Runtime.CompilerServices
{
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
        /// 与程序启动一样按设置放大线程池：设备的监控和日志循环各占一个线程
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            ThreadPool.SetMinThreads(SettingHelper.SettingInfo.MinThreads, SettingHelper.SettingInfo.MinThreads);
        }
    }
}
