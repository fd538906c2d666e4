namespace Calnoren.Common.Helper
{
    /// <summary>
    /// CRC校验
    /// </summary>
    public static class CRCHelper
    {
        /// <summary>
        /// CRC-16/MODBUS (reflected polynomial 0xA001, initial value 0xFFFF) over the first len
        /// bytes, low byte first as Modbus RTU sends it. Example: 01 03 00 00 00 01 gives 84 0A.
        /// </summary>
        public static byte[] Crc16InBytes(byte[] data, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
