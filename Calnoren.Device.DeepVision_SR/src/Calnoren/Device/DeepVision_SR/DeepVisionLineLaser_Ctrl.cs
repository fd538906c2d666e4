/*
 * Registers a run-control class for the DeepVisionLineLaser device key; it only passes the device
 * to CtrlCameraRunBase and adds no behavior of its own.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.UI.Device.Winform;

namespace Calnoren.Device.DeepVision_SR
{
    [DeviceAttribute("DeepVisionLineLaser", "深视线激光", EnumHelper.DeviceAttributeType.RunCtrl)]
    public class DeepVisionLineLaser_Ctrl : CtrlCameraRunBase
    {
        public DeepVisionLineLaser_Ctrl(IDevice device) : base(device)
        {
        }
    }
}
