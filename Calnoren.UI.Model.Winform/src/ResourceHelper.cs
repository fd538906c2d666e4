/*
 * Looks up a text by key, passing the call straight to ResText.Get.
 */
using Calnoren.Common.Model;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 资源文本，找不到资源时使用键本身
    /// </summary>
    public static class ResourceHelper
    {
        public static string GetString(string key) => ResText.Get(key);
    }
}
