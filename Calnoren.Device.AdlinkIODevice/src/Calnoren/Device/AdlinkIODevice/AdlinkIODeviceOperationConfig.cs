/*
 * Operation-time settings for the card, registered under the same device key without added
 * members.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;

namespace Calnoren.Device.AdlinkIODevice
{
    [DeviceAttribute("AdlinkIO", "凌华IO板卡", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class AdlinkIODeviceOperationConfig : IOOperationConfigBase
    {
    }
}
