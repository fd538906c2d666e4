namespace Calnoren.Common.Interface {

    /// <summary>
    ///     用于简单的传输设备信息，用于通讯传输
    /// </summary>
    public class SimpleDevice : ISimpleDevice {
        /// <summary>
        ///     属性实现
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Name is sent alongside Id when passing device info over the wire.
        /// </summary>
        public string Name { get; set; }
    }
}
