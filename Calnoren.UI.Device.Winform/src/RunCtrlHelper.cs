/*
 * Runs a device operation and shows its returned text on the label; if it throws, the exception's
 * message is shown instead, so nothing propagates.
 */
using Calnoren.Common.Helper;

namespace Calnoren.UI.Device.Winform
{
    /// <summary>
    /// 运行控件的设备操作：结果或异常信息显示在提示标签上，异常不抛到界面消息循环
    /// </summary>
    internal static class RunCtrlHelper
    {
        public static void Operate(Label lblMessage, Func<string> operation)
        {
            try
            {
                lblMessage.Text = operation();
            }
            catch (Exception ex)
            {
                lblMessage.Text = ExceptionHelper.GetExceptionMessage(ex);
            }
        }
    }
}
