/*
 * Splits a received Modbus TCP frame into its header fields and the body, which
 * ModbusDataFrame_Receive parses. Any failure text is kept in Error.
 */
using System;
using System.Linq;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class ModbusFrame_Receive_TCP:IModbusFrame_TCP
    {
        /// <summary>
        /// 整个数据帧
        /// </summary>
        public byte[] Frame { get; set; }
        /// <summary>
        /// 标头区
        /// </summary>
        public int Head { get; set; }
        /// <summary>
        /// Modbus协议区
        /// </summary>
        public byte[] ModbusFlag { get; set; } = new byte[2];
        public int Length { get; set; }
        public int UnitNum { get; set; }
        /// <summary>
        /// 数据区
        /// </summary>
        public IModbusDataFrame BodyFrame { get; set; }

        public string Error { get; set; } = "";
        public ModbusFrame_Receive_TCP() { Error = ""; }
        public ModbusFrame_Receive_TCP(byte[] datas)
        {
            Error = "";
            Frame = datas;
            if (!AnalyzeFrame(out string error)) Error = error;
        }
        public bool AnalyzeFrame(out string error)
        {
            byte[] headBytes = new byte[2];
            // Bytes 0-1 are the header id, bytes 2-3 are skipped, bytes 4-5 are the length and
            // byte 6 is the unit id. The body starts at byte 7.
            Array.Copy(Frame, 0, headBytes, 0, 2);
            Head = StaticHelper.BytesToInt(headBytes, true);

            byte[] lengthBytes = new byte[2];
            Array.Copy(Frame, 4, lengthBytes, 0, 2);
            Length = StaticHelper.BytesToInt(lengthBytes, true);

            UnitNum = Frame[6];
            // The body is everything from byte 7 on, whatever Length says. Frame needs at least 8
            // bytes: with fewer, the copies or the body's first-byte read throw out of the
            // constructor, because nothing here catches them.
            BodyFrame = new ModbusDataFrame_Receive(Frame.Skip(7).ToArray());
            error = BodyFrame.Error;
            return string.IsNullOrWhiteSpace(error);
        }

        public string GetFrameString()
        {
            var fm = string.Format("Rec\t{0}\r\n", string.Join(" ", System.Array.ConvertAll(Frame, b => b.ToString("X2"))));
            fm += string.Format("{0}\r\n", BodyFrame?.GetFrameString());
            return fm;
        }
    }
}
