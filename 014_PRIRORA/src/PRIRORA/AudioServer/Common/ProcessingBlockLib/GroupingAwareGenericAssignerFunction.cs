/*
 * A per-console assigner function at regular 0 and index 0 with a single empty legend, whose
 * input, display update and assigner action all do nothing.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    internal class GroupingAwareGenericAssignerFunction : GenericAssignerFunction
    {
        public GroupingAwareGenericAssignerFunction(string name)
            : base(
                name,
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsUnknown,
                new[] { string.Empty },
                null,
                DisplayUnits.DisplayUnitsUnknown)
        {
        }

        protected override void Input(ValueEventArgs rawVal)
        {
        }

        public override ValueEventArgs AssignerAction(
            ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue,
            ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            // Every action sets ignoreAction and yields no value.
            ignoreAction = true;
            return null;
        }

        protected override void UpdateDisplay(
            ValueEventArgs currentDisplayVal,
            ValueEventArgs currentUngroupedVal,
            ValueEventArgs currentVal)
        {
        }
    }
}
