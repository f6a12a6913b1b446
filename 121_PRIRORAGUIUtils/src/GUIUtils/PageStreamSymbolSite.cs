using System;

namespace GUIUtils
{
    /// <summary>
    /// Contract for touch-aware screens; either action may be left null when that touch release is
    /// not handled.
    /// </summary>
    interface PageStreamSymbolSite
    {
        /// <summary>
        /// Touch enabled gui code wants to register with the web object to invoke this Action when touch up event occurs.
        /// </summary>
        Action ActionToPerformOnSingleTouchUp { get; set; }

        /// <summary>
        /// Touch enabled gui code wants to register with the web object to invoke this Action when touch up event occurs.
        /// </summary>
        Action ActionToPerformOnDoubleTouchUp { get; set; }
    }
}
