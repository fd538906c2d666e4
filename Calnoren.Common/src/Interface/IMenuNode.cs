/*
 * A menu entry that is identified by Id and carries a MenuCode string.
 */
namespace Calnoren.Common.Interface
{
    public interface IMenuNode
    {
        string Id { get; set; }
        /// <summary>
        /// 菜单代码
        /// </summary>
        string MenuCode { get; set; }
    }
}
