/*
 * Adds a chosen detection configuration Id to a defect display option. The display text is
 * prefixed with that detection's name, looked up across the ML devices in the process
 * configuration.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.ComponentModel;

namespace Calnoren.Common.Base
{
    public class DefectDisplayOptionWithDetection : DefectDisplayOption
    {
        [ResCategory("检测配置")]
        [ResDescription("指定使用的检测配置")]
        [ResDisplayName("指定检测项")]
        [TypeConverter(typeof(DetectionConverter))]
        public string DetectionId { get; set; } = "";

        /// <summary>
        /// Devices are scanned in order, and each ML device's DetectionConfigs is searched for
        /// DetectionId. If nothing matches, the text starts with "未指定", for example "未指定 " followed
        /// by the base text.
        /// </summary>
        public string GetDisplayText()
        {
            string detectionName = "未指定";
            using (var childScope = GlobalVar.Container.BeginLifetimeScope())
            {
                IProcessConfig cfg = childScope.Resolve<IProcessConfig>();
                foreach (var device in cfg.DeviceConfigs)
                {
                    if(device is MLInitialConfigBase iConfig)
                    {
                        var detection = iConfig.DetectionConfigs.FirstOrDefault(u => u.Id == DetectionId);
                        if (detection != null)
                        {
                            detectionName = detection.Name;
                            // The break leaves the device loop, so the first device holding the Id
                            // supplies the name.
                            break;
                        }
                    }
                }
            }
            return detectionName + " " + base.GetDisplayText();
        }
    }
}
