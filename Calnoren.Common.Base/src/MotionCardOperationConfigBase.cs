/*
 * Motion card operation config whose ordered list of operation sets is summarized by joining each
 * set's display text with spaces. Its collection editor copies the owning config's ExecuteDeviceId
 * onto every existing set when editing opens and onto each set it creates, so each set carries the
 * id of the device that executes it.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Calnoren.Common.Model;
using System.Drawing.Design;

namespace Calnoren.Common.Base
{

    [Device("MotionCardBase", "板卡操作配置基类", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class MotionCardOperationConfigBase : OperationConfigBase, IComplexDisplay
    {
        public string GetDisplayText()
        {
            return string.Join(" ", OperationCollection.Select(u => u.GetDisplayText()));
        }

        [ResCategory("板卡操作")]
        [ResDescription("板卡操作配置基类集合，依次执行")]

        [TypeConverter(typeof(CollectionCountConvert))]

        [Editor(typeof(MotionCardOperationSetEditor), typeof(UITypeEditor))]
        [ResDisplayName("板卡操作集合")]
        public List<MotionCardOperationSet> OperationCollection { get; set; }

            = new List<MotionCardOperationSet>();



    }

    public class MotionCardOperationSetEditor : ComplexCollectionEditor<MotionCardOperationSet>
    {
        public MotionCardOperationSetEditor(System.Type type) : base(type)
        {
        }

        /// <summary>
        /// EditValue sets this field and CreateInstance reads it. It stays null until an edit has
        /// run with an IOperationConfig owner; sets created before that get a null ExecuteDeviceId.
        /// </summary>
        private IOperationConfig opConfig = null;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var ownerConfig = context.Instance as IOperationConfig;
            // When the owner is not an IOperationConfig, or the value is not the expected list,
            // the items are left unchanged and the base editor still runs.
            if (ownerConfig != null && value is List<MotionCardOperationSet> set)
            {
                opConfig = ownerConfig;
                set.ForEach(set => set.ExecuteDeviceId = opConfig.ExecuteDeviceId);
            }

            return base.EditValue(context, provider, value);
        }

        protected override object CreateInstance(System.Type itemType)
        {
            var cr = base.CreateInstance(itemType);

            if (cr is MotionCardOperationSet set)
            {
                set.ExecuteDeviceId = opConfig?.ExecuteDeviceId;
            }

            return cr;
        }
    }


}
