/*
 * Action registry restricted to OutputAction types that adds nothing to ActionRegistry.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal abstract class OutputActionRegistry<TAction> : ActionRegistry<TAction>
        where TAction : OutputAction
    {
        protected OutputActionRegistry()
        {
        }
    }
}
