/*
 * Defines camera setting enums for trigger mode, image trigger source, interface type and trigger
 * source, each value labelled through a ResDescription or Description attribute.
 */
using Calnoren.Common.Model;
using System;
using System.ComponentModel;

namespace Calnoren.Device.InsCamera;
/// <summary>
/// 触发模式类型
/// </summary>
[Flags]
public enum TriggerMode
{
    /// <summary>
    /// Values are bit masks: 3 is 1|2, 7 is 1|2|4 and 63 sets the six low bits, so 7 and 63 both
    /// contain BacklightOnly (4).
    /// </summary>
    [ResDescription("关闭")]
    SimultaneousDualBrightness = 1,
    [ResDescription("两路频闪")]
    SeparateTimedFlashingBrightness = 3,
    [ResDescription("三路频闪")]
    TripleIndependentBrightness = 7,
    [ResDescription("背光模式")]
    BacklightOnly = 4,
    [ResDescription("六路频闪")]
    AlternativeBrightnessImagingSixBrightness = 63
}
/// <summary>
/// 图像触发源
/// </summary>
[Flags]
public enum ImageTriggerSource
{
    /// <summary>
    /// No values are given, so these are 0, 1 and 2; Internal_Clock is the zero value and the
    /// default of an unset field.
    /// </summary>
    [ResDescription("内部时钟触发")]
    Internal_Clock,
    [ResDescription("外部IO触发")]
    External_IO,
    [ResDescription("外部编码器触发")]
    External_Encoder,
} 
/// <summary>
/// Gige and CameraLink occupy separate bits 1 and 2.
/// </summary>
[Flags]
public enum InsCameraType
{   /// <summary>
    /// 千兆网相机
    /// </summary> 
    [Description("Gige")]
    Gige = 1,
    /// <summary>
    /// CameraLink相机
    /// </summary> 
    [Description("CameraLink")]
    CameraLink = 2,
}
/// <summary>
/// 相机工作模式
/// 软件触发/外部IO触发
/// </summary>
[Flags]
public enum InsTriggerSource
{
    /// <summary>
    /// 硬件触发
    /// </summary> 
    [Description("硬件触发")]
    Line1 = 1,
    /// <summary>
    /// 软件触发
    /// </summary> 
    [Description("软件触发")]
    Software = 4, 
}
