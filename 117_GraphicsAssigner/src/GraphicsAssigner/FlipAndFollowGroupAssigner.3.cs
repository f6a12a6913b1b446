/*
 * Defines a bool-valued function that starts false and attaches three plugins to itself; OnQuery
 * and OnUnQuery use two instances of it for the queried and show-faders flags.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public partial class FlipAndFollowGroupAssigner
    {
        public class QueryStateFunction : DomainContext
        {
            public QueryStateFunction(string name, AssignerRegularity regularity, int regular, int index)
                : base(InitialValue)
            {
                HidePlugin(
                    new QueueScope(name, regularity, regular, index, new[] { "QryS", "Query State" }, this),
                    new StoreContext(this),
                    new ControlScope(this));
            }

            static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

            /// <summary>
            /// Empty override, so value changes cause no extra work in this class.
            /// </summary>
            protected override void UpdateHardware()
            {
            }
        }
    }
}
