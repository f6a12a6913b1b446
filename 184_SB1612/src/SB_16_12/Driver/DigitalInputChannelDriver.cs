using PRIRORA.TalbeVik.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// B16/12 digital input channel device driver.
    /// </summary>
    /// <remarks>Analogous to
    /// <see cref="AnalogueInputChannelDriver" />.</remarks>
    internal sealed class DigitalInputChannelDriver
        : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<DigitalInputParameterId>
    {
        /// <summary>
        /// Returned as is by GetRenraTroDeviceParametersBuilder, so callers get null while it
        /// is unassigned.
        /// </summary>
        private IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;

        /// <summary>Supports ownership, but is not set if the <see cref="AudioInputChannel.NetIO" />
        /// connection is remote-controlled or remote-owned.</summary>
        private LocalOwnershipEnforcer ownershipEnforcer;

        /// <summary>
        /// Exposed unchanged as the snapshot parameter set; TakeSnapshot and ApplySnapshot act on
        /// the parameters it lists.
        /// </summary>
        private EnumeratedParametersCollection<DigitalInputParameterId> snapshotParameters;

        private readonly ushort number;

        /// <summary>
        /// Returned by DefaultNameParameter; the default name is shared by the connector/channel
        /// pair.
        /// </summary>
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;

        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // The mono number comes from the NetIO index and the first net component's index, so
            // the base constructor must have set both; NetComponents must not be empty or First
            // throws.
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index,
                this.NetComponents.First().Index);
        }

        #region instance life cycle

        /// <summary>
        /// One trace source per driver type, shared by every instance and returned by Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.DigitalInputChannelDriver");

        /// <summary>Constructs device drivers with all their automatically initialised
        /// <see cref="DeviceParameter">DeviceParameters</see>.
        /// </summary>
        /// <param name="slot">The parent domain of this device driver's device.</param>
        /// <param name="firstIndex">The index of the first of the channel numbers offered by multichannel devices
        /// for the pair of device driver instances that this call creates.</param>
        /// <param name="count">The number of device driver instances to create in a multichannel device.</param>
        /// <returns>The array of newly constructed device driver instances representing a multichannel device's channel pairs.</returns>
        public static DigitalInputChannelDriver[] Create(Slot slot, ushort firstIndex,
                    ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Count / 2 slot indexes are walked from firstIndex, each yielding one pair of
            // drivers, so an odd count drops its last channel and then fails the length check
            // below; a count of 1 yields none.
            var returnValue = Enumerable.Range(firstIndex, count / 2)
                .SelectMany(index =>
                {
                    // One domains provider per slot index is shared by both channels of its pair,
                    // which receive only, so the pair differ only in the channel number passed to
                    // GetDomainsProvider.
                    var digitalInputChannelDomainProviders = new RensaviaAudioChannelDomainsProvider(slot,
                        unchecked((uint)index), RoutingAssignerArgs.IoStyle.RxOnly, 1);
                    // NumbersInPair decides how many drivers each index adds; the length check
                    // below holds only when it gives two.
                    return RensaviaAudioHelpers.NumbersInPair
                        .Select(channelNumber => new DigitalInputChannelDriver(
                            digitalInputChannelDomainProviders.GetDomainsProvider(channelNumber)));
                })
                .ToArray();

            // With count 6 and firstIndex 0, indexes 0, 1 and 2 give three pairs, six drivers in
            // all, matching count.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(returnValue.All(driver => driver != null), "returnValue.All(!null)");
            return returnValue;
        }

        ///<seealso cref="IOwnable.OwnershipContext" />
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer?.OwnershipContext;

        #endregion

        #region identification

        /// <seealso cref="AudioInputChannel.ParameterNamePrefix" />
        protected override string ParameterNamePrefix => "SB_16_12.DigitalInput.";

        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => this.renraTroDeviceParametersBuilder;

        #endregion

        #region Snapshottable

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters
            => this.snapshotParameters;

        /// <summary>
        /// Explicit interface members forward to the base implementations so both the generic and
        /// non-generic snapshot interfaces reach the same state.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

        /// <summary>The number of this input in its device.</summary>
        /// <seealso cref="DigitalInputParameterId.NUMBER" />
        /// <seealso cref="AudioInputChannel.Number" />
        public override ushort Number => this.number;

        /// <summary>The device's writable default name for its connector/channel pair.</summary>
        /// <seealso cref="DigitalInputParameterId.CHANNEL_NAME_BINDING" />
        public override StringDeviceParameter DefaultNameParameter => this.defaultNameParameter;

        /// <summary>The name of the entity currently occupying the input.</summary>
        /// <seealso cref="DigitalInputParameterId.CHANNEL_NAME" />
        public override StringDeviceParameter NameParameter => this.nameParameter;

        /// <summary>
        ///     <see cref="SeverityTraceSource" /> used by this device driver implementation.
        /// </summary>
        /// <seealso cref="AudioInputChannel.Trace" />
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        ///     Switching channels between local and remote control alters the routing onto this
        ///     channel, so its ownership domain is audio switching.
        /// </summary>
        /// <seealso cref="IoOwnershipAssignmentHintSource.OwnershipDomainId">
        ///     <see cref="IoOwnershipAssignmentHintSource.OwnershipDomainId" />
        /// </seealso>
        public sealed override DomainId? OwnershipDomainId => DomainId.AudioSwitching;

        #endregion
    }
}
