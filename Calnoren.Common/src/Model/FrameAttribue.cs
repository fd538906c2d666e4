/*
 * Builds and parses Modbus request and reply bodies for a single function code, starting at the
 * function code byte. Each instance fixes the function code and three flags: read or write, single
 * or multiple, and coil or register. GetSendFrame uses the flags to choose the request layout.
 * AnalyzeReceiveFrame uses the same flags to decode the matching reply, so one instance should be
 * used for both directions of the same operation.
 */
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// Modbus数据帧基础属性类
    /// </summary>
    public class FrameAttribue : Attribute
    {
        /// <summary>
        /// 功能码
        /// </summary>
        public byte Code { get; set; }

        /// <summary>
        /// 标记是读还也写
        /// </summary>
        public bool IsRead { get; set; }

        /// <summary>
        /// 标记是否是单个还是批量
        /// </summary>
        public bool IsMultiple { get; set; }

        /// <summary>
        /// 标记是否是0系振奋能码
        /// </summary>
        public bool IsCoil { get; set; }

        /// <summary>
        /// isRead comes last and defaults to true, so a call that passes only code, coil and
        /// multiple flags builds a read attribute.
        /// </summary>
        public FrameAttribue(byte code, bool isCoil, bool isMultiple, bool isRead = true)
        {
            Code = code;
            IsRead = isRead;
            IsMultiple = isMultiple;
            IsCoil = isCoil;
        }

        /// <summary>
        /// 转为暂用发送帧 modbus帧格式
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="length">长度</param>
        /// <param name="valueList">写入值</param>
        /// <returns></returns>
        public byte[] GetSendFrame(int address, int length, List<int> valueList)
        {
            // Every request begins with the function code and then the two-byte start address. For
            // reads the next two bytes are the quantity, and valueList is not used.
            List<byte> dataList = new List<byte>() { Code };
            dataList.AddRange(StaticHelper.IntToBytes(address, 2));
            if (IsRead)
            {
                dataList.AddRange(StaticHelper.IntToBytes(length,2));
            }
            else
            {
                // Writes need at least one entry in valueList. An empty list throws in the
                // single-write branches, and this method does not catch the exception.
                if (!IsMultiple)
                {
                    if (IsCoil)
                    {
                        // A single coil is sent as FF 00 only when the first value is exactly 1.
                        // Any other value, such as 2 or -1, sends 00 00.
                        dataList.AddRange(valueList[0] == 1 ? new byte[] { 0xFF, 0x00 } : new byte[] { 0x00, 0x00 });
                    }
                    else
                    {
                        dataList.AddRange(StaticHelper.IntToBytes(valueList[0], 2));
                    }
                }
                else
                {
                    // A multiple write carries the item count, then a one-byte byte count, then
                    // the packed values.
                    dataList.AddRange(StaticHelper.IntToBytes(valueList.Count, 2));
                    if (IsCoil) //线圈功能码比较特殊，需要按照8的倍数压缩成字节发送。
                    {
                        // The byte count rounds up. For 10 coils, 10/8 = 1 with remainder 2, so 2
                        // bytes are sent.
                        int dataLength = valueList.Count / 8;
                        int remainder = valueList.Count % 8;
                        if (remainder > 0)
                        {
                            dataLength++;
                        }
                        dataList.AddRange(StaticHelper.IntToBytes(dataLength,1));
                        for (int i = 0; i < dataLength; i++)
                        {
                            string dataStr = "";
                            // Each bit is prepended to the string, so item i*8 lands in the least
                            // significant bit. Values 1,0,1 give 00000101, which is the byte 5.
                            // Positions past the end of the list pad with 0. Values must be 0 or
                            // 1, or the string is not binary and Convert.ToInt16 throws.
                            for (int j = 0; j < 8; j++)
                            {
                                int index = j + i * 8;
                                if (valueList.Count > index)
                                {
                                    dataStr = valueList[index] + dataStr;
                                }
                                else
                                {
                                    dataStr = "0" + dataStr;
                                }
                            }
                            dataList.Add((byte)Convert.ToInt16(dataStr, 2));
                        }
                    }
                    else
                    {
                        // Registers take two bytes each, so the byte count is twice the number of
                        // values. Three values give 6.
                        dataList.Add((byte)(valueList.Count*2));
                        valueList.ForEach(u =>
                        {
                            dataList.AddRange(StaticHelper.IntToBytes(u,2));
                        });
                    }
                }
            }
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析数据返回操作数，操作地址和操作长度
        /// </summary>
        /// <param name="data">需解析的数据</param>
        /// <param name="opValue">操作数数值，长度不为0 则返回正确</param>
        /// <param name="address">操作地址，若小于0表示错误</param>
        /// <param name="length">操作长度，若小于2表示错误 </param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public bool AnalyzeReceiveFrame(byte[] data, out List<int> opValue, out int address, out int length, out string error)
        {
            // Outputs are reset first, so a false return still sets every out parameter. Any
            // exception, such as an index past the end of data, is caught below and returns false
            // with its message in error.
            opValue = new List<int>();
            address = -1;
            length = 0;
            error = "";
            try
            {
                if(IsRead)
                {
                    if(IsCoil)
                    {
                        // For read replies data[1] is the byte count. For coils each byte expands
                        // into 8 values, lowest bit first, so length counts bytes, not coils. A
                        // reply for 10 coils yields 16 values, padding bits included.
                        length = data[1];
                        for(int i = 0;i<length;i++)
                        {
                            int index = i + 2;
                            // A reply shorter than its own byte count returns false with an empty
                            // error and keeps the values already decoded.
                            if(index>=data.Length)
                            {
                                return false;
                            }
                            int cache = data[index];
                            for (int j = 0; j < 8; j++)
                            {
                                opValue.Add((cache >> j) & 1);
                            }
                        }
                    }
                    else
                    {
                        // For registers the byte count is halved into a register count. For
                        // example, 6 bytes give 3 values read from offsets 2, 4 and 6. An odd
                        // count drops the last byte.
                        length = data[1] / 2;
                        for (int i = 0; i < length; i++)
                        {
                            byte[] cache = new byte[2];
                            Array.Copy(data, i * 2 + 2, cache, 0, 2);
                            opValue.Add(StaticHelper.BytesToInt(cache, true));
                        }
                    }
                }
                else
                {
                    // Write echoes need at least five bytes: the function code, two address bytes,
                    // and two bytes holding either the written quantity or the single written
                    // value.
                    if(data.Length<5)
                    {
                        return false;
                    }
                    byte[] cache = new byte[2];
                    Array.Copy(data, 1, cache, 0, 2);
                    address = StaticHelper.BytesToInt(cache, true);
                    // Multiple writes report the quantity in length and leave opValue empty.
                    // Single writes put the echoed value in opValue and leave length at 0.
                    if(IsMultiple)
                    {
                        byte[] cache1 = new byte[2];
                        Array.Copy(data, 3, cache1, 0, 2);
                        length = StaticHelper.BytesToInt(cache1, true);
                    }
                    else
                    {
                        byte[] cache1 = new byte[2];
                        Array.Copy(data, 3, cache1, 0, 2);
                        opValue.Add(StaticHelper.BytesToInt(cache1, true));
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                error = ExceptionHelper.GetExceptionMessage(ex);
                return false;
            }
        }
    }
}
