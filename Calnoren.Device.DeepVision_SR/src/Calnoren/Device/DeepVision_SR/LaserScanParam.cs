namespace Calnoren.Device.DeepVision_SR
{
    /// <summary>
    /// 线激光扫描参数，序列化为JSON写入图像集的ImageData
    /// </summary>
    public class LaserScanParam
    {
        /// <summary>
        /// X向分辨率（每点间距，mm）
        /// </summary>
        public double Resolution_X { get; set; }
    }
}
