using SsTrace = PRIRORA.Severity.SeverityTraceSource;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Represents an inherently presentable value. i.e.,
    /// storytelling values for storyboarding or providing
    /// actions in a console, scriptable way (commands),
    /// or things that allow async / dependent actions to be
    /// called by assigners.
    /// </summary>
    public abstract class StoreEventArgs
    {
        /// <summary>
        /// Has no state; it only serves as a base type.
        /// </summary>
        protected StoreEventArgs() // Dummy constructor for now.
        {
        }
    }
}
