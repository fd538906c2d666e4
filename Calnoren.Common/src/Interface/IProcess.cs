using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 作为程序进程的接口
    /// </summary>
    public interface IProcess : ILogger, IExceptionHandler, IDisposable
    {
        /// <summary>
        /// A Guid that is read-only through this interface, so callers cannot reassign a process's
        /// identity.
        /// </summary>
        Guid Id { get; }
         
        /// <summary>
        /// The same IProcessConfig type is taken by SaveProcessConfig and CreateNewConfig.
        /// </summary>
        IProcessConfig IConfig { get; set; }
        /// <summary>
        /// 进行通信的功能列表----这些方法将被统一启动监控线程
        /// </summary>
        List<ProcessMethodAttribute> ProcessMethodCollection { get; set; }
        /// <summary>
        /// 设备名称与方法的对应
        /// </summary>
        Dictionary<string,MethodInfo> ProcessMethodDict { get; set; }
        /// <summary>
        /// 设备的集合
        /// </summary>
        List<IDevice> DeviceCollection { get; set; }
        /// <summary>
        /// 操作的产品的流水号或条码
        /// </summary>
        string ProductionCode { get; set; }
        /// <summary>
        /// 进程状态
        /// </summary>
        EnumHelper.DeviceState ProcessState { get; set; }
        /// <summary>
        /// 打开设备
        /// </summary>
        /// <param name="isServiceMode">是否打开的时候，使用server mode</param>
        void Open(bool isServiceMode = false);
        /// <summary>
        /// Because this overload exists, a bare Open() call binds here, not to Open(bool
        /// isServiceMode = false); C# prefers the candidate that needs no default arguments. Any
        /// behaviour wanted for every plain call must live in this overload.
        /// </summary>
        void Open();
        /// <summary>
        /// 关闭
        /// </summary>
        void Close();
        /// <summary>
        /// 进行初始化
        /// </summary>
        void InitialProcess(string configPath);
        /// <summary>
        /// 进行初始化
        /// </summary>
        void InitialProcess();

        /// <summary>
        /// 初始化ProcessMethods列表----一般要在InitialProcess的最后执行
        /// </summary>
        void InitialProcessMethods();

        /// <summary>
        /// 当进程状态改变
        /// </summary>
        event Action<EnumHelper.DeviceState> OnProcessStateChanged;
        /// <summary>
        /// 当运行状态发生变化时
        /// </summary>
        event Action<EnumHelper.RunState> OnProcessRunStateChanged;
        /// <summary>
        /// 触发了警示
        /// </summary>
        event Action<IWarningSet> OnAlarmRaised;
        /// <summary>
        /// 更新结果
        /// </summary>
        event Action<DateTime, string, string, string, List<string>> OnUpdateResult;
        /// <summary>
        /// 更新CT
        /// </summary>
        event Action<object, float> OnUpdateCT;
        /// <summary>
        /// 保存程序配置
        /// </summary>
        /// <param name="config"></param>
        void SaveProcessConfig(IProcessConfig config);

        /// <summary>
        /// 新建，复制配置文件
        /// </summary>
        /// <param name="config">被复制的配置文件</param>
        /// <param name="newProductionCode">生成新的ProductionCode</param>
        void CreateNewConfig(IProcessConfig config, string newProductionCode);
    }
}
