using System;
using System.Diagnostics.Contracts;

namespace GUIUtils
{
    /// <summary>
    /// Internal interface for controls that perform actions on single and double touch-up.
    /// </summary>
    internal interface ITouchUpActionTarget
    {
        /// <summary>
        /// Null means no action is taken for that gesture.
        /// </summary>
        Action ActionToPerformOnDoubleTouchUp { get; set; }

        Action ActionToPerformOnSingleTouchUp { get; set; }
    }
}
