namespace Calnoren.Common.Interface {
    /// <summary>
    ///     固定停靠窗口参数基类
    /// </summary>
    public class DockPersistenceParamBase : IDockPersistenceParam {
        /// <see cref="IDockPersistenceParam.Id" />
        public string Id { get; set; }

        /// <see cref="IDockPersistenceParam.Name" />
        public string Name { get; set; }

        /// <see cref="IDockPersistenceParam.DockPersistenceType" />
        public DockPersistenceType DockPersistenceType { get; set; } = DockPersistenceType.MenuForm;
    }
}
