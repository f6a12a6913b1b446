/*
 * Narrows ActionRegistry to output actions and adds nothing beyond a protected constructor.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal abstract class OutputActionRegistry<TAction> : ActionRegistry<TAction> where TAction : OutputAction
    {
        protected OutputActionRegistry()
        {
        }
    }
}
