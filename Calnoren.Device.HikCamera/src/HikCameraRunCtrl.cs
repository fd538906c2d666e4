/*
 * Registers the Hik camera's runtime view, passing the device to the shared Winform camera control
 * base with no added behaviour.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.UI.Device.Winform;
using System.Windows.Forms;

namespace Calnoren.Device.HikCamera;

/// <summary>
/// 相机视图
/// </summary>
[Device("HikCamera", "海康相机", EnumHelper.DeviceAttributeType.RunCtrl)]
public class HikCameraRunCtrl : CtrlCameraRunBase
{
    public HikCameraRunCtrl(IDevice device):base(device)
    {
    }
}
