/*
 * Turns property values into one-line grid text and back. IComplexDisplay values show their own
 * text, and sequences of such values show their texts separated by spaces. Any other non-null
 * value shows as JSON, and null shows as "NULL". ConvertFrom reverses only the JSON and "NULL"
 * forms.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace Calnoren.Common.Helper;

/// <summary>
///     复杂成员的属性编辑器
/// </summary>
public class ComplexObjectConvert : StringConverter
{
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return true;
    }

    public override object ConvertTo(
        ITypeDescriptorContext context,
        CultureInfo culture,
        object value,
        Type destinationType)
    {
        if (value != null)
        {
            if (value is IComplexDisplay)
            {
                return (value as IComplexDisplay).GetDisplayText();
            }

            // A sequence with no IComplexDisplay items, such as an empty list or a list of ints,
            // skips this branch and is serialized as JSON below.
            if (value is IEnumerable enums)
            {
                var str = "";
                var hasValue = false;
                foreach (var item in enums)
                {
                    if (item is not IComplexDisplay complexDisplay)
                    {
                        continue;
                    }

                    hasValue = true;
                    // Each text gets a trailing space and Trim removes the last one, so items with
                    // texts "A" and "B" give "A B".
                    str += complexDisplay.GetDisplayText() + " ";
                }

                if (hasValue)
                {
                    return str.Trim();
                }
            }

            return JsonConvert.SerializeObject(value);
        }

        return "NULL";
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value.ToString() != "NULL")
        {
            // With no target type given, Json.NET returns a generic token or primitive rather than
            // an instance of the original property type.
            return JsonConvert.DeserializeObject(value.ToString());
        }

        return null;
    }
}
