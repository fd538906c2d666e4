/*
 * Serial-port device that opens and closes a port from its Modbus ASCII initial configuration and
 * builds Modbus ASCII request frames as byte arrays. Init must run before Start or Stop, because
 * both use the port it creates. Helper failures during Start and Stop become warning-level
 * ProcessExceptions. WriteSingle and WriteCoil fill a 17-byte frame and call GetLrc over the hex
 * text between the colon and the checksum; they return the frame without sending it.
 */
using Calnoren.Common.Helper;
using System;
using System.IO.Ports;
using System.Text;

namespace Calnoren.Common.Base
{

    [Device("ModbusASCIIComm", "ModbusASCII通信基类", EnumHelper.DeviceAttributeType.Device)]
    public class ModbusASCIICommBase : DeviceBase
    {
        /// <summary>
        /// Init requires InitialConfig to be a ModbusASCIIInitialConfigBase; for any other
        /// configuration type this is null.
        /// </summary>
        public ModbusASCIIInitialConfigBase IConfig => InitialConfig as ModbusASCIIInitialConfigBase;

        protected override void Init()
        {
            // The port is built only once, so later calls keep the existing port and its settings
            // even if the configuration has changed.
            if (sp == null)
            {
                sp = new SerialPort(IConfig.Port);
                // BaudRate is stored as text, so a non-numeric value throws FormatException here.
                sp.BaudRate = int.Parse(IConfig.BaudRate);
                sp.Parity = IConfig.Parity;
                sp.DataBits = IConfig.DataBits;
                // 不判断会有bug
                if (IConfig.StopBits != StopBits.None)
                {
                    // SerialPort rejects StopBits.None, so the configured default None leaves the
                    // port's own stop-bit setting in place.
                    sp.StopBits = IConfig.StopBits;
                }
            }
        }

        protected override void Pause()
        {
            //无暂停功能
        }

        protected override void Resume()
        {
            //无恢复功能
        }

        protected override void Start()
        {
            string msg = "";
            // The port is passed by ref, so the helper may replace the instance that sp refers to.
            if (!SerialPortHelper.StartPort(ref sp, out msg, 100))
            {
                throw new ProcessException($"{Name}{sp.PortName}开启失败,{msg}", null, ExceptionLevel.Warning);
            }
        }

        protected override void Stop()
        {
            string msg;
            if (!SerialPortHelper.ClosePort(sp.PortName, out msg))
            {
                throw new ProcessException(Name + sp.PortName + "关闭失败," + msg, null, ExceptionLevel.Warning);
            }
        }

        #region 功能函数

        public SerialPort sp = null;

        /// <summary>
        /// 写单个寄存器
        /// </summary>
        /// <param name="SlaveAddress">从站地址，16进制</param>
        /// <param name="adr">寄存器地址，10进制。内部会转换为16进制</param>
        /// <param name="data">寄存器数据，10进制。内部会转换为16进制</param>
        /// <param name="start">校验开始位置</param>
        /// <param name="len">校验长度，0是默认，到报文末尾减去CRC长度</param>
        /// <returns></returns>
        public byte[] WriteSingle(string SlaveAddress, string adr, string data, int start = 1, int len = 0)
        {
            // Frame layout for function 06: index 0 is ':', 1-2 the slave address, 3-4 the
            // function, 5-8 the register, 9-12 the value, 13-14 the LRC, and 15-16 CR LF.
            byte[] sendBuffer = new byte[17];
            sendBuffer[0] = (byte)':';

            // Only the first two characters are copied, so the address must be given as at most
            // two hex digits.
            SlaveAddress = SlaveAddress.PadLeft(2, '0');
            byte[] A = Encoding.ASCII.GetBytes(SlaveAddress);
            Array.Copy(A, 0, sendBuffer, 1, 2);

            sendBuffer[3] = Encoding.ASCII.GetBytes("0")[0];
            sendBuffer[4] = Encoding.ASCII.GetBytes("6")[0];
            // Decimal text becomes four hex digits, so "100" becomes 0064.
            var buf = Encoding.ASCII.GetBytes(int.Parse(adr).ToString("X4"));
            Array.Copy(buf, 0, sendBuffer, 5, 4);

            var datas = Encoding.ASCII.GetBytes(int.Parse(data).ToString("X4"));
            Array.Copy(datas, 0, sendBuffer, 9, 4);

            // With the defaults, slave 01, register 1 and value 10 give the bytes 01 06 00 01 00
            // 0A. Their sum is 0x12, so the LRC is 0xEE, written as EE.
            string lrc = GetLrc(sendBuffer, start, len).ToString("X2");
            byte[] c = Encoding.ASCII.GetBytes(lrc);
            sendBuffer[13] = c[0];
            sendBuffer[14] = c[1];
            sendBuffer[15] = 0x0D;
            sendBuffer[16] = 0x0A;
            return sendBuffer;
        }

        /// <summary>
        /// 写单个线圈
        /// </summary>
        /// <param name="SlaveAddress">从站地址，16进制</param>
        /// <param name="data">线圈写入数据，0000 FF00</param>
        /// <returns></returns>
        public byte[] WriteCoil(string SlaveAddress, string data, int start = 1, int len = 0)
        {
            byte[] sendBuffer = new byte[17];
            sendBuffer[0] = (byte)':';

            SlaveAddress = SlaveAddress.PadLeft(2, '0');
            byte[] A = Encoding.ASCII.GetBytes(SlaveAddress);
            Array.Copy(A, 0, sendBuffer, 1, 2);

            // Function 05 and coil address 0000 are fixed, so only coil 0 can be addressed.
            string adr = "050000";
            var b = Encoding.ASCII.GetBytes(adr);
            Array.Copy(b, 0, sendBuffer, 3, 6);

            // Unlike WriteSingle, the data is copied as given, so it must already be hex text such
            // as FF00 or 0000.
            data = data.PadLeft(4, '0');
            var datas = Encoding.ASCII.GetBytes(data);
            Array.Copy(datas, 0, sendBuffer, 9, 4);

            string lrc = GetLrc(sendBuffer, start, len).ToString("X2");
            byte[] c = Encoding.ASCII.GetBytes(lrc);
            sendBuffer[13] = c[0];
            sendBuffer[14] = c[1];
            sendBuffer[15] = 0x0D;
            sendBuffer[16] = 0x0A;
            return sendBuffer;
        }

        /// <summary>
        /// 获取LRC校验值
        /// </summary>
        /// <param name="buffer">缓存</param>
        /// <param name="start">起始下标</param>
        /// <param name="len">要校验的长度</param>
        /// <returns></returns>
        public byte GetLrc(byte[] buffer, int start = 1, int len = 0)
        {
            // Empty input, a negative start or a range that runs past the buffer returns 0 instead
            // of throwing.
            if (buffer == null || buffer.Length == 0) return 0;
            if (start < 0) return 0;
            // With len 0, the check runs from start up to the LRC and CR LF, which fits the 17-byte
            // frames above.
            if (len == 0) len = buffer.Length - start - 2 - 2;//去除起始位置和逻辑校验
            int end = start + len;
            if (end > buffer.Length)
                return 0;

            byte lrc = 0;
            //从起始位置开始 到校验值低位
            for (int i = start; i < end; i += 2)
            {
                byte[] b = new byte[2] { buffer[i], buffer[i + 1] };
                int c = Convert.ToInt32("0x" + Encoding.ASCII.GetString(b), 16);
                lrc += (byte)c;
            }
            // This is the two's complement of the byte sum, wrapping at 256, so the sum plus the
            // LRC is 0 modulo 256.
            lrc = (byte)(~lrc + 1);//反码 

            return lrc;
        }

        #endregion
    }
}
