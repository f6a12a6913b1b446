/*
 * A switch whose value is pinned to a locked value: RestrictValue replaces every request with it,
 * so only SetLockedValue changes the state. It has no storage, and no grouping unless master-slave
 * support is requested.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ReadonlyStateBoolGenericFunction
        : SwitchBoolGenericFunction
    {
        private BoolValueEventArgs lockedValue;

        public ReadonlyStateBoolGenericFunction(string functionName, AssignerRegularity regularity, int regular,
                                                int index, string[] legends, BoolValueEventArgs value,
                                                OutputValidity outputValidity = OutputValidity.OutputValid, bool supportMasterSlaveGrouping = false)
            : this(new FunctionId(functionName, regularity, regular, index), legends, value, outputValidity, supportMasterSlaveGrouping)
        {
        }

        public ReadonlyStateBoolGenericFunction(FunctionId functionId, string[] legends, BoolValueEventArgs value,
                                                OutputValidity outputValidity = OutputValidity.OutputValid, bool supportMasterSlaveGrouping = false)
            : base(functionId, legends, value, GenericFunctionStorageClass.NoStorage,
                   supportMasterSlaveGrouping ? GenericFunctionGroupingClass.NoGroupingMasterSlave : GenericFunctionGroupingClass.NoGrouping)
        {
            lockedValue = value;
            // Input is declared invalid at construction; output validity comes from the caller and
            // defaults to valid.
            base.GenericAssignerFunction.SetValidity(InputValidity.InputInvalid, outputValidity);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            return lockedValue;
        }

        public void SetLockedValue(BoolValueEventArgs newValue)
        {
            lockedValue = newValue;
            // lockedValue is updated before SetValue so that any RestrictValue call made for it
            // already returns the new value.
            SetValue(lockedValue, false, FunctionNewValueOrigin.Unknown);
        }
    }
}
