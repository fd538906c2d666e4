/*
 * Callback signature that receives the IShapeElement which raised an element event.
 */
namespace Calnoren.Common.Interface
{
    public delegate void IShapleElementActionDelegate(IShapeElement ele);
}
