namespace Calnoren.Common.Model
{
    /// <summary>
    /// Modbus组合体:TCP组合体
    /// </summary>
    public interface IModbusFrame_TCP
    {
        /// <summary>
        /// In the Modbus TCP header, Length counts the unit number plus the body bytes. For
        /// example, a 5-byte body gives a Length of 6.
        /// </summary>
        byte[] ModbusFlag { get; set; }
        /// <summary>
        /// 头
        /// </summary>
        int Head { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        int Length { get; set; }
        /// <summary>
        /// 单元号
        /// </summary>
        int UnitNum { get; set; }
        /// <summary>
        /// 帧数据
        /// </summary>
        IModbusDataFrame BodyFrame { get; set; }
        /// <summary>
        /// 错误内容
        /// </summary>
        string Error { get; set; }

        /// <summary>
        /// 全部的帧
        /// </summary>
        byte[] Frame
        {
            get;
            set;
        }

        /// <summary>
        /// 解析全部的帧
        /// </summary>
        /// <returns></returns>
        string GetFrameString();
    }
}
