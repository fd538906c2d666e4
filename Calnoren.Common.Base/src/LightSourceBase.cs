/*
 * Defines light-source devices. The initial config sets channel count and maximum brightness, and
 * the operation config lists channel settings. The base RunWrap turns such an operation into a
 * single SwitchChannels call implemented by the driver. LightSourceChannelSet also renders a short
 * text for display.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    [DeviceAttribute("LightSource", "光源操作配置", DeviceAttributeType.InitialConfig)]
    public class LightSourceInitialConfigBase : InitialConfigBase
    {

        [ResCategory("通道设置")]
        [ResDescription("通道数量")]
        [ResDisplayName("通道数量")]
        public int ChannelNum { get; set; } = 4;

        /// <summary>
        /// The default equals LightSourceChannelSet.LightBrightness's default, so a new channel set
        /// starts at the configured maximum.
        /// </summary>
        [ResCategory("通道设置")]
        [ResDescription("通道最大亮度数值")]
        [ResDisplayName("通道最大亮度")]
        public int ChannelBrightnessMax { get; set; } = 255;
    }

    [DeviceAttribute("LightSource", "光源操作配置", DeviceAttributeType.OperationConfig)]
    public class LightSourceOperationConfigBase : OperationConfigBase
    {
        [ResCategory("通道设置")]
        [ResDescription("操作光源通道信息")]
        [ResDisplayName("操作通道设置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(ComplexCollectionEditor<LightSourceChannelSet>), typeof(UITypeEditor))]
        public List<LightSourceChannelSet> ChannelSets { get; set; } = new List<LightSourceChannelSet>();
    }

    public class LightSourceChannelSet : IComplexDisplay
    {
        /// <summary>
        /// Builds the channel label and number, then either the open text with LightBrightness or
        /// the closed text; brightness is omitted for a closed channel.
        /// </summary>
        public string GetDisplayText()
        {
            return $"通道{ChannelNum}{(IsOpen? $"开启，亮度{LightBrightness}" : "关闭")}";
        }


        /// <summary>
        /// Numbering starts at 1, which is also the default.
        /// </summary>
        [ResCategory("操作配置")]
        [ResDescription("操作通道号，从1开始")]
        [ResDisplayName("操作通道号")]
        public int ChannelNum { get; set; } = 1;

        [ResCategory("操作配置")]
        [ResDescription("true：打开通道 光源亮 false：关闭通道 光源灭")]
        [ResDisplayName("开启通道")]
        public bool IsOpen { get; set; } = true;

        [ResCategory("操作配置")]
        [ResDescription("光源亮度设置 0~255")]
        [ResDisplayName("光源亮度")]
        public int LightBrightness { get; set; } = 255;
    }


    /// <summary>
    /// 光源动态链接库标准接口
    /// </summary>
    public abstract class LightSourceBase : DeviceBase
    {
        /// <summary>
        /// A config of another type fails with a type-error message, and an empty ChannelSets list
        /// succeeds without calling the driver. Otherwise all sets go to SwitchChannels in one
        /// call, and its response is returned unchanged.
        /// </summary>
        protected override ResponseMessage RunWrap(IOperationConfig opConfig)
        {
            if(opConfig is LightSourceOperationConfigBase light)
            {
                if(light.ChannelSets.Count > 0)
                {
                    return SwitchChannels(light.ChannelSets);
                }
                // The cast picks the ResponseMessage constructor that takes a list, since a bare
                // null would be ambiguous between it and the string overload.
                return new ResponseMessage(true, (List<ushort>)null);
            }
            return new ResponseMessage(false, "配置类型错误");
        }

        /// <summary>
        /// 设置光源通道
        /// </summary>
        /// <param name="cSet"></param>
        public abstract ResponseMessage SwitchChannel(LightSourceChannelSet cSet);

        /// <summary>
        /// 设置多个光源通道
        /// </summary>
        /// <param name="cSetList"></param>
        /// <returns></returns>
        public abstract ResponseMessage SwitchChannels(List<LightSourceChannelSet> cSetList);

        /// <summary>
        /// The default does nothing and reports success, so a driver may leave it unimplemented.
        /// </summary>
        public virtual ResponseMessage SendMessage(string msg)
        {
            return new ResponseMessage(true, (List<ushort>)null);
        }
    }
}
