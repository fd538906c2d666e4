/*
 * Builds the request bytes for one Modbus function. Address, Length and OpValue each rebuild Frame
 * through SetFrame when they change, and the byte layout comes from the FrameAttribue on the
 * chosen ModbusOrder member. Order is a plain property, so it must be set before the other three
 * or be followed by an explicit SetFrame call.
 */
using System.Collections.Generic;
using System.Reflection;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// Modbus Body数据帧
    /// </summary>
    public class ModbusDataFrame_Send : IModbusDataFrame
    {
        /// <summary>
        /// modbus指令
        /// </summary>
        public ModbusOrder Order { get; set; }
        /// <summary>
        /// 软元件地址
        /// </summary>
        public int Address
        {
            get { return address; }
            set
            {
                if (value != address)
                {
                    address = value;
                    SetFrame();
                }
            }
        }
        /// <summary>
        /// 数量
        /// </summary>
        public int Length
        {
            get { return length; }
            set
            {
                if (value != length)
                {
                    length = value;
                    SetFrame();
                }
            }
        }
        /// <summary>
        /// 传送值
        /// </summary>
        public List<int> OpValue
        {
            get { return sendValue; }
            set
            {
                // Compares list references, so changing items inside the same list does not
                // rebuild Frame. Call SetFrame afterwards.
                if (value != sendValue)
                {
                    sendValue = value;
                    SetFrame();
                }
            }
        }
        private List<int> sendValue;
        /// <summary>
        /// 整个数据帧
        /// </summary>
        public byte[] Frame { get; set; }
        public string Error { get; set; } = "";

        /// <summary>
        /// -1 marks an unset value, and SetFrame waits until both are set.
        /// </summary>
        private int address = -1;
        private int length = -1;

        public ModbusDataFrame_Send() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="order">modbus指令</param>
        /// <param name="address">软元件地址</param>
        /// <param name="length">数量</param>
        /// <param name="value">数值</param>
        public ModbusDataFrame_Send(ModbusOrder order, int address, int length, List<int> value)
        {
            Order = order;
            // Trace for (Read_HoldingRegister, 100, 2, list): Address=100 skips the build because
            // Length is still -1, and Length=2 skips because OpValue is null. OpValue then builds
            // the frame, so Frame exists once the constructor ends. With a null list no frame is
            // built.
            Address = address;
            Length = length;
            OpValue = value;
        }

        public void SetFrame(bool enforce = false)
        {
            // enforce skips the completeness check and builds from whatever values are present.
            if (enforce || (Address != -1 && Length != -1 && OpValue != null))
            {
                var attr = ((FrameAttribue)Order.GetType().GetField(Order.ToString()).GetCustomAttribute(typeof(FrameAttribue)));
                if (attr != null)
                {
                    Frame = attr.GetSendFrame(Address, Length, OpValue);
                }
            }
        }

        public string GetFrameString()
        {
            return string.Format("{0}\tAddr:{1}\tLength:{2}\tData:{3}", Order.ToString(), Address, Length, string.Join(",", OpValue == null ? new List<int>() : OpValue));
        }
    }
}
