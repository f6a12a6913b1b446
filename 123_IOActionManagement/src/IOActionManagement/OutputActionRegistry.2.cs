/*
 * A base registry for OutputAction types; it adds only the type constraint to ActionRegistry.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal abstract class OutputActionRegistry<TAction> : ActionRegistry<TAction>
        // Type Constraints
        where TAction : OutputAction
    {
        protected OutputActionRegistry()
        {
        }
    }
}
