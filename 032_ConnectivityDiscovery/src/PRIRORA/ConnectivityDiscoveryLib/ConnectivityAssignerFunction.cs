/*
 * Base assigner function for connectivity values that fixes valid input and output, unknown units,
 * no LED colour and a trailing true flag, while ignoring input unless a subclass overrides Input.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ConnectivityAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Displays nothing and starts from an empty ValueEventArgs.
        /// </summary>
        public ConnectivityAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsNothing, new ValueEventArgs(), InputValidity.InputValid,
                OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        public ConnectivityAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                            DisplayAs displayAs, ValueEventArgs initVal)
            : base(name, regularity, regular, index, displayAs, initVal, InputValidity.InputValid,
                OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Incoming values are discarded here; only subclasses act on input.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
