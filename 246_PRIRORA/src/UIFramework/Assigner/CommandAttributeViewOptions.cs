/*
 * Abstract base for command attribute view options; loading it into an assigner scope does
 * nothing.
 */
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assigner
{
    internal abstract class CommandAttributeViewOptions : ILoadsInAssignerScope
    {
        protected CommandAttributeViewOptions()
        {
        }

        /// <summary>
        /// Implements ILoadsInAssignerScope with an empty body, so the given scope is ignored.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
        }
    }
}
