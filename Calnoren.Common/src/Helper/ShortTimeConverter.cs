/*
 * Displays DateTime values as minutes, seconds and milliseconds, so 14:05:09.250 shows as
 * "05:09.250" with hours and date dropped. Other values use the string converter's default
 * conversion.
 */
using System.ComponentModel;

namespace Calnoren.Common.Helper;

/// <summary>
///     MM:SS显示的日期
/// </summary>
public class ShortTimeConverter : StringConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
        object value, Type destinationType)
    {
        if (value is DateTime?)
        {
            if (value == null)
            {
                return "";
            }

            return ((DateTime)value).ToString("mm:ss.fff");
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
