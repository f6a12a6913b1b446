/*
 * Builds the digital output channels of a slot as Dante audio outputs. They are created in pairs
 * from one RensaviaAudioChannelDomainsProvider per pair, and each is numbered by its mono channel
 * number. Register is the only creator since the constructor is private. Unlike the digital
 * inputs, these channels set up no ownership enforcer and do not call RefreshName. The Name and
 * Label lookups assert that the parameter exists.
 */
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        /// <summary>
        /// Mono number computed once at construction from the network IO index and the first
        /// network component's index; Number returns it.
        /// </summary>
        private readonly ushort channelNumber;

        private DigitalOutputChannelDriver(IProvidesChannelDomains channelTypeDomainProvider): 
            base(channelTypeDomainProvider)
        {
            this.channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Registers the digital audio outputs with the specified slot.
        /// </summary>
        /// <param name="slot">The Dante slot.</param>
        /// <param name="count">The COUNT of the registered outputs. It must be a multiple of 2.</param>
        /// <returns>An array of registered Dante audio outputs.</returns>
        public static DigitalOutputChannelDriver[] Register(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Pair indices run from 1 to count/2 and each pair's channels are appended in order,
            // so count 6 gives pairs 1, 2 and 3 and six drivers. Count must be even, because an
            // odd count loses its last channel to integer division and fails the length check.
            DigitalOutputChannelDriver[] result = Enumerable.Range(1, count / 2).SelectMany(pair =>
            {
                // The cast to uint is safe because each pair index starts at 1 and is never
                // negative.
                RensaviaAudioChannelDomainsProvider provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, RoutingAssignerArgs.IoStyle.Outputs, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new DigitalOutputChannelDriver(provider.GetDomainsProvider(number)));
            }).ToArray();
            PriroraAssert.Assert(result.Length == count);
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null));

            return result;
        }

        #region Overrides

        #region IStageBoxChannelIO Implementation

        /// <summary>
        /// The mono channel number of this channel.
        /// </summary>
        public override ushort Number
        {
            get { return this.channelNumber; }
        }

        #endregion

        #region IDanteChannel Implementation

        public override StringDeviceParameter NameParameter
        {
            get 
            { 
                // A missing Name parameter for this channel's DigitalOutputParameterId set is
                // flagged by the assertion before the value is returned.
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get 
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        #endregion

        #region SeverityTracingBase method

        /// <summary>
        /// Gets the trace source for use when logging severity events.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        #endregion

        #endregion
    }
}
