/*
 * Attribute that tags a type with an IndicatorTypeEnum value. IndicatorFactory compares that
 * value's number with a tuple's first element to choose the type it creates.
 */
using Calnoren.Common.Factory;
using System;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 指示器类型
    /// </summary>
    public class IndicatorTypeAttribute : Attribute
    {
        public IndicatorTypeEnum IndicatorType { get; set; }
        public IndicatorTypeAttribute(IndicatorTypeEnum iType)
        {
            this.IndicatorType = iType;
        }
    }
}
