/*
 * Drives analogue output channels on a slot, with a factory that builds them and getters for each
 * channel's name and label parameters. It adds no gain handlers or ownership state of its own, so
 * beyond these lookups the base output channel carries the behaviour.
 */
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        private AnalogueOutputChannelDriver(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, RoutingAssignerArgs.IoStyle.Output))
        {
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Channels are numbered from 1, so count 2 gives channels 1 and 2 and count 0 an empty
        /// array; the asserts then require exactly count non-null entries.
        /// </summary>
        public static AnalogueOutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var channels = Enumerable.Range(1, count)
                .Select(channelNumber => new AnalogueOutputChannelDriver(slot, channelNumber))
                .ToArray();

            PriroraAssert.Assert(channels.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, channel => channel != null), "returnValue.All(!null)");

            return channels;
        }

        /// <summary>
        /// Both getters assert that the looked-up parameter exists instead of returning null.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public override SeverityTraceSource Trace => Tracer;
    }
}
