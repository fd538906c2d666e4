/*
 * Run-time control for the Modbus TCP PLC device; it adds nothing to CtrlPLCRunBase beyond passing
 * the device to it.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.UI.Device.Winform;

namespace PLC_ModbusTcp
{
    [DeviceAttribute("PLC_ModbusTcp", "Modbus通讯PLC", EnumHelper.DeviceAttributeType.RunCtrl)]
    public class PLCRunCtrl : CtrlPLCRunBase
    {
        public PLCRunCtrl(IDevice device) : base(device)
        {
        }
    }
}
