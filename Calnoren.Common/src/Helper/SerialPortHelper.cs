/*
 * Shares SerialPort objects by port name across callers and serializes access to each port.
 * StartPort registers the first SerialPort seen for a name, creates that name's lock and read-wait
 * entry and hooks DataReceived. It then opens the port and hands the registered instance back
 * through the ref parameter. Write, ReadExisting, WriteAndRead and the DataReceived handler all
 * take the same per-port lock, so one request/response exchange cannot interleave with another or
 * with unsolicited data handling. Those methods index the lock dictionary by port name directly,
 * so StartPort must have run for that name first.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 多串口同时操作
    /// </summary>
    public static class SerialPortHelper
    {
        /// <summary>
        /// 所有在使用的串口
        /// </summary>
        public static List<SerialPort> UsingPorts { get; set; } = new List<SerialPort>();

        //串口打开锁
        static object _spLock = new object();

        /// <summary>
        /// 各个串口的锁
        /// </summary>
        static Dictionary<string, object> _opLock = new Dictionary<string, object>();

        /// <summary>
        /// 各个串口的反馈等待时间
        /// </summary>
        static Dictionary<string, int> _spReadWaitTime = new Dictionary<string, int>();

        /// <summary>
        /// 收到灯手册通讯返回
        /// </summary>
        public static event Action<SerialPort, string> OnSerialPortDataReceived;

        /// <summary>
        /// Returns true once the registered port is open; any exception gives false with the
        /// message in errorMsg. readWaitTime is stored only when the name is first registered, so
        /// later calls with another value do not change it.
        /// </summary>
        public static bool StartPort(ref SerialPort port, out string errorMsg, int readWaitTime = 100)
        {
            errorMsg = "";
            try
            {
                lock (_spLock)
                {
                    //取出串口
                    var portName = port.PortName;
                    // Ports are matched by name, so another SerialPort object with an already
                    // registered name is set aside in favour of the first one.
                    var usingPort = UsingPorts.FirstOrDefault(u => u.PortName == portName);
                    if (usingPort == null)
                    {
                        usingPort = port;
                        // Removing before adding keeps the handler from being attached twice when
                        // the same object was hooked before.
                        usingPort.DataReceived -= UsingPort_DataReceived;
                        usingPort.DataReceived += UsingPort_DataReceived;
                        UsingPorts.Add(usingPort);
                        // Indexed assignment overwrites any entry left for the name, for example
                        // after ClosePort dropped the port but kept its lock and wait time.
                        _opLock[portName] = new object();
                        _spReadWaitTime[portName] = readWaitTime;
                    }
                    if (!usingPort.IsOpen)
                    {
                        usingPort.Open();
                    }
                    // Callers must use the returned instance, because the SerialPort they passed
                    // in may not be the one that gets opened.
                    port = usingPort;
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            return false;
        }

        private static void UsingPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (sender is SerialPort port)
            {
                //当串口有反馈产生时，异步处理。防止影响到串口同步操作
                //读取串口数据
                lock (_opLock[port.PortName])
                {
                    if (_spReadWaitTime.ContainsKey(port.PortName))
                    {
                        // Waiting the per-port time before reading lets more of a reply reach the
                        // buffer, so it is delivered as one string. Example: with 100 ms, bytes
                        // that arrive within that pause come out in a single event.
                        System.Threading.Thread.Sleep(_spReadWaitTime[port.PortName]);
                    }
                    var recStr = port.ReadExisting();
                    if (!string.IsNullOrWhiteSpace(recStr))
                    {
                        // Subscribers run on the serial event thread while the port lock is still
                        // held.
                        OnSerialPortDataReceived?.Invoke(port, recStr);
                    }
                    // Logged even when nothing was read, in which case the logged reply is empty.
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, port.PortName + "反馈完成，反馈信息" + recStr);
                }
            }
        }

        /// <summary>
        /// Returns true also when the name is unknown or the port is already closed; only an
        /// exception gives false. The per-port lock and wait time stay in their dictionaries.
        /// </summary>
        public static bool ClosePort(string portName, out string errorMsg)
        {
            errorMsg = "";

            try
            {
                lock (_spLock)
                {
                    var port = UsingPorts.FirstOrDefault(u => u.PortName == portName);
                    if (port != null && port.IsOpen)
                    {
                        port.DataReceived -= UsingPort_DataReceived;
                        port.Close();
                        // Dropping the name lets a later StartPort register whatever SerialPort it
                        // is given for this name.
                        UsingPorts.RemoveAll(u => u.PortName == portName);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 向串口写入数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool Write(SerialPort port, byte[] data, out string error)
        {
            error = "";
            try
            {
                // The lock lookup is inside the try, so an unregistered port name also ends as
                // false with a message.
                lock (_opLock[port.PortName])
                {
                    port.Write(data, 0, data.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = ex.GetExceptionMessage();
                return false;
            }
        }
        /// <summary>
        /// 串口发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool Write(SerialPort port, string data, out string error)
        {
            error = "";
            try
            {
                lock (_opLock[port.PortName])
                {
                    port.Write(data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = ex.GetExceptionMessage();
                return false;
            }
        }

        /// <summary>
        /// 串口读取缓存区数据
        /// </summary>
        /// <returns></returns>
        public static string ReadExisting(SerialPort port)
        {
            try
            {
                // Any failure, including an unregistered name, returns an empty string, the same
                // as an empty buffer.
                lock (_opLock[port.PortName])
                {
                    return port.ReadExisting();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// Writes the bytes, waits readWaitTime ms, then calls Read once into a 2048-byte buffer,
        /// which returns what is available at that moment, up to 2048 bytes. The result and any
        /// error are logged.
        /// </summary>
        public static bool WriteAndRead(SerialPort port, byte[] data, int readWaitTime, out byte[] readBuffer, out string message, bool recRequired = true)
        {
            message = "";
            readBuffer = new byte[0];
            // The lock is taken outside the try, so a port name never registered through StartPort
            // throws to the caller instead of returning false.
            lock (_opLock[port.PortName])
            {
                try
                {
                    port.Write(data, 0, data.Length);
                    if (readWaitTime > 0)
                    {
                        System.Threading.Thread.Sleep(readWaitTime);
                    }
                    // With recRequired false the method returns true after the write and wait,
                    // with an empty readBuffer.
                    if (recRequired)
                    {
                        readBuffer = new byte[2048];
                        var length = port.Read(readBuffer, 0, readBuffer.Length);
                        if (length == 0)
                        {
                            readBuffer = new byte[0];
                            message = "返回空数据";
                            return false;
                        }
                        // Example: 5 bytes read gives a 5-element array cut from the 2048-byte
                        // buffer.
                        readBuffer = readBuffer.Take(length).ToArray();
                    }
                    // Both directions are logged as space-separated two-digit hex, for example
                    // bytes 0x01 and 0x03 as "01 03".
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{port.PortName}写入{string.Join(" ", data.Select(u => u.ToString("X2")))}，" +
                        $"反馈{(readBuffer.Length == 0 ? "" : string.Join(" ", readBuffer.Select(u => u.ToString("X2"))))}");
                    return true;
                }
                catch (Exception ex)
                {
                    message = ex.GetExceptionMessage();
                    return false;
                }
                finally
                {
                    // message is set only on the empty-reply and exception paths, so only those
                    // are logged as exceptions; a success leaves it blank.
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, port.PortName + "读写时异常，" + message);
                    }
                }
            }
        }


        /// <summary>
        /// 串口写入ASCII字符并读取返回ASCII字符
        /// </summary>
        /// <param name="port"></param>
        /// <param name="asciiStr"></param>
        /// <param name="readWaitTime"></param>
        /// <param name="recStr"></param>
        /// <param name="message"></param>
        /// <param name="recRequired"></param>
        /// <returns></returns>
        public static bool WriteAndRead(SerialPort port, string asciiStr, int readWaitTime, out string recStr, out string message, bool recRequired = true)
        {
            message = "";
            recStr = "";
            lock (_opLock[port.PortName])
            {
                try
                {
                    port.Write(asciiStr);
                    if (readWaitTime > 0)
                    {
                        System.Threading.Thread.Sleep(readWaitTime);
                    }
                    if (recRequired)
                    {
                        // Unlike the byte version, this reads whatever is buffered without waiting
                        // for more, and a whitespace-only reply counts as empty.
                        recStr = port.ReadExisting();
                        if (string.IsNullOrWhiteSpace(recStr))
                        {
                            message = "返回空数据";
                            return false;
                        }
                    }
                    CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Assist, $"{port.PortName}写入{asciiStr}，反馈{recStr}");
                    return true;
                }
                catch (Exception ex)
                {
                    message = ex.GetExceptionMessage();
                    return false;
                }
                finally
                {
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Exception, port.PortName + "读写时异常，" + message);
                    }
                }
            }
        }
    }
}
