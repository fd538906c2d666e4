/*
 * Operation config that holds a list of moving options, edited through the generic complex
 * collection editor. It summarizes them by joining each option's display text with spaces, and an
 * empty list gives an empty string.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Registered as the operation-config type for the MotionOperation device key.
    /// </summary>
    [Device("MotionOperation", "运动配置", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class MotionOperationCollection : OperationConfigBase, IComplexDisplay
    {

        public string GetDisplayText()
        {
            return string.Join(" ", MovingOps.Select(u => u.GetDisplayText())) ?? "";
        }

        /// <summary>
        /// 运动集合
        /// </summary>
        [ResCategory("运动配置")]
        [ResDisplayName("运动配置集合")]
        [ResDescription("MovingOps：运动配置集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<MovingOption>), typeof(UITypeEditor))]
        public List<MovingOption> MovingOps { get; set; } = new List<MovingOption>();
    }
}
