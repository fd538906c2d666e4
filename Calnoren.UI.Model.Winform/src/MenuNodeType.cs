namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 菜单节点类型
    /// </summary>
    public enum MenuNodeType
    {
        Node,
    }
}
