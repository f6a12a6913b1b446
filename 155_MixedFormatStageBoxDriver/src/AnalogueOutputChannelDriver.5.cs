/*
 * Drives analogue output channels that keep only the base audio channel behaviour, with no name
 * handling or ownership enforcement of their own.
 */
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueOutputChannelDriver : AudioChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Numbering always starts at 1, so a count of 6 gives channels 1 to 6 and a count of 0
        /// gives an empty array; each channel gets a single output domain on the given slot.
        /// </summary>
        public static AnalogueOutputChannelDriver[] Create(ResourceImporter provider, Slot slot, ushort count)
        {
            return Enumerable.Range(1, count)
                .Select(x => new AnalogueOutputChannelDriver(slot, x, provider.ParameterRangeBuilder)).ToArray();
        }

        private AnalogueOutputChannelDriver(Slot slot, int number, ParameterRangeBuilder parmRangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Output), parmRangeBuilder)
        {
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");
    }
}
