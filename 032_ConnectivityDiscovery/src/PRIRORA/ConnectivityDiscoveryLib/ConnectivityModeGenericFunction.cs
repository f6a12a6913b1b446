/*
 * Exposes a ConnectivityMode value as a generic function. The constructor sets up an enum assigner
 * registered under the given name with the labels CMde and ConnMode, and gives it no storage and
 * no grouping. CurrentMode reads the held enum value and writes go through SetValue with an
 * Unknown origin. UpdateHardware is overridden as empty.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkClientManagerLib;


namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ConnectivityModeGenericFunction : EnumGenericFunction<ConnectivityMode>
    {
        public ConnectivityModeGenericFunction(string name, AssignerRegularity regularity, int regular, int index, PRIRORA.NetworkTypes.EnumValueEventArgs<ConnectivityMode> initValue)
        : base(initValue, null, false)
        {
            SetFunctions(
                new EnumGenericAssignerFunction<ConnectivityMode>(name, regularity, regular, index,
                        new string[] { "CMde", "ConnMode" }, this, DisplayAs.DisplayAsEnum),
                 new NoGenericStorage(this),
                 new NoGenericGrouping(this)
            );
        }

        public ConnectivityMode CurrentMode
        {
            get
            {
                return CurrentEnumValue.EnumValue;
            }
            set
            {
                SetValue(PRIRORA.NetworkTypes.EnumValueEventArgs<ConnectivityMode>.GetEnumValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
            }
        }

        protected override void UpdateHardware()
        {
        }


    }
}
