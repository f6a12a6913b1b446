/*
 * A text function that holds the label text it is given and hooks it to an assigner function that
 * answers to "QryS" or "Query State", with no storage or grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class QueriedPathLabelFunction : TextGenericFunction
    {
        public QueriedPathLabelFunction(string name, AssignerRegularity regularity, int regular, int index, string text)
            : base(new TextValueEventArgs(text), false)
        {
            SetFunctions(new TextGenericAssignerFunction(name, regularity, regular, index, new[] { "QryS", "Query State" }, this),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Does nothing, so changing the text drives no hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
