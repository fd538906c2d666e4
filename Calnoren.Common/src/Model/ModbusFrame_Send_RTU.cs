/*
 * Wraps a request body in a Modbus RTU frame: the unit id byte, the body bytes, then a CRC16 of
 * both. UnitNum and BodyFrame rebuild Frame when they change. Later edits inside the body frame
 * are not seen until SetFrame is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class ModbusFrame_Send_RTU : IModbusFrame_RTU
    {
        /// <summary>
        /// 通信硬件ID
        /// </summary>
        public int UnitNum
        {
            get { return unitNum; }
            set
            {
                if (unitNum != value)
                {
                    unitNum = value;
                    SetFrame();
                }
            }
        }
        /// <summary>
        /// modbus数据区
        /// </summary>
        public IModbusDataFrame BodyFrame
        {
            get { return bodyFrame; }
            set
            {
                if (bodyFrame != value)
                {
                    bodyFrame = value;
                    SetFrame();
                }
            }
        }
        /// <summary>
        /// 整个数据帧
        /// </summary>
        public byte[] Frame { get; set; }
        /// <summary>
        /// CRC2位
        /// </summary>
        public byte[] CRCBytes { get; set; } = null;

        /// <summary>
        /// 分析时的错误内容
        /// </summary>
        public string Error { get; set; } = "";

        private int unitNum = 1;
        private IModbusDataFrame bodyFrame = null;


        //构造函数 SET机用
        public ModbusFrame_Send_RTU() { }
        public ModbusFrame_Send_RTU(ModbusOrder _order, int _address, int _length, List<int> valueList, int _unitNum = 1)
        {
            // UnitNum is set first, and its rebuild returns early because no body exists yet. The
            // BodyFrame assignment then builds the frame once.
            UnitNum = _unitNum;
            BodyFrame = new ModbusDataFrame_Send(_order, _address, _length, valueList);
        }

        //设定发送帧
        public void SetFrame()
        {
            // Without body bytes, Frame and CRCBytes keep their previous values, which are null on
            // a new object.
            if (BodyFrame == null || BodyFrame.Frame == null || BodyFrame.Frame.Length == 0) return;

            List<byte> list = new List<byte>();
            list.AddRange(StaticHelper.IntToBytes(UnitNum, 1));      //通信硬件ID
            list.AddRange(BodyFrame.Frame);                          //数据区
            var main_data = list.ToArray();
            // The CRC covers the unit id and body together. For example, unit 1 and a 5-byte body
            // give a 6-byte CRC input and an 8-byte frame.
            CRCBytes = CRCHelper.Crc16InBytes(main_data, main_data.Length);
            list.AddRange(CRCBytes);

            Frame = list.ToArray();
        }

        public string GetFrameString()
        {
            // Frame must have been built, because ConvertAll throws on a null array.
            var fm = string.Format("Send\t{0}\r\n", string.Join(" ", System.Array.ConvertAll(Frame, b => b.ToString("X2"))));
            fm += string.Format("{0}\r\n", BodyFrame?.GetFrameString());
            return fm;
        }
    }
}
