/*
 * Drives the standard collection editor dialog for complex items. It adjusts the dialog's inner
 * property grid, limits selection to one item, and lists items by their IComplexDisplay text where
 * they have one. The generic subclass fixes the type of newly added items to T.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     复杂集合的属性编辑器
/// </summary>
public class ComplexCollectionEditor : CollectionEditor
{
    public ComplexCollectionEditor(Type type) : base(type)
    {
    }

    protected override CollectionForm CreateCollectionForm()
    {
        var collectionForm= base.CreateCollectionForm();

        // Looks the grid up by its control name inside the base form; if it is not found or is not
        // a PropertyGrid, the form is returned unchanged.
        var childProperty = StaticHelper.GetChildControlByName(collectionForm, "propertyBrowser");
        if (childProperty != null && childProperty is PropertyGrid p)
        {
            // Turns on the description pane under the grid and hides the grid's toolbar.
            p.HelpVisible = true;
            p.ToolbarVisible = false;
        }

        return collectionForm;
    }

    protected override object CreateInstance(Type itemType)
    {
        return base.CreateInstance(itemType);
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        return base.EditValue(context, provider, value);
    }

    protected override bool CanSelectMultipleInstances()
    {
        return false;
    }

    protected override string GetDisplayText(object value)
    {
        // Items that do not implement IComplexDisplay use the base list text.
        if (value is IComplexDisplay)
        {
            return (value as IComplexDisplay).GetDisplayText();
        }

        return base.GetDisplayText(value);
    }
}

/// <summary>
///     元素类型为T的复杂集合属性编辑器
/// </summary>
public class ComplexCollectionEditor<T> : ComplexCollectionEditor
{
    public ComplexCollectionEditor(Type type) : base(type)
    {
    }

    protected override Type CreateCollectionItemType()
    {
        // Items added in the dialog are created as T.
        return typeof(T);
    }
}
