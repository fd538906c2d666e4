/*
 * Shows any ICollection as its element count, e.g. a list of three gives "数量：3"; every other value
 * or target type falls back to the base TypeConverter.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Calnoren.Common.Helper;

/// <summary>
///     集合显示为其元素数量
/// </summary>
public class CollectionCountConvert : TypeConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        if (destinationType == typeof(string) && value is ICollection collection)
        {
            return $"数量：{collection.Count}";
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
