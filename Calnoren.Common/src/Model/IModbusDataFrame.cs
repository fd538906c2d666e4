using System.Collections.Generic;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// Modbus数据振（组合体）
    /// </summary>
    public interface IModbusDataFrame
    {
        /// <summary>
        /// 错误代码
        /// </summary>
        string Error { get; set; }
        /// <summary>
        /// 帧方向
        /// </summary>
        ModbusOrder Order { get; set; }
        /// <summary>
        /// 寄存器地址
        /// </summary>
        int Address { get; set; }
        /// <summary>
        /// 寄存器长度
        /// </summary>
        int Length { get; set; }
        /// <summary>
        /// 操作值(反馈值)--可以采用这个作为基本值
        /// </summary>
        List<int> OpValue { get; set; }

        /// <summary>
        /// 全部的帧
        /// </summary>
        byte[] Frame
        {
            // Modbus encodes the address and quantity as 16-bit fields, so Address or Length
            // values above 65535 cannot be represented in Frame.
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
