using System.Drawing;

namespace Calnoren.UI.Model.Winform.Properties
{
    /// <summary>
    /// Images the controls use. No image file for the grid button is shipped, so it is a blank
    /// placeholder of the button's size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap grid => new Bitmap(32, 30);
    }
}
