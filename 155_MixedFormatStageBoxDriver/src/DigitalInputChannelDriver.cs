/*
 * Turns a slot and a run of receive pairs into an array of mono input channel drivers.
 * LoadBuilderAndSaveStream walks the pair numbers. GenerateParameter makes one
 * RensaviaAudioChannelDomainsProvider per pair and one driver per entry of
 * RensaviaAudioHelpers.NumbersInPair. Each constructor then derives its channel number from the
 * base class's NetIO index and first NetComponents index. Both the typed and the untyped
 * ISnapshottable interface reach the same extension methods over _parameters, and IOwnable reads
 * its context from the held LocalOwnershipEnforcer.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Receive-side RENSAVIA channel driver; each instance is one mono channel of a stereo pair and can
    /// be owned and snapshotted.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable,
        ISnapshottable<DigitalInputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _conMonBuilder;
        private LocalOwnershipEnforcer _ownershipEnforcer;
        private EnumeratedParametersCollection<DigitalInputParameterId> _parameters;
        private readonly ushort _number;
        private StringDeviceParameter _nameParameter;
        private StringDeviceParameter _labelParameter;

        /// <summary>
        /// The base constructor runs before this body, so the number is computed from NetIO and
        /// NetComponents as they stand after it; First() throws InvalidOperationException if
        /// NetComponents is empty.
        /// </summary>
        private DigitalInputChannelDriver(IProvidesChannelDomains domains) : base(domains)
        {
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource(
            "MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        /// <summary>
        /// This forwards to the enforcer without a null check, so reading the context requires
        /// _ownershipEnforcer to be set.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Builds AudioChannelBuilders for each channel in a slot
        /// </summary>
        /// <param name="slot">Slot that will be used</param>
        /// <param name="firstPair">Number of the first channel pair</param>
        /// <param name="channelCount">Number of channels to support</param>
        /// <returns>An enumeration of AudioChannelBuilders</returns>
        public static DigitalInputChannelDriver[] LoadBuilderAndSaveStream(Slot slot, ushort firstPair, ushort channelCount)
        {
            PriroraAssert.Assert(slot != default(Slot));
            // Pairs run from firstPair for channelCount/2 pairs, so firstPair 1 with channelCount
            // 8 gives pairs 1 to 4. SelectMany flattens each pair's drivers into one array in pair
            // order, and the integer division drops an odd remainder.
            DigitalInputChannelDriver[] result =
                Enumerable.Range(firstPair, channelCount/2)
                .SelectMany(pairNumber => GenerateParameter(slot, pairNumber))
                .ToArray();

            // With two drivers per pair this needs an even channelCount; 7 gives three pairs and
            // six drivers, which fails here.
            PriroraAssert.Assert(result.Length == channelCount, "result.Length == channelCount");
            return result;
        }
        #region ISnapshottable
        /// <summary>
        /// Builds AudioChannelBuilders for each channel in a slot
        /// </summary>
        /// <param name="slot">Slot that will be used.</param>
        /// <param name="pairNumber">Number of the channel pair</param>
        /// <returns>An enumeration of AudioChannelBuilders</returns>
        private static IEnumerable<DigitalInputChannelDriver> GenerateParameter(Slot slot, int pairNumber)
        {
            // One provider is made per pair, with IoStyle.Rx. The cast to uint cannot lose a value
            // because pair numbers start from a ushort and only count upward.
            RensaviaAudioChannelDomainsProvider rensaviaDomainProvider =
                new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, IoStyle.Rx, 1u);

            // Select is lazy, so the drivers are created only when the caller's ToArray
            // enumerates. Both channels of the pair capture this one provider, and each asks it
            // for its own domains.
            return RensaviaAudioHelpers.NumbersInPair.Select(channelNumber =>
                new DigitalInputChannelDriver(rensaviaDomainProvider.GetDomainsProvider(channelNumber)));
        }


        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _conMonBuilder;
        }

        protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalInput.";

        /// <summary>
        ///     Parameters to snapshot.
        /// </summary>
        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.
            SnapshotParameters => _parameters;

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The cast selects the typed interface so the extension reads SnapshotParameters,
            // which means both interfaces share _parameters.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<DigitalInputParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // This applies the snapshot through the same typed path and returns the extension
            // method's bool unchanged.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<DigitalInputParameterId>)this, snapshot);
        }

        #endregion ISnapshottable

        #region Channel Properties

        public override ushort Number => _number;

        public override StringDeviceParameter NameParameter => _nameParameter;

        public override StringDeviceParameter LabelParameter => _labelParameter;

        #endregion Channel Properties

        public override SeverityTraceSource Trace => _trace;

        /// <summary>
        /// Input channels report the InputChannel ownership domain, alongside their IOwnable
        /// implementation.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.InputChannel;
    }
}
