using System;
using System.Linq;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using RensaviaAudioHelpers = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Models a digital input channel and its parameters.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_16_12.Driver.DigitalInputChannelDriver");

        /// <summary>
        /// Utility method that creates an array of fully initialised <see cref="DigitalInputChannelDriver"/> instances.
        /// </summary>
        /// <param name="slot">The slot to which the input channel should belong.</param>
        /// <param name="count">The number of digital input channels.</param>
        /// <exception cref="Exception">If exceptions thrown by called methods are not handled inside this method.</exception>
        public static DigitalInputChannelDriver[] Create(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channels are created in pairs: count / 2 pairs, and each pair expands to the members
            // of RensaviaAudioHelpers.NumbersInPair. An odd count drops the last channel, which the
            // length assert below then catches.
            DigitalInputChannelDriver[] returnValue = Enumerable
                .Range(1, count / 2)
                .SelectMany
                (pair =>
                {
                    // One provider is created per pair, and both mono channels in that pair take
                    // their domains from it; the pair number starts at 1.
                    RensaviaAudioChannelDomainsProvider provider =
                        new RensaviaAudioChannelDomainsProvider(slot, unchecked((uint)pair), IoStyle.Input, 1u);

                    return RensaviaAudioHelpers.NumbersInPair
                        .Select(monoNumber => new DigitalInputChannelDriver(provider.GetDomainsProvider(monoNumber)));
                })
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, inputChannel => inputChannel != null), "returnValue.All(!null)");

            return returnValue;
        }

        private readonly ushort monoChannelNumber;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
            // The mono number is derived from the pair index and the first component index, and it
            // replaces the base Number so that the two channels of a pair do not report the same
            // number.
            monoChannelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
            // This must run after monoChannelNumber is set and before RefreshName, so that the
            // name and ownership see the final state.
            ownershipEnforcer = (this).BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        /// <inheritdoc />
        public override ushort Number => monoChannelNumber;

        /// <inheritdoc />
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(DigitalInputParameterId.Name);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <inheritdoc />
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(DigitalInputParameterId.Label);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <inheritdoc />
        public override SeverityTraceSource Trace => TraceSource;

        protected override string ParameterNamePrefix => "SB_16_12.DigitalInput.";

        /// <inheritdoc />
        public sealed override DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.DigitalInputChannel;
    }
}
