/*
 * Empty operation config registered under the ModbusASCIIComm device key.
 */
using Calnoren.Common.Helper;

namespace Calnoren.Common.Base
{
    [Device("ModbusASCIIComm", "ModbusASCII操作配置基类", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class ModbusASCIIOperationConfigBase : OperationConfigBase
    {
    }
}
