/*
 * Shows enum values by their description text and parses that text back, so a property grid lists
 * TEnum values as readable labels.
 */
using System.ComponentModel;
using System.Globalization;

namespace Calnoren.Common.Helper;

/// <summary>
///     以枚举描述显示和解析枚举值
/// </summary>
public class EnumDescriptionConverter<TEnum> : EnumConverter where TEnum : struct, Enum
{
    public EnumDescriptionConverter() : base(typeof(TEnum))
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        if (destinationType == typeof(string) && value is Enum e)
        {
            return e.GetEnumDescription();
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string text)
        {
            // Linear scan of all values: the first whose description equals the text wins, and a
            // text matching none goes on to EnumConverter, which parses value names.
            foreach (TEnum e in Enum.GetValues(typeof(TEnum)))
            {
                if (e.GetEnumDescription() == text)
                {
                    return e;
                }
            }
        }

        return base.ConvertFrom(context, culture, value);
    }
}
