namespace Calnoren.Common.Interface {
    /// <summary>
    ///     缺陷设置
    /// </summary>
    public class DefectSwitchStatus {
        /// <summary>
        ///     缺陷ID
        /// </summary>
        public string DefectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        ///     缺陷名称
        /// </summary>
        public string DefectName { get; set; }

        /// <summary>
        ///     是否启用
        /// </summary>
        public bool IsEnable { get; set; }

        /// <summary>
        ///     序号
        /// </summary>
        public int SeqNum { get; set; } = 1;
    }
}
