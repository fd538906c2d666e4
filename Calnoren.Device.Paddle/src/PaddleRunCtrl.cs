/*
 * WinForms run control for the Paddle device; the constructor only passes the device on to
 * CtrlMLRunBase, and the attribute registers it under the Paddle key.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Device.Winform;
using System.Windows.Forms;

namespace Calnoren.Device.Paddle
{
    [DeviceAttribute("Paddle", "飞桨平台", EnumHelper.DeviceAttributeType.RunCtrl)]
    public class PaddleRunCtrl : CtrlMLRunBase
    {
        public PaddleRunCtrl(IDevice device) : base(device)
        {
        }

    }
}
