using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Represents a transmitting channel that does not offer input compensation.
    /// </summary>
    internal sealed class OutputChannelDriver
        : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// One trace source is shared by all output channels.
        /// </summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource(
            "DanteStageBox.Driver.OutputChannelDriver");

        /// <summary>
        /// Constructs an array of <see cref="OutputChannelDriver"/> instances.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> that all instances should be constructed on.</param>
        /// <param name="count">The number of instances that should be constructed.</param>
        /// <returns>The constructed instances.</returns>
        public static OutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            // Every channel is built on this slot, so a null slot would give a whole set of broken
            // channels.
            PriroraAssert.Assert(slot != null, "slot != null");

            // ReSharper disable once CognitiveComplexity
            var channels = Enumerable.Range(1, count)
                .Select(index => new OutputChannelDriver(slot, index))
                .ToArray();

            // The range is 1 to count inclusive, so channel indices are one-based; a count of zero
            // gives an empty array.
            PriroraAssert.Assert(channels.Length == count, "returnValue.Length == count");

            // Each element comes from a constructor call, so this only confirms that the
            // projection returned no nulls.
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, o => o != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return channels;
        }

        /// <summary>
        /// Private, so CreateChannels is the only place output channels are made; the 1 passed to
        /// the builder is a fixed per-channel argument.
        /// </summary>
        private OutputChannelDriver(Slot slot, int index)
            : base(
                new AudioChannelDomainsBuilder(
                    slot,
                    index,
                    1,
                    IoStyle.Transmitter))
        {
        }

        /// <summary>
        /// The node containing the name of this <see cref="OutputChannelDriver"/>.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // The parameter is looked up by id on each read and is expected to exist once the
                // channel domains are built.
                var l = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// The node containing the label of this <see cref="OutputChannelDriver"/>.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var l = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// <see cref="SeverityTraceSource" /> to be used by the <see cref="TempestDevice" /> instance
        /// </summary>
        public override SeverityTraceSource Trace => _trace;
    }
}
