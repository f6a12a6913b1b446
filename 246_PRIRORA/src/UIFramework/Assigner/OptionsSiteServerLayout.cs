/*
 * Abstract base meeting ILoadsInAssignerScope whose LoadInScope ignores the given scope and does
 * nothing.
 */
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assigner
{
    abstract class OptionsSiteServerLayout : ILoadsInAssignerScope
    {
        protected OptionsSiteServerLayout()
        {
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
        }
    }
}
