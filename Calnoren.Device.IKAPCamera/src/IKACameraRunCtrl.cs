/*
 * Supplies the run-time control for the IKAP line-scan camera device, passing the device straight
 * to the shared camera control base.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.UI.Device.Winform;
using HalconDotNet;
using System.Windows.Forms;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Device.IKAPCamera
{
    /// <summary>
    /// The RunCtrl attribute type marks this class as the run-control role of the device type.
    /// </summary>
    [Device("IKAPCamera", "IKAP线扫相机", DeviceAttributeType.RunCtrl)]
    public class IKACameraRunCtrl : CtrlCameraRunBase
    {
        /// <summary>
        /// All behaviour comes from the base control.
        /// </summary>
        public IKACameraRunCtrl(IDevice device)
            : base(device)
        {
        }
    }
}
