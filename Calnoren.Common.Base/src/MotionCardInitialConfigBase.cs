/*
 * Initial configuration for a motion card. It extends the IO initial config with a card number, an
 * initialization file path chosen through a file dialog editor, a list of axis settings and a
 * single velocity ratio that defaults to 1.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// AxisNum is computed from AxisSettings.Count and shown read-only, so the axis count changes
    /// only when the list is edited. The list holds IAxisSetting, but its editor creates
    /// AxisSetting items. CardNum, InitialConfigFilePath and AxisSettings are virtual, so
    /// subclasses can replace them.
    /// </summary>
    public class MotionCardInitialConfigBase : IOInitialConfigBase
    {
        #region 通用
        /// <summary>
        /// 匹配轴数量
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("轴数量")]
        [ResDescription("AxisNum：轴数量")]
        [ReadOnly(true)]
        public int AxisNum => AxisSettings.Count;

        /// <summary>
        /// 固有卡号
        /// </summary>
        [ResCategory("板卡配置")]
        [ResDisplayName("卡号")]
        [ResDescription("CardNum：卡号")]
        public virtual int CardNum { get; set; } = 0;

        /// <summary>
        /// 板卡初始化配置文件路径
        /// </summary>
        [ResCategory("板卡配置")]
        [ResDisplayName("初始配置文件路径")]
        [ResDescription("InitialConfigFilePath：初始配置文件路径")]
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        public virtual string InitialConfigFilePath { get; set; } = "";

        /// <summary>
        /// 轴配置信息集合
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("轴配置信息集合")]
        [ResDescription("AxisSettings：轴配置信息集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<AxisSetting>), typeof(UITypeEditor))]
        public virtual List<IAxisSetting> AxisSettings { get; set; } = new List<IAxisSetting>();

        /// <summary>
        /// 速度比率：所有轴速度比率，整体比率，实际参数为设定*比率
        /// </summary>
        [ResCategory("轴配置")]
        [ResDisplayName("轴速度比率")]
        [ResDescription("AxisVelocityRatio：轴速度比率")]
        public double AxisVelocityRatio { get; set; } = 1;

        #endregion
    }
}
