/*
 * Builds the digital input channels of a slot as Dante audio inputs. They are created in pairs,
 * each pair sharing one RensaviaAudioChannelDomainsProvider, and each channel gets a mono channel
 * number derived from its network IO and first network component. Register is the only creator
 * because the constructor is private. Each channel sets up a local ownership enforcer, exposed
 * through IOwnable, and reports NickAndFlags as its ownership domain. The Name and Label lookups
 * assert that the parameter was found.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
        /// <summary>
        /// Cached mono channel number; it is computed once in the constructor and returned by
        /// Number.
        /// </summary>
        private readonly ushort channelNumber;

        private DigitalInputChannelDriver(IProvidesChannelDomains channelTypeDomainProvider): 
            base(channelTypeDomainProvider)
        {
            // Assigned first so that Number already returns the mono number when the enforcer is
            // built and RefreshName runs. GetMonoChannelNumber combines the IO index with the
            // index of the first network component, and First throws if the channel has no
            // components.
            this.channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        #region IOwnable Members

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        #endregion

        /// <summary>
        /// Registers the digital audio inputs with the specified slot.
        /// </summary>
        /// <param name="slot">The Dante slot.</param>
        /// <param name="count">The COUNT of the registered inputs, which must be a multiple of two.</param>
        /// <returns>An array of registered Dante audio inputs.</returns>
        public static DigitalInputChannelDriver[] Register(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null);
            // Loops over pair indices 1 to count/2 and flattens the channels of each pair into one
            // array in pair order; count 8 gives pairs 1 to 4 and eight drivers. Integer division
            // drops a remainder, so an odd count such as 5 yields four drivers and trips the
            // length assertion below.
            DigitalInputChannelDriver[] result = Enumerable.Range(1, count / 2).SelectMany(pair =>
            {
                // One provider per pair is shared by every channel of that pair, and each channel
                // takes its own domains from GetDomainsProvider using its number within the pair.
                RensaviaAudioChannelDomainsProvider provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, RoutingAssignerArgs.IoStyle.Inputs, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new DigitalInputChannelDriver(provider.GetDomainsProvider(number)));
            }).ToArray();
            PriroraAssert.Assert(result.Length == count, "result.Length == channelCount");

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
                // The assertion flags a channel whose Name parameter is missing from its
                // DigitalInputParameterId set.
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get 
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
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

        /// <summary>
        /// Gets the ownership domain id.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            // Ownership for these inputs is checked in the NickAndFlags domain rather than the
            // InputOutputChannels domain used by the analogue inputs.
            get { return DomainId.NickAndFlags; }
        }

        #endregion
    }
}
