/*
 * Drop-down for IOOperationItem.IOItem in a property grid. The choices come from the IOItemSource
 * of the instance being edited, read through the context on each call. Each choice is a new IOItem
 * holding only index and type, while its text is the definition's text, so the user sees the
 * description but the stored item does not carry it.
 */
using Calnoren.Common.Model;
using System.ComponentModel;
using System.Globalization;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// IO选择：下拉列出所在IOOperationItem的IOItemSource（执行设备的IO定义），选中后保存IO索引和类型
    /// </summary>
    public class IOItemSelectorConverter : TypeConverter
    {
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
            return new StandardValuesCollection(GetSource(context).Select(ToItem).ToArray());
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// A text is matched against the shown texts of the definitions; a text that matches none
        /// is refused.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                var definition = GetSource(context).FirstOrDefault(d => d.GetDisplayText() == text);
                if (definition == null)
                {
                    // Throwing makes the grid refuse a typed text that names no defined IO.
                    throw new NotSupportedException($"未定义的IO：{text}");
                }
                return ToItem(definition);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IOItem item)
            {
                // Matches by index and type rather than by reference, because the stored IOItem is
                // never one of the source objects; an item with no matching definition shows its
                // own text without a description.
                var definition = GetSource(context).FirstOrDefault(d => d.IOIndex == item.IOIndex && d.IOType == item.IOType);
                return definition?.GetDisplayText() ?? item.GetDisplayText();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static List<IODefinition> GetSource(ITypeDescriptorContext context)
        {
            // When the context has no instance, or the instance is not an IOOperationItem (e.g.
            // several objects selected at once), the source is empty and nothing is listed.
            return (context?.Instance as IOOperationItem)?.IOItemSource ?? new List<IODefinition>();
        }

        private static IOItem ToItem(IODefinition definition)
        {
            return new IOItem() { IOIndex = definition.IOIndex, IOType = definition.IOType };
        }
    }
}
