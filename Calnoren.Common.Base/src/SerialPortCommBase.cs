/*
 * A serial-port device built on DeviceBase. Init creates the SerialPort from
 * SerialPortInitialConfig. Start opens the port through SerialPortHelper and subscribes to the
 * helper's static data-received event, and Stop closes the port and unsubscribes. That event is
 * shared by every port, so the handler forwards data only when the port name matches this device's
 * port, raising OnDataReceived with this device. RunWrap accepts a SerialPortOperationConfig and
 * writes its text as ASCII.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.IO.Ports;
using System.Text;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 串口通信基类
    /// </summary>
    [Device("SerialPortComm", "串口通信基类", EnumHelper.DeviceAttributeType.Device)]
    public class SerialPortCommBase : DeviceBase
    {
        private SerialPort sp = null;

        /// <summary>
        /// 串口数据监听事件
        /// </summary>
        public event Action<IDevice, string> OnDataReceived;

        /// <summary>
        /// 配置信息
        /// </summary>
        public SerialPortInitialConfig IConfig => InitialConfig as SerialPortInitialConfig;

        protected override void Init()
        {
            // The port is built only once, so later Init calls keep the existing object even if
            // the config has changed.
            if (sp == null)
            {
                sp = new SerialPort(IConfig.Port);
                // BaudRate is stored as text, so a non-numeric value makes int.Parse throw here.
                sp.BaudRate = int.Parse(IConfig.BaudRate);
                sp.Parity = IConfig.Parity;
                sp.DataBits = IConfig.DataBits;
                // StopBits.None is skipped because the SerialPort.StopBits setter rejects it, so
                // the port keeps its own default.
                if (IConfig.StopBits != System.IO.Ports.StopBits.None)
                {
                    sp.StopBits = IConfig.StopBits;
                }
            }
        }

        protected override void Pause()
        {
         
        }


        protected override void Resume()
        {
    
        }


        protected override void Start()
        {
            string error = default;
            //开启
            var res = SerialPortHelper.StartPort(ref sp, out error, IConfig.ReadWaitTime);
            if (!res)
            {
                throw new ProcessException($"{Name}{sp.PortName}开启失败,{error}",lvl:ExceptionLevel.Fatal);
            }

            // Removing the handler before adding it stops a repeated Start from subscribing twice.
            SerialPortHelper.OnSerialPortDataReceived -= SerialPortHelper_OnSerialPortDataReceived;
            SerialPortHelper.OnSerialPortDataReceived += SerialPortHelper_OnSerialPortDataReceived;
        }

        private void SerialPortHelper_OnSerialPortDataReceived(SerialPort serialPort, string data)
        {
            if (sp.PortName == serialPort.PortName)
                OnDataReceived?.Invoke(this, data);
        }


        protected override void Stop()
        {
            var res = SerialPortHelper.ClosePort(sp.PortName, out var error);
            if (!res)
            {
                throw new ProcessException($"{Name}{sp.PortName}关闭失败,{error}",lvl:ExceptionLevel.Fatal);
            }
            SerialPortHelper.OnSerialPortDataReceived -= SerialPortHelper_OnSerialPortDataReceived;
        }

        protected override ResponseMessage RunWrap(IOperationConfig opConfig)
        {
            var res = new ResponseMessage();
            // The response starts as NG with a type-mismatch message, and it is returned unchanged
            // when opConfig is not a SerialPortOperationConfig.
            res.Result = (int)EnumHelper.ReturnValue.NGVALUE;
            res.Message = "基础操作配置不是串口通信操作配置基类";

            var sp_config = opConfig as SerialPortOperationConfig;
            if(sp_config != null)
            {
                res.Result=WriteData(sp_config,out var message)==true?(int)EnumHelper.ReturnValue.OKVALUE:(int)EnumHelper.ReturnValue.NGVALUE;
                res.Message = message;
            }

            return res;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        public bool WriteData(SerialPortOperationConfig opConfig, out string message)
        {
            // Encoding.ASCII turns every non-ASCII character into '?', and a null WriteData makes
            // GetBytes throw.
            var buff = Encoding.ASCII.GetBytes(opConfig.WriteData);
            return SerialPortHelper.Write(sp, buff, out message);
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        public string ReadData()
        {
            return SerialPortHelper.ReadExisting(sp);
        }
    }
}
