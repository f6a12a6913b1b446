/*
 * Builds the drivers for a slot's digital input channels and exposes each one's number, name
 * parameters, snapshot hooks, ownership context and trace source to the input-channel base class.
 * The static factory walks count/2 pair numbers starting at dcpIndex. It makes one domains
 * provider per pair and one driver for each member of NumbersInPair, then checks the flattened
 * array against count. Each constructor lets the base class resolve its network objects before it
 * derives the mono channel number from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel,
        ITransmittedChannel,
        IOwnable,
        ISnapshottable<DigitalInputParameterId>
    {
        public static DigitalInputChannelDriver[] OpenSlotAndCreateChannelDrivers(
            Slot slot,
            ushort dcpIndex,
            ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Pair numbers run from dcpIndex for count/2 steps, so dcpIndex 4 and count 6 give
            // pairs 4, 5 and 6. ToArray forces the lazy SelectMany, so every driver is constructed
            // here.
            var channelDrivers = Enumerable.Range(dcpIndex, count / 2)
                .SelectMany(FindNonAdapterCompoundTypeChannelDrivers)
                .ToArray();

            // An odd count truncates the range, so 5 gives only two pairs. This check therefore
            // holds only when each pair yields exactly two drivers and count is even. A count of 0
            // yields an empty array and passes.
            PriroraAssert.Assert(channelDrivers.Length == count,
                "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(channelDrivers, channel => channel != null),
                "returnValue.All(!null)");

            return channelDrivers;

            IEnumerable<DigitalInputChannelDriver> FindNonAdapterCompoundTypeChannelDrivers(int channelPairNumber)
            {
                // There is one provider per pair, captured by the inner function, so both channel
                // drivers of a pair get their domains from the same object.
                var nonAdapterCompoundTypeDomainsProvider =
                    new RensaviaAudioChannelDomainsProvider(slot, (uint) channelPairNumber,
                        IoStyle.NonAdapterCompoundType, 1);

                return RensaviaAudioHelpers.NumbersInPair.Select(CreateChannelDriverFromDomainsProvider);

                DigitalInputChannelDriver CreateChannelDriverFromDomainsProvider(ushort channelInPairNumber)
                {
                    var channelDriver = new DigitalInputChannelDriver(
                        nonAdapterCompoundTypeDomainsProvider.GetDomainsProvider(channelInPairNumber));

                    return channelDriver;
                }
            }
        }

        DigitalInputChannelDriver(IProvidesChannelDomains providedDomains)
            : base(providedDomains)
        {
            // This runs after the base constructor, which must already have set NetIO and
            // NetComponents. First throws if NetComponents is empty.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        protected override string ParameterNamePrefix => "SB_32_24.DigitalInput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() =>
            _renraTroDeviceParametersBuilder;

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters =>
            _snapshotParameters;

        /// <summary>
        /// Explicit members are not reachable through this, so the call binds to another
        /// TakeSnapshot visible on the class type instead of recursing.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() =>
            this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) =>
            this.ApplySnapshot(snapshot);

        public override ushort Number => _number;
        public override StringDeviceParameter DefaultNameParameter => _defaultNameParameter;
        public override StringDeviceParameter NameParameter => _nameParameter;

        /// <summary>
        /// Null-conditional access yields a null context while no enforcer is set.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer?.OwnershipContext;
        public override SeverityTraceSource Trace => Sources.Trace;
        public override DomainId? OwnershipDomainId => DomainId.DigitalInput;

        IBuildsRenraTroDeviceParameters _renraTroDeviceParametersBuilder;
        LocalOwnershipEnforcer _ownershipEnforcer;
        EnumeratedParametersCollection<DigitalInputParameterId> _snapshotParameters;
        readonly ushort _number;
        StringDeviceParameter _defaultNameParameter;
        StringDeviceParameter _nameParameter;

        static class Sources
        {
            /// <summary>
            /// This is created once, on first use of Sources, and shared by every input driver.
            /// </summary>
            internal static readonly SeverityTraceSource Trace = new SeverityTraceSource(
                "SB_32_24.Driver.DigitalInputChannelDriver");
        }
    }
}
