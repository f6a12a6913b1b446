using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using Component = PRIRORA.SolraLor.Domains.Component;

namespace SB_16_12.Driver
{
    /// <summary>
    /// This driver instance represents a single digital mono input channel, including its names.
    /// </summary>
    internal sealed class DigitalInputChannelDriver: AudioInputChannel,
                                                     ITransmittedChannel,
                                                     IOwnable,
                                                     ISnapshottable<DigitalInputParameterId>
    {
        /// <summary>
        /// One trace source is shared by all digital input channel drivers.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("SB_16_12.Driver.DigitalInputChannelDriver");

        /// <summary>
        /// Prefix of the parameter names of DigitalInputChannelDriver instances.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_16_12.DigitalInput.";

        /// <summary>
        /// Constructor. The mono channel number is taken from the provided domains.
        /// </summary>
        private DigitalInputChannelDriver(IProvidesChannelDomains provider) : base(provider)
        {
            // The mono number is derived from the network IO index and the index of the first
            // component, so both channel drivers of one pair get different numbers only through
            // their component index.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }


        /// <summary>
        /// Creates a driver for each mono channel of the given range of RENSAVIA channel pairs.
        /// </summary>
        public static DigitalInputChannelDriver[] OpenQueueAndFindStore(Slot slot, ushort firstPairIndex, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // count/2 pairs are walked because each RENSAVIA pair yields two mono channels; an odd
            // count drops its last channel and then fails the length check below. Example:
            // firstPairIndex 4, count 6 walks pairs 4, 5 and 6 and returns six drivers.
            DigitalInputChannelDriver[] returnValue = Enumerable.Range(firstPairIndex, count/2)
                                                        .SelectMany(pairIndex =>
                                                                        {
                                                                            // One domains provider is built per RENSAVIA pair and
                                                                            // shared by both mono channels of that pair, which
                                                                            // then take their own domains from it through
                                                                            // GetDomainsProvider.
                                                                            var domains = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairIndex, IoStyle.TransmitInput, 1u);
                                                                            return RensaviaAudioHelpers.NumbersInPair.Select(
                                                                                    numberInPair => new DigitalInputChannelDriver(domains.GetDomainsProvider(numberInPair)));
                                                                        }
                                                                ).ToArray();

            // Holds only when count is even and NumbersInPair yields exactly two entries per pair;
            // otherwise fewer or more drivers than requested were built.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// Yields null while no ownership enforcer has been assigned, so callers must accept a
        /// missing ownership context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer?.OwnershipContext;

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // Forwards the non-generic interface call to the TakeSnapshot extension for this type,
            // which works over SnapshotParameters.
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // Forwards to the ApplySnapshot extension; the returned flag is passed through
            // unchanged.
            return this.ApplySnapshot(snapshot);
        }

        /// <summary>
        /// The mono channel number of this instance.
        /// </summary>
        public override ushort Number => number;

        /// <summary>
        /// The default name for the channel.
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        /// <summary>
        /// The mutable name parameter of the channel.
        /// </summary>
        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Trace source of this driver.
        /// </summary>
        public override SeverityTraceSource Trace => Logger;

        /// <summary>
        /// The parameter ownership domain of the digital inputs.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.DigitalInput;

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;

        private readonly ushort number;
        /// <summary>
        /// These fields are never assigned in this class, so the matching properties return null
        /// unless they are set elsewhere in the class.
        /// </summary>
        private EnumeratedParametersCollection<DigitalInputParameterId> snapshotParameters;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private LocalOwnershipEnforcer ownershipEnforcer;
    }
}
