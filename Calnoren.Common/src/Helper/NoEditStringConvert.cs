/*
 * Marks a string property's standard values as exclusive, without supplying any values itself.
 */
using System.ComponentModel;

namespace Calnoren.Common.Helper
{
    public class NoEditStringConvert : StringConverter
    {
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
