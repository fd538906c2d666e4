/*
 * Holds a settable list of IMonitorSet entries and a GetAllMonitorSet method that returns every
 * monitor setting.
 */
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    public interface IMonitorSetCollection
    {
        List<IMonitorSet> MonitorSetCollection { get; set; }

        /// <summary>
        /// 获取全部监控设置
        /// </summary>
        /// <returns></returns>
        List<IMonitorSet> GetAllMonitorSet();
    }
}
