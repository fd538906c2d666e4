using Calnoren.Common.Model;
using System;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 警示设置
    /// </summary>
    public interface IWarningSet
    {
        /// <summary>
        /// 显示文本
        /// </summary>
        string DisplayText { get; }
        /// <summary>
        /// 触发条件
        /// </summary>
        bool TriggerValue { get; set; }
        /// <summary>
        /// 警示编码
        /// </summary>
        string WarningCode { get; set; }
        /// <summary>
        /// 警示描述
        /// </summary>
        string WarningDescription { get; set; }
        /// <summary>
        /// 警示级别
        /// </summary>
        WarningLevel WarningLvl { get; set; }

        /// <summary>
        /// 设备的状态
        /// </summary>
        bool CurrentStatus { get; set; }
        /// <summary>
        /// 触发警示的来源设备
        /// </summary>
        string SourceDevice { get; set; }
        /// <summary>
        /// 触发时间
        /// </summary>
        DateTime TriggerTime { get; set; }
        /// <summary>
        /// 最后的提示警示的触发时间
        /// </summary>
        DateTime LastTriggerTime { get; set; }

        /// <summary>
        /// 通过txt信息获取警示对象（只接受简单匹配）
        /// 返回：是、否
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        bool GetWarningSet(string txt);
    }
}
