#region Using Directives

using PRIRORA.TalbeVik.OutputActionLib;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Registry of output actions.
    /// </summary>
    /// <typeparam name="TAction">The type of the registered output actions.</typeparam>
    internal abstract class OutputActionRegistry<TAction> : ActionRegistry<TAction>
        where TAction : OutputAction
    {
        /// <summary>
        /// Adds no members; it limits the registry to output actions.
        /// </summary>
        protected OutputActionRegistry()
        {
        }
    }
}
