/*
 * A dockable object exposes its persistence parameters (a type, an Id and a Name) through a
 * property and through GetPersistenceParam, and ApplyPersistenceSet applies the stored set back to
 * the object.
 */
namespace Calnoren.Common.Interface
{
    public interface IDockPersistence
    {
        IDockPersistenceParam PersistenceParam { get; set; }
        /// <summary>
        /// 获取持久化参数
        /// </summary>
        IDockPersistenceParam GetPersistenceParam();
        /// <summary>
        /// 应用持久化参数
        /// </summary>
        void ApplyPersistenceSet();
    }

    public interface IDockPersistenceParam
    {
        DockPersistenceType DockPersistenceType { get; set; }
        string Id { get; set; }
        string Name { get; set; }

    }
}
