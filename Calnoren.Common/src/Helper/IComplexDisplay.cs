/*
 * Contract for objects that can render themselves as a single display string.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 具有全部显示信息的接口
    /// </summary>
    public interface IComplexDisplay
    {
        string GetDisplayText();
    }
}
