/*
 * Paddle operation configuration: adds no members to MLOperationConfigBase, only the
 * OperationConfig registration attribute.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System.Drawing.Design;

namespace Calnoren.Device.Paddle
{
    [DeviceAttribute("Paddle", "飞桨平台", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class PaddleOperationConfig : MLOperationConfigBase
    {
    }
}
