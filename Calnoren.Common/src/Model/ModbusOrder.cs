namespace Calnoren.Common.Model
{
    /// <summary>
    /// Modbus指令
    /// </summary>
    public enum ModbusOrder
    {
        /// <summary>
        /// 读取继电器/线圈，响应数据bit为单位
        /// </summary>
        [FrameAttribue(0x1,true,false,true)]
        Read_Coil = 0x1,
        /// <summary>
        /// 读取输入触点，响应数据bit为单位
        /// </summary>
        [FrameAttribue(0x2, true, false, true)]
        Read_Input = 0x2,
        /// <summary>
        /// 读取保存寄存器，响应数据2bytes为单位
        /// </summary>
        [FrameAttribue(0x3, false, true, true)]
        Read_HoldingRegister = 0x3,
        /// <summary>
        /// 读取输入寄存器，响应数据2bytes为单位
        /// </summary>
        [FrameAttribue(0x4, false,true , true)]
        Read_InputRegister = 0x4,
        /// <summary>
        /// 写单个继电器/线圈
        /// </summary>
        [FrameAttribue(0x5, true, false, false)]
        Write_SingleOutput = 05,
        /// <summary>
        /// 写单个保持寄存器
        /// </summary>
        [FrameAttribue(06, false, false, false)]
        Write_SingleRegister = 06,
        /// <summary>
        /// 写多个继电器/线圈
        /// </summary>
        [FrameAttribue(0x0F, true, true, false)]
        Write_MultipleOutputs = 15,
        /// <summary>
        /// 写多个保持寄存器
        /// </summary>
        [FrameAttribue(16, false, true, false)]
        Write_MultipleRegister = 16        
    }


}
