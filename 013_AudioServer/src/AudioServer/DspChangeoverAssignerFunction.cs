/*
 * Lets an operator flip which DSP redundancy rank is in use. A switch press on any surface reads
 * the current rank from the shared rank layout, picks the opposite rank, traces the change and
 * writes it back to that layout. The rank is therefore held only in the layout, so each press
 * works from whatever value it holds at that moment. The switch starts disabled, with input
 * invalid and its LED off, until SetEnabled(true) is called.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using Redundancy = PRIRORA.NetworkTypes.Redundancy;

namespace AudioServer
{
    internal class DspChangeoverAssignerFunction : AssignerFunction
    {
        public static readonly string[] Legends = new string[] { "Swtch", "Switch T-Engine" };

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("DspChangeoverAssignerFunction", System.Diagnostics.SourceLevels.Information);
        private readonly OutlineLayout dspRankFunction;
        public DspChangeoverAssignerFunction(string name, AssignerRegularity regularity, int group, int index, OutlineLayout dspRankFunction)
           : base(name, regularity, group, index, DisplayAs.DisplayAsSwitch)
        {
            AddLegends(Legends);
            this.dspRankFunction = dspRankFunction;
            SetEnabled(false);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only switch events can cause a changeover; any other kind of value event is ignored.
            if (e is SwitchValueEventArgs switchValueEventArgs)
            {
                if (switchValueEventArgs.SwitchValue == SwitchEventType.Press
                    || switchValueEventArgs.SwitchValue == SwitchEventType.Press)
                {
                    this.Changeover((SurfaceId)e.SurfaceId);
                }
            }
        }

        /// <summary>
        /// Any rank other than Main maps to Main, so Main gives Backup and Backup gives Main.
        /// </summary>
        public static Redundancy.RedundancyRank GetOtherRank(Redundancy.RedundancyRank rank)
        {
            return rank == Redundancy.RedundancyRank.Main ? Redundancy.RedundancyRank.Backup : Redundancy.RedundancyRank.Main;
        }

        internal void SetEnabled(bool enabled)
        {
            // Input validity and the LED are set together, so the lit state always shows whether
            // presses will be acted on.
            this.SetInputValidity(enabled ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            this.SendToDisplays(enabled ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void Changeover(SurfaceId surfaceId)
        {
            Redundancy.RedundancyRank currentRank = this.dspRankFunction.CurrentEnumValue.EnumValue;
            Redundancy.RedundancyRank otherRank = DspChangeoverAssignerFunction.GetOtherRank(currentRank);
            Tracer.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "DspChangeoverAssignerFunction changeover triggered from {0} so toggling from {1} to {2}.",
                surfaceId,
                currentRank,
                otherRank);
            // Writing the new rank into the layout, rather than keeping it here, means the next
            // press reads this value and toggles back.
            this.dspRankFunction.SetValue(EnumValueEventArgs<Redundancy.RedundancyRank>.GetEnumValueEventArgs(otherRank));
        }
    }
}
