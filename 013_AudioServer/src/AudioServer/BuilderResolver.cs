/*
 * Assigner function for a delay value that forwards real-valued input to its owning ConfigQueue
 * and rebuilds its legends, inversion and display units whenever the units change. ConfigQueue
 * constructs it and reaches ClearProcess through DeployNetwork, while each real input from the
 * assigner goes back to the queue's DeployWindow, which converts it to a tempo.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class BuilderResolver : RealAssignerFunction
    {
        /// <summary>
        /// Owner that receives every real input through DeployWindow.
        /// </summary>
        private readonly ConfigQueue tempoDelayBlock;
        /// <summary>
        /// When null, the base legend table is returned unchanged.
        /// </summary>
        private string legendSuffix;

        /// <summary>
        /// The DSP delay's assigner, as its owner ConfigQueue calls it: the value and range in ms,
        /// the legend suffix, and the travel acceleration below and above the given values.
        /// </summary>
        public BuilderResolver(string name, AssignerRegularity regularity, int regular, int index, double initialValue,
            double minValue, double maxValue, ConfigQueue tempoDelayBlock, string legendSuffix,
            double accelerateBelow, double accelerateAbove)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsDelay, initialValue, minValue, maxValue,
                accelerateBelow, accelerateAbove)
        {
            this.tempoDelayBlock = tempoDelayBlock;
            this.legendSuffix = legendSuffix;
        }

        /// <summary>
        /// Picks the rate legends for BPM units and the delay legends otherwise, then applies the
        /// suffix if one was given.
        /// </summary>
        private string[] BuildLegends(DisplayUnits units)
        {
            string[] baseLegends = units == DisplayUnits.DisplayUnitsBpm ||
                units == DisplayUnits.DisplayUnitsBpm ? StandardLegends.RateLegends : StandardLegends.FxDelayLegends;

            string[] legends;
            if (this.legendSuffix == null)
            {
                legends = baseLegends;
            }
            else
            {
                // With a suffix the result is one entry longer: entry 0 is the first base legend
                // without suffix, and each base legend with the suffix follows it, so base
                // {"A","B"} with suffix "x" gives {"A","Ax","Bx"}.
                legends = new string[baseLegends.Length + 1];
                legends[0] = baseLegends[0];
                for (int i = 0; i < baseLegends.Length; i++)
                {
                    legends[i + 1] = baseLegends[i] + this.legendSuffix;
                }
            }

            return legends;
        }

        /// <summary>
        /// Order matters: units are set first, then legends chosen for those units replace the old
        /// ones, inversion is switched on only for BPM, and PrepareAgain runs last.
        /// </summary>
        public void ClearProcess(DisplayUnits units)
        {
            base.SetDisplayUnits(units, false);
            base.ReplaceLegends(BuildLegends(units));
            base.SetInverted(units == DisplayUnits.DisplayUnitsBpm || units == DisplayUnits.DisplayUnitsBpm);
            base.PrepareAgain();
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is RealValueEventArgs)
            {
                tempoDelayBlock.DeployWindow(((RealValueEventArgs)e).RealValue);
                return;
            }

            // Touch input is accepted silently; any other input that is not real is only logged as
            // an error and has no effect.
            if (!(e is TouchValueEventArgs))
            {
                ConfigQueue.idInitialized.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DspDelayAssignerFunction received invalid input of type {0}", e.GetType());
            }
        }
    }
}
