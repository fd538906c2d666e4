using Calnoren.Common.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calnoren.UI.Model.Winform;

/// <summary>
/// Finds screens that implement IMenuNode and carry MenuNodeAttribute, then creates them by menu
/// code.
/// </summary>
public static class MenuNodeFactory
{
    #region 菜单树和Form工厂

    private const string DLLPATTERN = "Calnoren.*.dll";

    private static Dictionary<MenuNodeAttribute, Type> menuNodeTypeDict;
    public static Dictionary<MenuNodeAttribute, Type> MenuNodeTypeDict
    {
        get
        {
            if (menuNodeTypeDict == null)
            {
                // Plug-in assemblies next to the executable are loaded on first access, and the
                // result is cached for the process lifetime.
                var attrAssemblyList = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).GetFiles(DLLPATTERN).Select(u => Assembly.LoadFrom(u.FullName)).ToList();
                attrAssemblyList.AddRange(AppDomain.CurrentDomain.GetAssemblies());
                // Removes assemblies that are both found on disk and already loaded, so their
                // types are not scanned twice.
                attrAssemblyList = attrAssemblyList.Distinct().ToList();

                // Keys are attribute instances, so lookup by MenuCode is a linear scan. Only a
                // type's own attribute counts (a subclass of a page is not the page), and of types
                // with equal attributes the first found is kept.
                menuNodeTypeDict = attrAssemblyList.SelectMany(a => a.GetTypes())
                    .Where(t =>
                    {
                        if (t.GetInterfaces().Contains(typeof(IMenuNode)))
                        {
                            return t.GetCustomAttribute<MenuNodeAttribute>(false) != null;
                        }
                        return false;
                    })
                    .GroupBy(t => t.GetCustomAttribute<MenuNodeAttribute>(false))
                    .ToDictionary(g => g.Key, g => g.First());
            }
            return menuNodeTypeDict;
        }
    }

    /// <summary>
    /// 创建菜单窗体
    /// </summary>
    /// <param name="dockOption">停靠选项</param>
    public static MenuFormBase GetMenuFrm(string frmCode, out DockOptionAttribute dockOption)
    {
        dockOption = null;
        var type = GetMenuNodeType(frmCode, out var menuNodeAttr);

        if (type == null)
            return null;
        dockOption = type.GetCustomAttribute<DockOptionAttribute>();
        // The cast gives null if the type does not derive from MenuFormBase, and setting MenuCode
        // would then throw.
        var form = Activator.CreateInstance(type) as MenuFormBase;
        form.MenuCode = frmCode;
        return form;
    }

    public static IMenuNode GetMenuNode(string menuCode)
    {
        var type = GetMenuNodeType(menuCode, out var menuNodeAttr);

        if (type == null)
            return null;

        return Activator.CreateInstance(type) as IMenuNode;
    }

    /// <summary>
    /// Returns the first entry whose MenuCode matches, or null with attr left null.
    /// </summary>
    public static Type GetMenuNodeType(string frmCode, out MenuNodeAttribute attr)
    {
        attr = null;
        Type type = null;
        foreach (var item in MenuNodeTypeDict)
        {
            if (item.Key.MenuCode == frmCode)
            {
                type = item.Value;
                attr = item.Key;
                break;
            }
        }

        return type;
    }

    #endregion 菜单树和Form工厂
}
