/*
 * Registers the operation-time configuration for the InsCamera device key. It adds nothing to
 * CameraOperationConfigBase, so every operation setting comes from that base.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using OpenCvSharp;
using System.Drawing.Design;

namespace Calnoren.Device.InsCamera
{
    /// <summary>
    /// 苏映视相机操作配置接口
    /// </summary>
    [DeviceAttribute("InsCamera", "苏映视相机", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class InsCameraOperationConfig : CameraOperationConfigBase
    {
        /// <summary>
        /// Has no body; construction and defaults are left entirely to CameraOperationConfigBase.
        /// </summary>
        public InsCameraOperationConfig()
        {

        }
    }
}
