/*
 * Analogue output channel driver. Its domains are built from the slot and number with the Feedback
 * I/O style, and it traces to its own source. CreateChannels builds a batch numbered from 1. No
 * channel offset is applied, unlike compensated input channels.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class OutputChannelDriver : AudioChannel<AnalogueOutputParameterId>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        private OutputChannelDriver(Slot slot,
            int number,
            ParameterRangeBuilder parameterRangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Feedback), parameterRangeBuilder)
        {
        }
        
        /// <summary>
        /// Numbers channels 1 through channelCount; a count of zero gives an empty array.
        /// </summary>
        public static OutputChannelDriver[] CreateChannels(ResourceImporter resourceImporter,
            Slot slot,
            ushort channelCount) => Enumerable.Range(1, channelCount).Select(i => new OutputChannelDriver(slot, i, resourceImporter.ParameterRangeBuilder)).ToArray();

        public override SeverityTraceSource Trace => trace;

    }
}
