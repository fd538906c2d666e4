using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using System.ComponentModel;

namespace Calnoren.Device.AdlinkIODevice
{
    /// <summary>
    /// Registered under the same key as the other AdlinkIO classes, so the four types are matched
    /// as one device by that key.
    /// </summary>
    [DeviceAttribute("AdlinkIO", "凌华IO板卡", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class AdlinkIODeviceInitialConfig : IOInitialConfigBase
    {
        /// <summary>
        /// Passed as the card number to Register_Card, so it must match the card's physical index.
        /// </summary>
        [Category("IO板卡设置"), Description("板卡卡号，从0开始")]
        [DisplayName("卡号")]
        public int CardNum { get; set; } = 0;

        [Category("IO板卡设置"), Description("板卡型号")]
        [DisplayName("板卡型号")]
        public AdLinkIOCardType AdLinkIOCardType { get; set; } = AdLinkIOCardType.PCI_7230;
    }
}
