namespace SB_32_24.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Implementation of <see cref="AudioOutputChannel"/> for the SB_32_24.
    /// </summary>
    internal sealed class WindowServiceSymbolSite
        : AudioOutputChannel
        , ISnapshottable<DigitalOutputParameterId>
        , ISnapshottable
    {
        #region Fields

        /// <summary>
        /// GetRenraTroDeviceParametersBuilder hands out this field as it stands.
        /// </summary>
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;

        /// <summary>
        /// This collection defines which output parameters are captured and restored by the
        /// snapshot members.
        /// </summary>
        private EnumeratedParametersCollection<DigitalOutputParameterId> snapshotParameters;

        private readonly ushort number;

        private StringDeviceParameter nameParameter;

        private StringDeviceParameter labelParameter;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowServiceSymbolSite"/> class.
        /// </summary>
        /// <param name="domainsProvider">
        /// Device provider implementation of <see cref="IProvidesChannelDomains"/> interface.
        /// </param>
        private WindowServiceSymbolSite(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // The number comes from the NetIO index combined with the first net component's index,
            // so the base constructor must have populated both. First() throws if there are no
            // components.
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
        ///  The first channel pair number in the range of instances.
        /// </param>
        /// <param name="count">
        /// The number of instances to be initialized.
        /// </param>
        /// <returns>
        /// An array of channel driver objects.
        /// </returns>
        public static WindowServiceSymbolSite[] LoadBuilderAndSaveStream(
            Slot slot, ushort firstPair, ushort count)
        {
            // The slot feeds every pair provider, so a null slot is rejected before any channels
            // are built.
            PriroraAssert.Assert(slot != null, "slot != null");

            // count is halved into consecutive pairs starting at firstPair, with two channels per
            // pair. With firstPair 0 and count 4, pairs 0 and 1 give four channels. An odd count
            // loses its last channel and fails the length check.
            var returnValue =
                Enumerable.Range(firstPair, count / 2)
                          .SelectMany(
                              pair =>
                                  {
                                      // One provider per pair is created with the output style and
                                      // shared by both channels of that pair.
                                      var pairProvider = new RensaviaAudioChannelDomainsProvider(
                                          slot, (uint)pair, IoStyle.Output, 1u);
                                      // Channels are produced in NumbersInPair order within each
                                      // pair, and ToArray runs each constructor exactly once.
                                      return RensaviaAudioHelpers.NumbersInPair.Select(
                                          channel => new WindowServiceSymbolSite(pairProvider.GetDomainsProvider(channel)));
                                  })
                          .ToArray();

            // This check holds only for an even count together with two entries in NumbersInPair.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            // Null entries are treated as a broken invariant rather than being filtered out.
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the first part of the parameter name, which is combined with
        /// the channel's number to look up matching channel parameters.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_32_24.DigitalOutput.";

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.conMonParametersBuilder;
        }

        #endregion

        #region Explicit Interface Members

        /// <summary>
        /// Gets the parameters that take part in snapshots.
        /// </summary>
        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters =>
            this.snapshotParameters;

        /// <inheritdoc />
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // Snapshot capture is limited to parameters keyed by DigitalOutputParameterId.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<DigitalOutputParameterId>(this);
        }

        /// <inheritdoc />
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // The result of the typed apply is returned without change.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<DigitalOutputParameterId>(this, snapshot);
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

        #endregion

        #region Constants

        /// <summary>
        /// All digital output channels share this single static trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        #endregion
    }
}
