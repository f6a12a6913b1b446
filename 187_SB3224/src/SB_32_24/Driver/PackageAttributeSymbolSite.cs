namespace SB_32_24.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.IODevice.Control;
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

    /// <summary>
    /// Implementation of <see cref="AudioInputChannel"/> for the SB_32_24.
    /// </summary>
    internal sealed class PackageAttributeSymbolSite
        : AudioInputChannel
        , ITransmittedChannel
        , IOwnable
        , ISnapshottable<DigitalInputParameterId>
        , ISnapshottable
    {
        #region Fields

        /// <summary>
        /// The base class asks for this builder through GetRenraTroDeviceParametersBuilder, which
        /// returns this field unchanged.
        /// </summary>
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;

        /// <summary>
        /// This enforcer supplies the ownership context through IOwnable. While it is null, that
        /// context reads as null.
        /// </summary>
        private LocalOwnershipEnforcer ownershipEnforcer;

        /// <summary>
        /// This collection is the set that snapshot take and apply iterate over, through the
        /// explicit ISnapshottable members.
        /// </summary>
        private EnumeratedParametersCollection<DigitalInputParameterId> snapshotParameters;

        private readonly ushort number;

        private StringDeviceParameter nameParameter;

        private StringDeviceParameter labelParameter;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAttributeSymbolSite"/> class.
        /// </summary>
        /// <param name="domainsProvider">
        /// Hardware provider implementation of <see cref="IProvidesChannelDomains"/> interface.
        /// </param>
        private PackageAttributeSymbolSite(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // The number is derived from the NetIO index together with the index of the first net
            // component only. The base constructor must already have set up NetIO and
            // NetComponents from the domains provider, and First() throws if NetComponents is
            // empty.
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber(
                this.NetIO.Index, this.NetComponents.First().Index);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Initialize the hardware channel implementations.
        /// </summary>
        /// <param name="slot">
        /// Slot object that holds the domains to be initialized.
        /// </param>
        /// <param name="firstPair">
        /// The first channel pair number in the range of instances.
        /// </param>
        /// <param name="count">
        /// The number of instances to be initialized.
        /// </param>
        /// <returns>
        /// An array of channel driver objects.
        /// </returns>
        public static PackageAttributeSymbolSite[] LoadBuilderAndSaveStream(
            Slot slot, ushort firstPair, ushort count)
        {
            // Every channel is built from this slot, so a null slot is rejected before any pair
            // provider is created.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channels are built two per pair, so count is halved into pairs starting at
            // firstPair. With firstPair 3 and count 8, pairs 3 to 6 give eight channels. An odd
            // count drops its last channel in the integer division, which trips the length check
            // below.
            var returnValue =
                Enumerable.Range(firstPair, count / 2)
                          .SelectMany(
                              pair =>
                                  {
                                      // One domains provider per pair is shared by both channels
                                      // of that pair, so they resolve their domains from the same
                                      // slot and pair number.
                                      var pairProvider = new RensaviaAudioChannelDomainsProvider(
                                          slot, (uint)pair, IoStyle.Input, 1u);
                                      // The pair's members are produced in NumbersInPair order, so
                                      // the array lists the channels pair by pair and member by
                                      // member within each pair.
                                      return RensaviaAudioHelpers.NumbersInPair.Select(
                                          channel => new PackageAttributeSymbolSite(pairProvider.GetDomainsProvider(channel)));
                                  })
                          .ToArray();

            // This holds only when count is even and NumbersInPair yields exactly two entries. Any
            // other combination produces a length different from count.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            // Callers index straight into the array, so a null entry from any constructor is
            // treated as an invariant failure.
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        /// Gets the specific ownership context on which to operate.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer?.OwnershipContext;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the first part of the parameter name, which is combined with
        /// the channel's number to look up matching channel parameters.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_32_24.DigitalInput.";

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // This returns the stored builder as is, with no lazy creation, so the caller sees
            // null if the field was never set.
            return this.conMonParametersBuilder;
        }

        #endregion

        #region Explicit Interface Members

        /// <summary>
        /// Gets the parameters that take part in snapshots.
        /// </summary>
        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters =>
            this.snapshotParameters;

        /// <inheritdoc />
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The untyped snapshot call is routed to the typed helper so that only parameters
            // keyed by DigitalInputParameterId are captured.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<DigitalInputParameterId>(this);
        }

        /// <inheritdoc />
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // The success flag from the typed helper is passed through unchanged, so this returns
            // false exactly when the helper reports failure.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<DigitalInputParameterId>(this, snapshot);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the channel's hardware instance number.
        /// </summary>
        public override ushort Number => this.number;

        /// <summary>
        /// Gets the channel's name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter => this.nameParameter;

        /// <summary>
        /// Gets the label parameter.
        /// </summary>
        public override StringDeviceParameter LabelParameter => this.labelParameter;

        /// <summary>
        /// Gets the channel trace source.
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Gets a channel's OwnershipDomainId. If null, channel ownership is not supported.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.DigitalInput;

        #endregion

        #region Constants

        /// <summary>
        /// This trace source is static, so every digital input channel writes to the same named
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

        #endregion
    }
}
