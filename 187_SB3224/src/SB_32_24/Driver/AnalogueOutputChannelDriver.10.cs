using System;
using System.Linq;

using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using AnalogueOutputParameterId = PRIRORA.SB_32_24.AnalogueOutputParameterId;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Driver for one analogue output channel; it has no name handling, gain handlers or ownership
    /// enforcer of its own.
    /// </summary>
    internal sealed class AnalogueOutputChannelDriver : AudioChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Returns an array containing an output driver for each channel on the device.
        /// </summary>
        /// <param name="builderProvider">A provider for parameter builders.</param>
        /// <param name="slot">The ID of the device slot.</param>
        /// <param name="channelCount">The number of channels of this type to return.</param>
        /// <returns>An analogue output driver for each channel.</returns>
        public static AnalogueOutputChannelDriver[] BuildChannels(
            ResourceImporter builderProvider, Slot slot, ushort channelCount)
        {
            // Channels are numbered from 1 to channelCount inclusive; a count of zero gives an
            // empty array.
            return Enumerable.Range(1, channelCount).Select(
                channelNumber => new AnalogueOutputChannelDriver(
                    slot, channelNumber, builderProvider.ParameterRangeBuilder)).ToArray();
        }

        /// <summary>
        /// One trace source shared by all analogue output drivers.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "SB_32_24.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="slot">The ID of the device slot.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <param name="parameterRangeBuilder">The parameter builder to be used.</param>
        private AnalogueOutputChannelDriver(
            Slot slot, int channelNumber, ParameterRangeBuilder parameterRangeBuilder)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Output),
            parameterRangeBuilder)
        {
        }

        /// <summary>
        /// Returns the severity trace source for the AnalogueOutputChannelDriver class.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }
    }
}
