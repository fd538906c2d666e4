using System;
using System.Threading.Tasks;

namespace Calnoren.Common.Interface {
/// <summary>
///     监控状态接口
/// </summary>
public interface IMonitor {
        /// <summary>
        ///     执行监控
        /// </summary>
        void Monitor();

        /// <summary>
        ///     复位报警
        /// </summary>
        void ResetAlarm();

        /// <summary>
        ///     监控事件执行成功之后，执行
        /// </summary>
        Action<DateTime, string, IDevice, IMonitorSet> OnMonitorInvoke { get; set; }

        /// <summary>
        ///     监控执行报警时，调用该事件
        /// </summary>
        Action<DateTime, IDevice, IWarningSet> OnMonitorAlarm { get; set; }

        /// <summary>
        ///     监控方法执行完成后执行
        /// </summary>
        /// <param name="monitorSet"></param>
        void OnMethodInvoked(IMonitorSet monitorSet);

        /// <summary>
        ///     异步执行监控事件
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="invokeDevice"></param>
        /// <param name="device"></param>
        /// <param name="monitorSet"></param>
        public Task ExecuteMonitorInvoke(DateTime dateTime, string invokeDevice, IDevice device,
            IMonitorSet monitorSet) {

            // LongRunning tends to give the callback its own thread, so a slow handler does not
            // tie up the pool.
            var fac = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.LongRunning);
            return fac.StartNew(() => {
                OnMonitorInvoke?.Invoke(dateTime, invokeDevice, device, monitorSet);
                // OnMethodInvoked runs after the handler on the same task, so it always sees the
                // handler's completed work.
                OnMethodInvoked(monitorSet);
            });

        }
        /// <summary>
        ///     异步执行监控报警事件
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="device"></param>
        /// <param name="warningSet"></param>
        public async void ExecuteMonitorAlarm(DateTime dateTime, IDevice device,
            IWarningSet warningSet) {
            // This is async void, so exceptions from the alarm handler cannot be observed by the
            // caller.
            await Task.Run(() => {
                OnMonitorAlarm?.Invoke(dateTime, device, warningSet);
            });
        }
    }
}
