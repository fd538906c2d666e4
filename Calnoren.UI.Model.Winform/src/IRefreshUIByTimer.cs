/*
 * One method a UI part implements to have its display refreshed.
 */
namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 由界面定时器每100ms刷新
    /// </summary>
    public interface IRefreshUIByTimer
    {
        void RefreshUIIn100();
    }
}
