/*
 * Overview layer that lists the input path regularities for the current console family. Broadcast
 * consoles get PerChan, plus PerDawChan when DAW control is present. Other consoles get channel,
 * talkback and tone bus, plus the DAW and OSC paths when those options are present. Both arrays
 * are built once during static initialisation, so option changes after that have no effect.
 * GetElementAt defers to the base layer and only adds a verbose trace.
 */
using System.Linq;

using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using static PRIRORA.AssignerLib.Assigner;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib.Layers
{
    public class InputLayer : BaseOverviewLayer
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("InputLayer");

        /// <summary>
        /// The order of the array sets the element order, with PerChan first.
        /// </summary>
        private static readonly AssignerRegularity[] broadcastRegularities = new AssignerRegularity[] { AssignerRegularity.PerChan } //Location matters here (BB before 75)
            .Concat(Options.Options.HasDawControl ? new [] { AssignerRegularity.PerDawChan } : new AssignerRegularity[0]).ToArray();
        private static readonly AssignerRegularity[] regularities = new AssignerRegularity[] { AssignerRegularity.PerChan, AssignerRegularity.PerTalkbackChan, AssignerRegularity.PerToneBus }
            .Concat(Options.Options.HasDawControl ? new[] { AssignerRegularity.PerDawChan } : new AssignerRegularity[0])
            .Concat(Options.Options.SupportsOscControl ? new[] { AssignerRegularity.PerOscControlPath } : new AssignerRegularity[0]).ToArray();

        public InputLayer( bool padded = false )
            : base(padded)
        {
        }

        protected override AssignerRegularity[] GetRegularities()
        {
            // The family is checked on every call, but both candidate arrays are fixed.
            if (Options.Options.IsBroadcastFamily)
            {
                return broadcastRegularities;
            }
            return regularities;
        }

        public override bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag)
        {
            var ret = base.GetElementAt(index, out regular, out regularity, out elementFlag);
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("InputLayer {0} returns {1} {2} {3}", index, ret, regularity, regular));
            return ret;
        }
    }
}
