/*
 * A text function holding the query state string passed in, with no storage and no grouping, so
 * its value is never saved. UpdateHardware is empty, so value changes drive no hardware.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Provides the query state as a text function.
    /// </summary>
    internal class QueryStateFunction : TextGenericFunction
    {
        public QueryStateFunction(string name, AssignerRegularity regularity, int regular, int index, string queryState)
            : base(new TextValueEventArgs(queryState), false)
        {
            SetFunctions(new TextGenericAssignerFunction(name, regularity, regular, index, FieldLegends, this),
                new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        private static readonly string[] FieldLegends = new[] { "QryS", "Query State" };

        protected override void UpdateHardware()
        {
        }
    }
}
