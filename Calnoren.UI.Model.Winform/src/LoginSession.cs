/*
 * Holds one shared session instance whose event tells subscribers that the login status changed.
 */
using System;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 当前登录会话，登录状态变化时通知界面
    /// </summary>
    public class LoginSession
    {
        public static LoginSession Current { get; } = new LoginSession();

        public event Action OnLoginStatusChanged;
    }
}
