/*
 * Run-time WinForms control for the card that passes its device to CtrlIODeviceRunBase and adds no
 * behaviour of its own.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.UI.Device.Winform;
using System.Windows.Forms;

namespace Calnoren.Device.AdlinkIODevice
{
    [DeviceAttribute("AdlinkIO", "凌华IO板卡", EnumHelper.DeviceAttributeType.RunCtrl)]
    public class AdlinkIODeviceRunCtrl : CtrlIODeviceRunBase
    {
        public AdlinkIODeviceRunCtrl(IDevice device) : base(device)
        {
        }
    }
}
