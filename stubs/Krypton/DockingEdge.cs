// Stand-in for Krypton.Docking (the Krypton Suite docking library, not used here beyond this enum);
// it holds only DockingEdge, which DockOptionAttribute names for a menu page's docking side.
namespace Krypton.Docking
{
    public enum DockingEdge
    {
        Top,
        Bottom,
        Left,
        Right,
    }
}
