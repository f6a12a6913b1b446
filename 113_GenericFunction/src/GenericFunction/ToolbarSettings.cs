/*
 * Placeholder function shown as Null under the single menu path "NoFn". It allows any input and
 * output validity, and every assignment is ignored.
 */
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ToolbarSettings : PartitionStream
    {
        public ToolbarSettings(FunctionId functionId, DialogCollection collection) :
            base(functionId, PRIRORA.NetworkTypes.DisplayAs.Null, new[] { "NoFn" }, collection)
        {
            // Both validities are set to Any, so this function can be wired to any input or
            // output.
            SetInputValidity(InputValidity.Any, true);
            SetOutputValidity(OutputValidity.Any, true);
        }

        public ToolbarSettings(string name, AssignerRegularity regularity, int address, int index, DialogCollection collection) :
            this(new FunctionId(name, regularity, address, index), collection)
        {
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
        {
            // Always flags ignore and returns the current ungrouped value unchanged, so an input
            // never produces a new value here.
            ignoreAction = true;
            return currentUngroupedValue;
        }
    }
}
