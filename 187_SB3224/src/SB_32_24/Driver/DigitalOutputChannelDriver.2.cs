/*
 * Builds the drivers for a slot's digital output channels, using the same pair-wise construction
 * as the input side but requesting IoStyle.Output domains and carrying no ownership members. The
 * factory turns count/2 pair numbers starting at dcpIndex into one domains provider each and
 * creates a driver per member of NumbersInPair. It then asserts that the flattened result matches
 * count and has no null entries. The constructor derives each channel's mono number from the
 * network objects the base class sets up.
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
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel,
        ISnapshottable<DigitalOutputParameterId>
    {
        public static DigitalOutputChannelDriver[] OpenSlotAndCreateChannelDrivers(
            Slot slot,
            ushort dcpIndex,
            ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // With dcpIndex 0 and count 4 the pairs are 0 and 1. ToArray materialises the lazy
            // SelectMany, so all drivers exist before the checks.
            var channelDrivers = Enumerable.Range(dcpIndex, count / 2)
                .SelectMany(FindNonAdapterCompoundTypeChannelDrivers)
                .ToArray();

            // This passes only if each pair produced two drivers. An odd count such as 3 gives one
            // pair and fails.
            PriroraAssert.Assert(channelDrivers.Length == count,
                "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(channelDrivers, channel => channel != null),
                "returnValue.All(!null)");

            return channelDrivers;

            IEnumerable<DigitalOutputChannelDriver> FindNonAdapterCompoundTypeChannelDrivers(int channelPairNumber)
            {
                var nonAdapterCompoundTypeDomainsProvider =
                    new RensaviaAudioChannelDomainsProvider(slot, (uint) channelPairNumber,
                        IoStyle.Output, 1);

                return RensaviaAudioHelpers.NumbersInPair.Select(CreateChannelDriverFromDomainsProvider);

                DigitalOutputChannelDriver CreateChannelDriverFromDomainsProvider(ushort channelInPairNumber)
                {
                    var channelDriver = new DigitalOutputChannelDriver(
                        nonAdapterCompoundTypeDomainsProvider.GetDomainsProvider(channelInPairNumber));

                    return channelDriver;
                }
            }
        }

        DigitalOutputChannelDriver(IProvidesChannelDomains providedDomains)
            : base(providedDomains)
        {
            // The base constructor runs first, so NetIO and NetComponents come from
            // providedDomains. First throws on an empty NetComponents.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        protected override string ParameterNamePrefix => "SB_32_24.DigitalOutput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() =>
            _renraTroDeviceParametersBuilder;

        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters =>
            _snapshotParameters;

        /// <summary>
        /// This is an explicit implementation, so this.TakeSnapshot cannot bind back to it and
        /// instead delegates to a TakeSnapshot available on the class type.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() =>
            this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) =>
            this.ApplySnapshot(snapshot);

        public override ushort Number => _number;
        public override StringDeviceParameter DefaultNameParameter => _defaultNameParameter;
        public override StringDeviceParameter NameParameter => _nameParameter;
        public override SeverityTraceSource Trace => Sources.Trace;

        IBuildsRenraTroDeviceParameters _renraTroDeviceParametersBuilder;
        EnumeratedParametersCollection<DigitalOutputParameterId> _snapshotParameters;
        readonly ushort _number;
        StringDeviceParameter _defaultNameParameter;
        StringDeviceParameter _nameParameter;

        static class Sources
        {
            /// <summary>
            /// This is created once, on first use of Sources, and shared by every output driver.
            /// </summary>
            internal static readonly SeverityTraceSource Trace = new SeverityTraceSource(
                "SB_32_24.Driver.DigitalOutputChannelDriver");
        }
    }
}
