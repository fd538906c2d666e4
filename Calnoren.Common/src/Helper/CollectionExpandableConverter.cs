/*
 * Lets a property grid expand a collection of IComplexDisplay items. The collapsed row shows the
 * element count. Expanding it gives one child row per element, named by its zero-based index and
 * showing that element's display text. GetProperties builds a fresh XPropDescriptor for each
 * element on every call, so each child holds the element it was given at that moment.
 */
using System.Collections;
using System.ComponentModel;

namespace Calnoren.Common.Helper;

/// <summary>
///     复杂集合的属性编辑器
/// </summary>
/// <typeparam name="T1"></typeparam>
public class CollectionExpandableConverter<T1> : ExpandableObjectConverter where T1 : IComplexDisplay
{
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return true;
    }

    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
        object value, Type destinationType)
    {
        // For any ICollection the summary text is just its count, so three items show as "3";
        // destinationType is not checked on this path.
        if (value is ICollection collection)
        {
            return collection.Count.ToString();
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
        Attribute[] attributes)
    {
        // Only collections of T1 get per-element rows; any other value falls back to the normal
        // expandable-object properties.
        if (value is ICollection<T1> collection)
        {
            List<XPropDescriptor<T1>> propertyDescriptorList = new();

            for (var index = 0; index < collection.Count; index++)
            {
                // ElementAt walks the collection by position, so the index passed in becomes the
                // row name "0", "1" and so on, in enumeration order.
                propertyDescriptorList.Add(new XPropDescriptor<T1>(collection.ElementAt(index), index, attributes));
            }

            var propertyDescriptorCollection = propertyDescriptorList.ToArray();

            return new PropertyDescriptorCollection(propertyDescriptorCollection);
        }

        return base.GetProperties(context, value, attributes);
    }

    private class XPropDescriptor<T> : PropertyDescriptor where T : IComplexDisplay
    {
        private T theProp; //内置属性

        /// <summary>
        /// The base name is the index text, so rows are labelled by position rather than by any
        /// element property.
        /// </summary>
        public XPropDescriptor(T prop, int index, Attribute[] attrs) : base(index.ToString(), attrs)
        // 属性名显示为数字
        {
            theProp = prop;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType => GetType();

        public override object GetValue(object component)
        {
            // The grid shows the element's display text rather than the element object itself.
            return theProp.GetDisplayText();
        }

        public override bool IsReadOnly => false;

        public override Type PropertyType => theProp.GetType();

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            // The new value replaces only the element held by this descriptor, and the cast throws
            // if value is not a T.
            theProp = (T)value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
