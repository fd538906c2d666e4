using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 规格参数
    /// </summary>
    public interface ISpec
    {
        /// <summary>
        /// 标记
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// 规格代码
        /// </summary>
        string Code { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        bool IsEnabled { get; set; }
        /// <summary>
        /// 标准值
        /// </summary>
        double StandardValue { get; set; }
        /// <summary>
        /// 公差正
        /// </summary>
        double Tolrenance_Positive { get; set; }
        /// <summary>
        /// 公差负
        /// </summary>
        double Tolrenance_Negative { get; set; }

        /// <summary>
        /// 是否启用补偿
        /// </summary>
        bool IsEnableCompensation { get; set; }
        /// <summary>
        /// 补偿值（只应对与坐标方向有关的值）
        /// </summary>
        List<double> CompensationValue { get; set; }
        /// <summary>
        /// 实际值
        /// </summary>
        double? ActualValue { get; set; }
        /// <summary>
        /// 输出的测量结果
        /// </summary>
        bool? MeasureResult { get; set; }
        /// <summary>
        /// 输出的序列
        /// </summary>
        int OutputIndex { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        string Source { get; set; }
        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="isWithActualValue">是否也复制实际值</param>
        /// <returns></returns>
        ISpec Copy(bool isWithActualValue = false);
        /// <summary>
        /// 复制
        /// </summary>
        /// <typeparam name="T">复制后返回的类型</typeparam>
        /// <param name="isWithActualValue">是否也复制实际值</param>
        /// <returns></returns>
        ISpec Copy<T>(bool isWithActualValue = false)
            where T : ISpec, new();
        /// <summary>
        /// 获取测量值的字符串
        /// </summary>
        /// <returns></returns>
        string GetMeasureValueStr(int precision = 4);

        /// <summary>
        /// 获取测量值的结果
        /// </summary>
        /// <returns></returns>
        string GetMeasureResultStr();
    }
}
