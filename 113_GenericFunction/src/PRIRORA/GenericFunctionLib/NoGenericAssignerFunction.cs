/*
 * Placeholder assigner that shows nothing and flags its input and output as invalid on
 * construction. Its AssignerAction sets ignoreAction to true and returns the current ungrouped
 * value unchanged, so input never alters its state.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class NoGenericAssignerFunction : GenericAssignerFunction
    {
        public NoGenericAssignerFunction(FunctionId functionId, GenericFunction genFunc) : base(functionId, DisplayAs.DisplayAsNothing, new[] { "NoFn" }, genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
            SetInputValidity(InputValidity.InputInvalid, true);
            SetOutputValidity(OutputValidity.OutputInvalid, true);
        }

        public NoGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, GenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), genFunc)
        {
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = true;

            return currentUngroupedValue;
        }
    }
}
