/*
 * A collection editor for lists of device initial configs, whose new items are created as type T.
 * Before the base editor opens, each item in a List<IInitialConfig> is checked against its
 * DriverType. If the item's class has the same name as T, or its DeviceAttribute TypeCode differs
 * from the DriverType, ConfigFactory builds the matching config. The item's data is then copied
 * into that config, which replaces the item in the list. The form's property grid shows help and
 * hides its toolbar, and IComplexDisplay items supply their own text.
 */
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper
{
    public class InitialConfigCollectionEditor<T> : CollectionEditor where T : class, IInitialConfig, new()
    {
        public InitialConfigCollectionEditor(Type type) : base(type)
        {
        }

        protected override bool CanSelectMultipleInstances()
        {
            return false;
        }

        protected override Type CreateCollectionItemType()
        {
            return typeof(T);
        }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collectionForm = base.CreateCollectionForm();
            Control propertyBrowser = StaticHelper.GetChildControlByName(collectionForm, "propertyBrowser");
            if (propertyBrowser != null)
            {
                PropertyGrid propertyGrid = propertyBrowser as PropertyGrid;
                if (propertyGrid != null)
                {
                    propertyGrid.HelpVisible = true;
                    propertyGrid.ToolbarVisible = false;
                }
            }
            return collectionForm;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            //集合
            var list = value as List<IInitialConfig>;
            // Only a List<IInitialConfig> gets the type fix-up; any other value goes straight to
            // the base editor.
            if (list != null)
            {
                //调整各个Item，按照正确的类型进行编辑
                for (int i = 0; i < list.Count; i++)
                {
                    //获取出类型字符串
                    var typeStr = list[i].DriverType;
                    var valueType = list[i].GetType();
                    // Classes without DeviceAttribute keep an empty type code, so any non-blank
                    // DriverType counts as a mismatch for them.
                    string typeCode = "";
                    var deviceAttr = valueType.GetCustomAttribute<DeviceAttribute>();
                    if (deviceAttr != null)
                    {
                        typeCode = deviceAttr.TypeCode;
                    }
                    //类型不为空，且类型不匹配则替换
                    if (!string.IsNullOrWhiteSpace(typeStr) && (valueType.Name == typeof(T).Name || typeStr != typeCode))
                    {
                        // Example: an item whose class is named like T with DriverType "X" is
                        // replaced by the factory's config for "X". An item whose class already
                        // has TypeCode "X" is kept. A blank DriverType, or a null from the
                        // factory, leaves the item as it is.
                        var config = ConfigFactory.GetInitialConfig(typeStr);
                        if (config != null)
                        {
                            StaticHelper.DataFrom(config, list[i]);
                            // The replacement is written into the caller's list object itself,
                            // before the base editor runs, so it holds however the editor is
                            // closed.
                            list[i] = config;
                        }
                    }
                }
                return base.EditValue(context, provider, list);
            }

            return base.EditValue(context, provider, value);
        }

        protected override string GetDisplayText(object value)
        {
            // Items that implement IComplexDisplay build their own label for the editor's list.
            if (value is IComplexDisplay)
            {
                return (value as IComplexDisplay).GetDisplayText();
            }
            return base.GetDisplayText(value);
        }

        protected override void DestroyInstance(object instance)
        {
            base.DestroyInstance(instance);
        }
    }

}
