/*
 * Splits a received Modbus RTU frame into unit id, body and the two trailing CRC bytes, and passes
 * the body to ModbusDataFrame_Receive. The constructor keeps any failure text in Error.
 */
using System;
using System.Linq;

namespace Calnoren.Common.Model
{
    public class ModbusFrame_Receive_RTU : IModbusFrame_RTU
    {
        /// <summary>
        /// 整个数据帧
        /// </summary>
        public byte[] Frame { get; set; }
        /// <summary>
        /// Modbus协议区
        /// </summary>
        public byte[] ModbusFlag { get; set; } = new byte[2];
        public int UnitNum { get; set; }
        /// <summary>
        /// CRC2位
        /// </summary>
        public byte[] CRCBytes { get; set; }
        /// <summary>
        /// 数据区
        /// </summary>
        public IModbusDataFrame BodyFrame { get; set; }

        public string Error { get; set; } = "";

        public ModbusFrame_Receive_RTU() { Error = ""; }
        public ModbusFrame_Receive_RTU(byte[] datas)
        {
            Error = "";
            Frame = datas;
            if (!AnalyzeFrame(out string error)) Error = error;
        }
        public bool AnalyzeFrame(out string error)
        {
            try
            {
                UnitNum = Frame[0];
                // Example: in an 8-byte frame, byte 0 is the unit id, bytes 1 to 5 go to the body,
                // and bytes 6 and 7 are stored as CRCBytes.
                CRCBytes = Frame.Skip(Frame.Length - 2).ToArray();
                BodyFrame = new ModbusDataFrame_Receive(Frame.Skip(1).Take(Frame.Length - 1 - 2).ToArray());
                error = BodyFrame.Error;
                return string.IsNullOrWhiteSpace(error);
            }
            catch (Exception ex)
            {
                // Any exception, such as one from a frame too short to index, is turned into error
                // text instead of escaping.
                error = Common.Helper.ExceptionHelper.GetExceptionMessage(ex);
                return false;
            }
        }
        public string GetFrameString()
        {
            // Frame must be set, because Array.ConvertAll throws on null.
            var fm = string.Format("Rec\t{0}\r\n", string.Join(" ", System.Array.ConvertAll(Frame, b => b.ToString("X2"))));
            fm += string.Format("{0}\r\n", BodyFrame?.GetFrameString());
            return fm;
        }
    }
}
