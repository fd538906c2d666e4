/*
 * Gives a string property a fixed drop-down of the serial port names present on the machine, read
 * afresh each time the values are requested.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace Calnoren.Common.Helper
{
    public class SerialPortConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var list = SerialPort.GetPortNames().ToList();
            // With no ports, a single placeholder entry is the only choice; otherwise a
            // placeholder is put first, ahead of the port names.
            if (list.Count == 0)
            {
                list.Add("当前无可用串口");
            }
            else
            {
                list.Insert(0, "未指定");
            }
            return new StandardValuesCollection(list);
        }
    }
}
