/*
 * Lists the trigger sources and interface types offered for IKAP cameras; each trigger source
 * carries a resource description for display.
 */
using Calnoren.Common.Model;

namespace Calnoren.Device.IKAPCamera
{
    /// <summary>
    /// 触发源，成员名作为相机TriggerSource特征值下发
    /// </summary>
    public enum IKAPTriggerSource
    {
        [ResDescription("软触发")]
        Software,
        [ResDescription("Line3硬触发")]
        Line3,
    }

    /// <summary>
    /// 相机接口类型
    /// </summary>
    public enum IKapCameraInterface
    {
        Gige,
        CXP,
        CameraLink,
    }
}
