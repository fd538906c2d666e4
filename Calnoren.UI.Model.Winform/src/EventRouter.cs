using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// Passes element events to the canvases: every element reports each state change here, with
    /// the state before and after.
    /// </summary>
    public static class EventRouter
    {
        public static Action<IShapeElement, EnumHelper.ElementState, EnumHelper.ElementState> ChangeElementsMouseState;
    }
}
