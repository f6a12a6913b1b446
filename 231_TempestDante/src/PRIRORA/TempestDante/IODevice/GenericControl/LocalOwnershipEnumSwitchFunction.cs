/*
 * Exposes an OwnershipState enum function as a switch, passing the base the states OtherHost and
 * Unknown, an LED On for OtherHost, and the location Here. On each change of the enum, after the
 * base handling, the switch legends are replaced with the display strings of the new state.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class LocalOwnershipEnumSwitchFunction : EnumToSwitch<OwnershipState>
    {
        public LocalOwnershipEnumSwitchFunction(FunctionId enumFunctionId, string switchFunctionName) : base(enumFunctionId, switchFunctionName, new[] { "OwnS", "Ownership Switch" }, new List<OwnershipState>() { OwnershipState.OtherHost, OwnershipState.Unknown }, new Dictionary<OwnershipState, LedValueEventArgs>() { { OwnershipState.OtherHost, LedValueEventArgs.On } }, AssignerFunctionLocation.Here, null, null, null, true)
        {
        }

        protected override void EnumValueChanged(OwnershipState newValue)
        {
            base.EnumValueChanged(newValue);
            // The legends are replaced after the base handling, on every change, so they follow
            // the current ownership state.
            base.SwitchAssignerFunction.ReplaceLegends(OwnershipStateExtensions.ToDisplayStrings(newValue));
        }
    }
}
