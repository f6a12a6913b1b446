/*
 * Wraps a text value as an assigner function with the legends QryS and Query State, with no
 * storage or grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class ContextTokenConditionSet : TextGenericFunction
    {
        public ContextTokenConditionSet(string name, AssignerRegularity regularity, int index, int subIndex, string initialText)
            : base(new TextValueEventArgs(initialText), false)
        {
            SetFunctions(new TextGenericAssignerFunction(name, regularity, index, subIndex, new[] { "QryS", "Query State" }, this), 
                         new NoGenericStorage(this), 
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Empty override: a new text value is only held, and nothing else is driven from it.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Nothing to do
        }
    }
}
