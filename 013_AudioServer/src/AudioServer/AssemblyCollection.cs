/*
 * Exposes a real-valued assigner control shown in BPM and limited by the given minimum and
 * maximum. Each real input is forwarded to the owning ServerQueue through SplitEditor, and the
 * value is not held or stored here.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace AudioServer
{
    internal class AssemblyCollection : RealAssignerFunction
    {
        private readonly ServerQueue owner;

        public AssemblyCollection(string name, AssignerRegularity regularity, int channel, int slot,
                 double initialValue, double minimum, double maximum, ServerQueue owner)
            : base(name, regularity, channel, slot, DisplayAs.DisplayAsBpm, initialValue,
            minimum, maximum, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.InputValid, DisplayUnits.DisplayUnitsBpm,LedColourType.NotSet)
        {
            this.owner = owner;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs of any other event type are ignored without error.
            if (e is RealValueEventArgs realArgs)
            {
                owner.SplitEditor(realArgs.RealValue);
            }
        }
    }
}
