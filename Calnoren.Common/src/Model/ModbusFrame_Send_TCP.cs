/*
 * Wraps a request body in a Modbus TCP frame: a 2-byte header id, the 2-byte ModbusFlag, a 2-byte
 * length, the unit id byte and the body. Head, UnitNum, Length and BodyFrame rebuild Frame when
 * they change. SetFrame writes Length itself, so a value set from outside is replaced on the next
 * rebuild. A second constructor derives the Modbus order from a PLC item's register code and the
 * read or write direction.
 */
using System.Collections.Generic;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class ModbusFrame_Send_TCP : IModbusFrame_TCP
    {
        /// <summary>
        /// 标头区
        /// </summary>
        public int Head
        {
            get { return head; }
            set
            {
                if (head != value)
                {
                    head = value;
                    SetFrame();
                }
            }
        }
        /// <summary>
        /// Modbus协议区
        /// </summary>
        public byte[] ModbusFlag { get; set; } = new byte[2];
        /// <summary>
        /// 返回长度
        /// </summary>
        public int Length 
        {
            get { return length; }
            set
            {
                if (length != value)
                {
                    length = value;
                    SetFrame();
                }
            }
        }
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
        /// 分析时的错误内容
        /// </summary>
        public string Error { get; set; } = "";

        private int head = 0;
        private int length = 0;
        private int unitNum = 1;
        private IModbusDataFrame bodyFrame = null;

        //构造函数 SET机用
        public ModbusFrame_Send_TCP() { }

        /// <summary>
        /// _headId comes before _unitNum here, while the PLC item constructor takes them in the
        /// opposite order.
        /// </summary>
        public ModbusFrame_Send_TCP(ModbusOrder _order, int _address, int _length, List<int> valueList, int _headId = 1, int _unitNum = 1)
        {
            Head = _headId;
            UnitNum = _unitNum;
            BodyFrame = new ModbusDataFrame_Send(_order, _address, _length, valueList);
        }

        //构造函数 PLC项使用
        public ModbusFrame_Send_TCP(PLCItem item, EnumHelper.PLCOpType opType, int _unitNum = 1, int _headId = 1)
        {
            //初始化Body体
            ModbusOrder _order = ModbusOrder.Read_Coil;
            // Read_Coil is the starting order and stays when no case matches, as for register code
            // "3" on a write or any unlisted code.
            if (opType == EnumHelper.PLCOpType.Read)
            {
                switch (item.RegisterCode)
                {
                    case "0": _order = ModbusOrder.Read_Coil; break;
                    case "1": _order = ModbusOrder.Read_Input; break;
                    case "3": _order = ModbusOrder.Read_InputRegister; break;
                    case "4": _order = ModbusOrder.Read_HoldingRegister; break;
                    default: break;
                }
            }
            else
            {
                switch (item.RegisterCode)
                {
                    case "0":
                    // Codes "0" and "1" both map to output writes. An ItemLength of 1 or less,
                    // zero included, picks the single form, and longer items pick the multiple
                    // form.
                    case "1": if (item.ItemLength <= 1) _order = ModbusOrder.Write_SingleOutput; else _order = ModbusOrder.Write_MultipleOutputs; break;
                    case "4": if (item.ItemLength <= 1) _order = ModbusOrder.Write_SingleRegister; else _order = ModbusOrder.Write_MultipleRegister; break;
                    default: break;
                }
            }
            // Head and UnitNum are set first, and their rebuilds return early because no body
            // exists yet. The BodyFrame assignment then builds the frame.
            Head = _headId;
            UnitNum = _unitNum;
            BodyFrame = new ModbusDataFrame_Send(_order, item.Address, item.ItemLength, item.ItemValues);
        }

        public void SetFrame()
        {
            if (BodyFrame == null || BodyFrame.Frame == null || BodyFrame.Frame.Length == 0) return;

            List<byte> list = new List<byte>();
            list.AddRange(StaticHelper.IntToBytes(Head, 2));         //标头区域
            list.AddRange(ModbusFlag);                               //Modbus标志区
            // Placeholder for the length, patched at indexes 4 and 5 once the body size is known.
            list.AddRange(new byte[] { 0x00, 0x00, });               //保留区域
            list.AddRange(StaticHelper.IntToBytes(UnitNum, 1));      //通信硬件ID
            list.AddRange(BodyFrame.Frame);                          //数据区

            // Length counts the unit id plus the body: a 5-byte body gives 6 and a 12-byte frame.
            // Setting Length here runs SetFrame once more through the setter when the value
            // changed. That inner call computes the same length, so the recursion stops there, and
            // this call then finishes and assigns Frame again.
            Length = (BodyFrame.Frame.Length + 1);
            var _length = StaticHelper.IntToBytes(Length, 2);
            list[4] = _length[0];
            list[5] = _length[1];

            Frame = list.ToArray();
        }


        public string GetFrameString()
        {
            var fm = string.Format("Send\t{0}\r\n", string.Join(" ", System.Array.ConvertAll(Frame, b => b.ToString("X2"))));
            fm += string.Format("{0}\r\n", BodyFrame?.GetFrameString());
            return fm;
        }
    }
}
