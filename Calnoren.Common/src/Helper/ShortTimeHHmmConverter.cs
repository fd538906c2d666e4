/*
 * Shows DateTime values as 24-hour hours and minutes, and parses typed text back with
 * DateTime.Parse, so "08:30" becomes 08:30 on today's date. Other values use the string
 * converter's default.
 */
using System.ComponentModel;

namespace Calnoren.Common.Helper;

/// <summary>
///     HH:mm显示的日期
/// </summary>
public class ShortTimeHHmmConverter : StringConverter
{
    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
        object value)
    {
        // Parse uses the current culture and throws on text it cannot read, such as "abc".
        return DateTime.Parse(value.ToString()!);
    }

    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
        object value, Type destinationType)
    {
        if (value is DateTime?)
        {
            if (value == null)
            {
                return "";
            }

            return ((DateTime)value).ToString("HH:mm");
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

}
