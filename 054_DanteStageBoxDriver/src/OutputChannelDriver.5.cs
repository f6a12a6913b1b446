/*
 * Drives the receive-side channels of a slot. Build numbers them from one to count, so a count of
 * 8 gives channels 1 to 8 and a count of 0 gives an empty array. Each channel is a single-channel
 * receive domain, and all of them share one trace source.
 */
using System;
using System.Linq;

using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class OutputChannelDriver : AudioChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Private, so Build is the only way to create these channels.
        /// </summary>
        OutputChannelDriver(Slot slot, int number, ParameterRangeBuilder rangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Receive), rangeBuilder)
        {
        }

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver", true);

        public static OutputChannelDriver[] Build(ResourceImporter importer, Slot slot, ushort count)
        {
            return Enumerable.Range(1, count).Select(CreateChannel).ToArray();



            OutputChannelDriver CreateChannel(int number) => new OutputChannelDriver(slot, number, importer.ParameterRangeBuilder);
        }

        public override SeverityTraceSource Trace => trace;
    }

}
