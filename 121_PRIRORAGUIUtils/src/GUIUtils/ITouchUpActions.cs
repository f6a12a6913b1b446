/*
 * Declares settable callbacks for single and double touch-up, each a parameterless Action.
 */
using System;

namespace GUIUtils
{
    internal interface ITouchUpActions
    {
        Action ActionToPerformOnDoubleTouchUp { get; set; }
        Action ActionToPerformOnSingleTouchUp { get; set; }
    }
}
