/*
 * Base for property-grid drop-downs. A subclass supplies a dictionary from saved key to shown
 * text; the standard values are its keys, and ConvertTo and ConvertFrom translate between key and
 * text, so the grid shows text while the property stores the key. Because the values are
 * exclusive, the user can only pick from the list. The dictionary is rebuilt on every call through
 * GetConvertDict.
 */
using System.ComponentModel;
using System.Globalization;

namespace Calnoren.Common.Helper;

/// <summary>
///     下拉选择转换器：字典键为保存的值，字典值为显示的文本
/// </summary>
public abstract class ComboBoxItemTypeConvert : TypeConverter
{
    public abstract Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context);

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return true;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        return new StandardValuesCollection(GetConvertDict(context).Keys.ToList());
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string text)
        {
            var dict = GetConvertDict(context);
            // The shown text maps back to its key; a text that is already a key stays as it is.
            var pair = dict.FirstOrDefault(u => u.Value == text);
            // With no match, FirstOrDefault yields a default pair whose Key is null, so the text
            // itself comes back; if two keys share a shown text, the first matching key wins.
            return pair.Key ?? text;
        }

        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        if (destinationType == typeof(string) && value is string key)
        {
            // A key missing from the dictionary, such as a saved id no longer listed, is shown as
            // the raw key.
            return GetConvertDict(context).TryGetValue(key, out var text) ? text : key;
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
