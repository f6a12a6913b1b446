/*
 * Base for output-action repositories. It restricts ToolbarFactoryConditionSet to OutputAction
 * types and adds no members.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    // repository base for output actions
    internal abstract class PluginTableConditionSet<TAction> : ToolbarFactoryConditionSet<TAction>
        where TAction : OutputAction
    {
        #region Construction

        protected PluginTableConditionSet()
        {
        }

        #endregion
    }
}
