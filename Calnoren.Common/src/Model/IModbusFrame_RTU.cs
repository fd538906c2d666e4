namespace Calnoren.Common.Model
{
    /// <summary>
    /// Modbus组合体：数据域
    /// </summary>
    public interface IModbusFrame_RTU
    {
        /// <summary>
        /// A Modbus RTU CRC is two bytes, sent low byte first, and covers the unit number and the
        /// body.
        /// </summary>
        string Error { get; set; }
        /// <summary>
        /// 单元号
        /// </summary>
        int UnitNum { get; set; }
        /// <summary>
        /// 数据振
        /// </summary>
        IModbusDataFrame BodyFrame { get; set; }

        /// <summary>
        /// 校验码
        /// </summary>
        byte[] CRCBytes { get; set; }
        /// <summary>
        /// 整个帧的数组
        /// </summary>
        byte[] Frame { get; set; }

        /// <summary>
        /// 解析帧为字符串
        /// </summary>
        /// <returns></returns>
        string GetFrameString();
    }
}
