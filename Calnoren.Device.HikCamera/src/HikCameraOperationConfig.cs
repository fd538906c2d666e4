/*
 * Registers the Hik camera's operation settings, adding nothing to the base camera operation
 * configuration.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;

namespace Calnoren.Device.HikCamera;

/// <summary>
/// 操控参数设置
/// </summary>
[Device("HikCamera", "海康相机", EnumHelper.DeviceAttributeType.OperationConfig)]
public class HikCameraOperationConfig : CameraOperationConfigBase
{
    public HikCameraOperationConfig()
    {
    }
}
