/*
 * Shows a sequence of T as one comma-joined line, so a list of 1, 2, 3 reads "1,2,3". Each
 * element's ToString is used with no spaces, and an empty sequence gives an empty string; other
 * values use the base conversion.
 */
using System.ComponentModel;
using System.Globalization;

namespace Calnoren.Common.Helper;

/// <summary>
///     简单集合的属性编辑器
/// </summary>
/// <typeparam name="T"></typeparam>
public class SimpleCollectionConvert<T> : TypeConverter
{
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return true;
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        if (value is IEnumerable<T>)
        {
            return string.Join(",", (value as IEnumerable<T>)!);
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
