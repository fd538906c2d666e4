namespace Calnoren.Common.Interface
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum DockPersistenceType
    {
        /// <summary>
        /// 菜单面板
        /// </summary>
        MenuForm = 1,
        /// <summary>
        /// 设备面板
        /// </summary>
        DeviceForm = 2
    }
}
