/*
 * Turns a slot and a channel count into an array of mono output channel drivers, pair by pair from
 * pair 1. LoadBuilderAndSaveStream walks the pairs. GenerateParameter creates one Tx
 * RensaviaAudioChannelDomainsProvider per pair and one driver per entry of
 * RensaviaAudioHelpers.NumbersInPair. Each constructor takes its channel number from NetIO and the
 * first NetComponents index. Both snapshot interfaces go to the same extension methods over
 * _parameters, and there is no ownership enforcer.
 */
using System.Collections.Generic;
using System.Linq;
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
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Transmit-side RENSAVIA channel driver, one mono channel per instance; it has no ownership, unlike
    /// the input driver.
    /// </summary>
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>,
        ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _conMonBuilder;
        private EnumeratedParametersCollection<DigitalOutputParameterId> _parameters;
        private readonly ushort _number;
        private StringDeviceParameter _nameParameter;
        private StringDeviceParameter _labelParameter;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domains) : base(domains)
        {
            // This is computed once, after the base constructor has run; First() throws
            // InvalidOperationException when NetComponents is empty.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource(
            "MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Builds AudioChannelBuilders for each channel in a slot
        /// </summary>
        /// <param name="slot">Slot that will be used</param>
        /// <param name="channelCount">Number of channels to support</param>
        /// <returns>An enumeration of AudioChannelBuilders</returns>
        public static DigitalOutputChannelDriver[] LoadBuilderAndSaveStream(Slot slot, ushort channelCount)
        {
            PriroraAssert.Assert(slot != default(Slot), "slot != null");
            // Unlike the input side there is no first-pair argument, so pairs always start at 1;
            // channelCount 6 gives pairs 1, 2 and 3.
            DigitalOutputChannelDriver[] result = Enumerable.Range(1, channelCount / 2)
                .SelectMany(pairNumber => GenerateParameter(slot, pairNumber))
                .ToArray();

            // With two drivers per pair this needs an even channelCount; 5 gives two pairs and
            // four drivers and fails here.
            PriroraAssert.Assert(result.Length == channelCount);
            // This checks that no element of the array is null.
            PriroraAssert.Assert(PriroraAssert.ForAll(result, builder => builder != default(DigitalOutputChannelDriver)));
            return result;
        }

        #region ISnapshottable
        /// <summary>
        /// Builds AudioChannelBuilders for each channel in a slot
        /// </summary>
        /// <param name="slot">Slot that will be used.</param>
        /// <param name="pairNumber">Number of the channel pair</param>
        /// <returns>An enumeration of AudioChannelBuilders</returns>
        private static IEnumerable<DigitalOutputChannelDriver> GenerateParameter(Slot slot, int pairNumber)
        {
            // One provider is made per pair with IoStyle.Tx, and both channels of the pair share
            // it through the lambda below.
            RensaviaAudioChannelDomainsProvider rensaviaDomainProvider =
                new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, IoStyle.Tx, 1u);

            // Nothing runs until the caller's ToArray enumerates; each channel number then gets
            // its own domains from the pair's provider.
            return RensaviaAudioHelpers.NumbersInPair.Select(channelNumber =>
                new DigitalOutputChannelDriver(rensaviaDomainProvider.GetDomainsProvider(channelNumber)));
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _conMonBuilder;
        }

        protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalOutput.";

        /// <summary>
        ///     Parameters to snapshot.
        /// </summary>
        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.
            SnapshotParameters => _parameters;

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // Casting to the typed interface makes the extension read SnapshotParameters, so both
            // interfaces share _parameters.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<DigitalOutputParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // This applies the snapshot through the same typed path and returns the extension's
            // result as is.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<DigitalOutputParameterId>)this, snapshot);
        }

        #endregion ISnapshottable

        #region Channel Properties

        public override ushort Number => _number;

        public override StringDeviceParameter NameParameter => _nameParameter;

        public override StringDeviceParameter LabelParameter => _labelParameter;

        #endregion Channel Properties

        public override SeverityTraceSource Trace => _trace;
    }
}
