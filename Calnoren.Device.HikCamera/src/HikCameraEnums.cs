namespace Calnoren.Device.HikCamera;

/// <summary>
/// 海康相机连接类型
/// </summary>
public enum HikCameraType
{
    Gige,
    USB,
    GenTL,
}

/// <summary>
/// 触发源，数值即相机 TriggerSource 枚举值（驱动强转为 uint 下发）
/// </summary>
public enum TriggerSource
{
    Line0 = 0,
    Line1 = 1,
    Line2 = 2,
    Line3 = 3,
    Software = 7,
}
