/*
 * Resource-backed Category, Description and DisplayName attributes. Each keeps the resource key
 * given in code and turns it into text through ResText when the grid asks for it. It falls back to
 * the key when GlobalVar.RM is null, has no entry, or throws.
 */
using System.ComponentModel;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 资源键对应的文本，找不到资源时使用键本身
    /// </summary>
    public static class ResText
    {
        public static string Get(string key)
        {
            try
            {
                return GlobalVar.RM?.GetString(key) ?? key;
            }
            catch (Exception)
            {
                return key;
            }
        }
    }

    /// <summary>
    /// 资源化的分类特性
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ResCategoryAttribute : CategoryAttribute
    {
        public ResCategoryAttribute(string key) : base(key) { }

        /// <summary>
        /// CategoryAttribute calls this once and caches the result, so the category text is fixed
        /// by the resources at first read.
        /// </summary>
        protected override string GetLocalizedString(string value) => ResText.Get(value);
    }

    /// <summary>
    /// 资源化的描述特性
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ResDescriptionAttribute : DescriptionAttribute
    {
        public ResDescriptionAttribute(string key) : base(key) { }

        /// <summary>
        /// Looked up on every read, so the text follows whatever GlobalVar.RM returns at that
        /// moment.
        /// </summary>
        public override string Description => ResText.Get(DescriptionValue);
    }

    /// <summary>
    /// 资源化的显示名特性
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ResDisplayNameAttribute : DisplayNameAttribute
    {
        public ResDisplayNameAttribute(string key) : base(key) { }

        public override string DisplayName => ResText.Get(DisplayNameValue);
    }
}
