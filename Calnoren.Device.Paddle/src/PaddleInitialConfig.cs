/*
 * Device-level configuration for the Paddle platform: NetCollections is overridden so the property
 * grid edits the list through an editor typed to PaddleNetDefinition, the only type the driver
 * builds tools for.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Device.Paddle
{
    [DeviceAttribute("Paddle", "飞桨平台", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class PaddleInitialConfig : MLInitialConfigBase
    {
        [Category("网络配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<PaddleNetDefinition>), typeof(UITypeEditor))]
        [Description("网络配置集合")]
        [DisplayName("网络配置")]
        public override List<INetDefinition> NetCollections { get; set; } = new List<INetDefinition>() ;
    }
}
