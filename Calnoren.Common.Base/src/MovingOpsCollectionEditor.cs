/*
 * Collection editor for moving options that belong to a MotionCardOperationSet. When editing
 * opens, it resolves the device list from the Autofac container, finds the motion card whose Id
 * equals the set's ExecuteDeviceId, and passes that card's axis settings to each option. Items
 * committed through SetItems receive the same settings.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Calnoren.Common.Base
{
    public class MovingOpsCollectionEditor : ComplexCollectionEditor<MovingOption>
    {
        /// <summary>
        /// 步骤执行设备对应的运动板卡
        /// </summary>
        private MotionCardBase motionCard;

        public MovingOpsCollectionEditor(System.Type type) : base(type)
        {
            motionCard = null;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            object obj = context.Instance;
            if (obj is MotionCardOperationSet set)
            {
                // With a blank id, the card found by an earlier edit is kept. An id with no match
                // sets the card to null, and the options are then left unchanged.
                if (!string.IsNullOrWhiteSpace(set.ExecuteDeviceId))
                {
                    using (var scope = GlobalVar.Container.BeginLifetimeScope())
                    {
                        var devices = scope.Resolve<List<IDevice>>();
                        if (devices != null)
                        {
                            motionCard = devices.FirstOrDefault(u => u.Id == set.ExecuteDeviceId) as MotionCardBase;
                        }
                    }
                }

                if (motionCard != null && value is List<MovingOption> os)
                {
                    os.ForEach(o => o.SetAxisSetting(motionCard.IConfig.AxisSettings));
                }
            }
            return base.EditValue(context, provider, value);
        }


        protected override object SetItems(object editValue, object[] value)
        {
            // This also covers items added in the dialog, which EditValue never saw.
            System.Array.ForEach(value, v =>
            {
                if (v is MovingOption option && motionCard != null)
                {
                    option.SetAxisSetting(motionCard.IConfig.AxisSettings);
                }
            });
            return base.SetItems(editValue, value);
        }
    }
}
