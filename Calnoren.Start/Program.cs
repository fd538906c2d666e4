/*
 * Starts the station application from command-line arguments. If the process cannot be created, it
 * returns exit code 1. Otherwise it initializes the process, builds the main form, opens the
 * devices and runs the message loop, returning 0 once the form closes.
 */
using Calnoren.Common.Factory;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;

namespace Calnoren.Start
{
    internal static class Program
    {
        /// <summary>
        /// 程序入口：参数1为流程配置文件路径，参数2为流程编码（默认取设置中的默认流程）
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // With no arguments, the path is SampleProcess.json beside the executable; its file
            // name without extension goes to the factory.
            string configPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleProcess.json"));
            // When no second argument is given and no process code is configured, this is null.
            string processCode = args.Length > 1 ? args[1] : SettingHelper.GetProcessCodes().FirstOrDefault();
            IProcess process = ProcessFactory.CreateStationProcess(processCode, Path.GetFileNameWithoutExtension(configPath), out string msg);
            if (process == null)
            {
                Console.Error.WriteLine($"流程{processCode}创建失败 {msg}");
                return 1;
            }

            // 设备的监控与日志循环各占一个线程池线程
            ThreadPool.SetMinThreads(SettingHelper.SettingInfo.MinThreads, SettingHelper.SettingInfo.MinThreads);
            Application.EnableVisualStyles();
            process.InitialProcess(configPath);
            // 界面先于设备打开创建：Mono的WinForms要先于相机的原生库完成初始化
            var mainForm = new MainForm(process);
            process.Open();
            Application.Run(mainForm);
            return 0;
        }
    }
}
