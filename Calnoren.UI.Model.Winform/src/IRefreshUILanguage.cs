/*
 * Implementers reload their displayed text through this single call.
 */
namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 切换语言时刷新界面文字
    /// </summary>
    public interface IRefreshUILanguage
    {
        void RefreshUILanguage();
    }
}
