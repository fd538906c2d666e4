/*
 * Attribute that describes one menu tree node: its code, display name, order, parent code, node
 * type, permission level and process code. MenuNodeFactory collects IMenuNode types that carry it
 * and looks them up by MenuCode. Of the three constructors, the first takes the parent code as a
 * string, the second takes the parent as a TopMenu value, and the third builds a root node from a
 * TopMenu value alone.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System;

namespace Calnoren.UI.Model.Winform;

/// <summary>
/// MenuNodeAttribute 不引用Form 的原因:菜单树需偶合特性
/// </summary>
public class MenuNodeAttribute : Attribute
{
    public string MenuCode { get; set; }
    public string MenuName { get; set; }
    public int MenuOrder { get; set; }
    public string ParentMenuCode { get; set; }
    public MenuNodeType MenuNodeType { get; set; } = MenuNodeType.Node;
    public string ProcessCode { get; set; } = "";
    public int EnableLevel { get; set; } = 0; //用户界面操作的权限级别

    public MenuNodeAttribute(string menuCode, string menuName, int menuOrder, string parentMenuCode, MenuNodeType menuNodeType, int enableLevel = 0, string processCode = "")
    {
        MenuCode = menuCode;
        MenuName = menuName;
        MenuOrder = menuOrder;
        ParentMenuCode = parentMenuCode;
        MenuNodeType = menuNodeType;
        EnableLevel = enableLevel;
        ProcessCode = processCode;
    }

    public MenuNodeAttribute(string menuCode, string menuName, int menuOrder, EnumHelper.TopMenu topMenu, MenuNodeType menuNodeType, int enableLevel = 0, string processCode = "")
    {
        MenuCode = menuCode;
        MenuName = menuName;
        MenuOrder = menuOrder;
        // The parent code is the enum member's name, which equals the MenuCode the third
        // constructor gives that top menu, so the child links to its root.
        ParentMenuCode = topMenu.ToString();
        MenuNodeType = menuNodeType;
        EnableLevel = enableLevel;
        ProcessCode = processCode;
    }

    public MenuNodeAttribute(EnumHelper.TopMenu topMenu, int enableLevel = 0, string processCode = "")
    {
        MenuCode = topMenu.ToString();
        MenuName = EnumHelper.GetEnumDescription(topMenu);
        // A top menu's order is its enum member's numeric value.
        MenuOrder = (int)topMenu;
        // An empty parent code marks a root node.
        ParentMenuCode = "";
        MenuNodeType = MenuNodeType.Node;
        EnableLevel = enableLevel;
        ProcessCode = processCode;
    }
}
