/*
 * Registers the WinForms run-time control for the InsCamera device, reusing CtrlCameraRunBase
 * unchanged.
 */
using Calnoren.Common.Helper;
using Calnoren.UI.Device.Winform;
using System.Diagnostics.CodeAnalysis;
using Calnoren.Common.Interface;

namespace Calnoren.Device.InsCamera
{
    /// <summary>
    /// 苏映视相机UI交互控件
    /// </summary>
    [Device("InsCamera", "苏映视相机", EnumHelper.DeviceAttributeType.RunCtrl)]
    public class InsCameraRunCtrl : CtrlCameraRunBase
    {
        /// <summary>
        /// Passes the device straight to the base control, which does all of the UI work.
        /// </summary>
        public InsCameraRunCtrl(IDevice device) : base(device)
        {
        }
    }
}
