using System;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 关联设备的控件
    /// </summary>
    public interface IRunCtrl
    {
        /// <summary>
        /// 作为参数的整体设备
        /// </summary>
        IDevice Device { get; set; }
        /// <summary>
        /// Windows Forms controls must be touched only on the UI thread, so handlers must marshal
        /// there.
        /// </summary>
        event Action<System.Windows.Forms.Control> OnNewUIUpdate;
    }
}
