/*
 * Parses the Modbus function-code part of a received reply, the bytes after the unit id, into
 * order, address, length and values. The constructor runs AnalyzeReceivedData and leaves any
 * failure text in Error, so an empty Error means the parse succeeded. The byte layout for each
 * order comes from the FrameAttribue attached to the ModbusOrder member.
 */
using System.Collections.Generic;
using System.Reflection;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class ModbusDataFrame_Receive:IModbusDataFrame
    {
        /// <summary>
        /// modbus指令
        /// </summary>
        public ModbusOrder Order { get; set; }
        /// <summary>
        /// 软元件地址
        /// </summary>
        public int Address { get; set; }
        /// <summary>
        /// 长度：0x03：bit数  0x01:个数 0x06：已写值
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// 传入值
        /// </summary>
        public List<int> OpValue { get; set; }
        /// <summary>
        /// 整个数据帧
        /// </summary>
        public byte[] Frame { get; set; }
        /// <summary>
        /// 分析时的错误内容
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 构造函数 
        /// </summary>
        /// <param name="datas"></param>
        public ModbusDataFrame_Receive() { Error = ""; }
        public ModbusDataFrame_Receive(byte[] datas)
        {
            Error = "";
            Frame = datas;
            if (!AnalyzeReceivedData(out string error)) Error = error;
        }

        public bool AnalyzeReceivedData(out string error)
        {
            error = "";
            // Frame needs at least one byte. Per the Modbus standard, a set high bit marks an
            // exception reply: 0x83 followed by 0x02 is reported as function 03, exception 02.
            if ((Frame[0] & 0x80) != 0)
            {
                // An exception reply carries the function code with its high bit set, then the
                // exception code.
                error = $"Modbus异常响应，功能码{Frame[0] & 0x7F:X2}，异常码{(Frame.Length > 1 ? Frame[1] : 0):X2}";
                return false;
            }
            Order = (ModbusOrder)Frame[0];
            // Looks up the attribute on the enum field named by Order. A byte that names no
            // defined member makes GetField return null, which leads to the "not in parse range"
            // branch.
            var attr = ((FrameAttribue)Order.GetType().GetField(Order.ToString())?.GetCustomAttribute(typeof(FrameAttribue)));
            if (attr != null)
            {
                // Address, Length and OpValue are assigned only on success. On failure they keep
                // their earlier values.
                var isok = attr.AnalyzeReceiveFrame(Frame, out List<int> values, out int address, out int length, out error);
                if (!isok)
                {
                    return false;
                }
                OpValue = values;
                Address = address;
                Length = length;
                return true;
            }
            else
            {
                error = "Modbus返回数据不在解析范围中";
                return false;
            }
        }
        public string GetFrameString()
        {
            return string.Format("{0}\tAddr:{1}\tLength:{2}\tData:{3}", Order.ToString(), Address, Length, string.Join(",", OpValue == null ? new List<int>() : OpValue));
        }
    }
}
