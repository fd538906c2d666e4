/*
 * Attribute that gives a type a docking edge and a default width and height.
 * MenuNodeFactory.GetMenuFrm reads it off the form type and hands it back together with the newly
 * created form.
 */
using Krypton.Docking;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform;

/// <summary>
/// DockOptionAttribute 不引用Form 的原因:菜单树需偶合特性
/// </summary>
public class DockOptionAttribute : Attribute
{
    /// <summary>
    /// The Left initializer never takes effect, because the only constructor always assigns
    /// DockEdge.
    /// </summary>
    public DockingEdge DockEdge { get; set; } = DockingEdge.Left;
    public int DefaultWidth { get; set; }
    public int DefaultHeight { get; set; }

    public DockOptionAttribute(DockingEdge dockState, int defaultWidth, int defaultHeight)
    {
        DockEdge = dockState;
        DefaultWidth = defaultWidth;
        DefaultHeight = defaultHeight;
    }
}
