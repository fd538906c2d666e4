/*
 * A collection editor for lists of IOOperationItem owned by an operation config. When the owning
 * object is an IOperationConfig, new and existing items get their IOItemSource set to the IO
 * definitions of the device whose Id matches ExecuteDeviceId. That device is found in the IDevice
 * list resolved from the global Autofac container, and this gives each item the IO choices it can
 * pick from. The form's property grid shows its help pane and hides its toolbar, and items that
 * implement IComplexDisplay supply their own list text.
 */
using Autofac;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper
{
    public class IOOperationItemCollectionEditor : CollectionEditor
    {
        public IOOperationItemCollectionEditor(Type type) : base(type)
        {
        }

        protected override bool CanSelectMultipleInstances()
        {
            // Only one item at a time can be selected in the editor's list.
            return false;
        }

        protected override Type CreateCollectionItemType()
        {
            return typeof(IOOperationItem);
        }

        protected override object CreateInstance(Type itemType)
        {
            if (itemType == typeof(IOOperationItem))
            {
                var item = new IOOperationItem();
                //根据配置操作Id，获取IO配置中IO定义，设置到Item上
                var context = this.Context.Instance;
                // Context.Instance is the object that owns the collection property; for any other
                // owner type the new item gets no IO source.
                if (context is IOperationConfig opConfig)
                {
                    // A lifetime scope is opened for this lookup and disposed right after, so the
                    // resolved device list is used only inside it.
                    using (ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope())
                    {
                        var infos = scope.Resolve<List<IDevice>>();
                        var device = infos.FirstOrDefault(u => u.Id == opConfig.ExecuteDeviceId);
                        // No matching device, or a device whose InitialConfig is not an IO module
                        // config, leaves IOItemSource unset.
                        if (device != null && device.InitialConfig is IIOModuleConfig ioConfig)
                        {
                            item.IOItemSource = ioConfig.IODefinitionCollection;
                        }
                    }
                }
                return item;
            }
            return base.CreateInstance(itemType);
        }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collectionForm = base.CreateCollectionForm();
            // Finds the form's internal property grid by the control name "propertyBrowser"; if no
            // such control is found, the form is returned unchanged.
            var propertyBrowser = StaticHelper.GetChildControlByName(collectionForm, "propertyBrowser");
            if (propertyBrowser != null)
            {
                var propertyGrid = propertyBrowser as PropertyGrid;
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
            //获取出操作配置
            var context2 = context.Instance;
            // Existing items are refreshed before the base editor opens, so the items already in
            // the list show the same IO choices as newly added ones.
            if (context2 is IOperationConfig opConfig)
            {
                // A blank device id skips the lookup, so existing items keep whatever source they
                // had.
                if (!string.IsNullOrWhiteSpace(opConfig.ExecuteDeviceId))
                {
                    using (ILifetimeScope scope = GlobalVar.Container.BeginLifetimeScope())
                    {
                        var infos = scope.Resolve<List<IDevice>>();
                        var device = infos.FirstOrDefault(u => u.Id == opConfig.ExecuteDeviceId);
                        if (device != null && device.InitialConfig is IIOModuleConfig ioConfig)
                        {
                            // Only a List<IOOperationItem> value is refreshed; any other
                            // collection type goes to the base editor untouched.
                            if (value is List<IOOperationItem> items)
                            {
                                items.ForEach(item =>
                                {
                                    item.IOItemSource = ioConfig.IODefinitionCollection;
                                });
                            }
                        }
                    }
                }
            }
            return base.EditValue(context, provider, value);
        }

        protected override string GetDisplayText(object value)
        {
            // Items that implement IComplexDisplay build their own label for the editor's list;
            // others get the base text.
            if (value is IComplexDisplay)
            {
                return (value as IComplexDisplay).GetDisplayText();
            }
            return base.GetDisplayText(value);
        }
    }

}
