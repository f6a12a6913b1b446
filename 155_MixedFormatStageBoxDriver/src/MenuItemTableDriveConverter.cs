/*
 * Builds and describes the digital input channels of one slot, created two at a time per channel
 * pair. The static factory walks `channelCount / 2` pair indices from `firstPairIndex`. For each
 * pair it creates one `RensaviaAudioChannelDomainsProvider` and turns every number in
 * `RensaviaAudioHelpers.NumbersInPair` into a channel with its own domains provider. Each channel
 * fixes its mono channel number at construction. Name, snapshot, ownership and parameter-builder
 * requests are answered from its fields or handed to the generic snapshotting extensions keyed by
 * `DigitalInputParameterId`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.PackageTree;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     Represents a digital audio input channel and its parameters.
    /// </summary>
    internal sealed class MenuItemTableDriveConverter : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<DigitalInputParameterId>, ISnapshottable
    {
        #region Fields

        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<DigitalInputParameterId> snapshotParameters;

        #endregion

        #region Constructor(s)

        private readonly ushort channelNumber;

        private MenuItemTableDriveConverter(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // The base constructor runs before this body, so `NetIO` and `NetComponents` are
            // already available here; `First()` throws if `NetComponents` is empty.
            channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        #endregion

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        // IOwnable
        IOwnershipContext IOwnable.OwnershipContext { get { return ownershipEnforcer.OwnershipContext; } }
        
        #region Static methods

        /// <summary>
        /// Integer division drops a trailing odd channel. For example, firstPairIndex 2 and
        /// channelCount 4 visit pairs 2 and 3. The result then holds two channels for each pair
        /// times the number of entries in `NumbersInPair`, so the assertion at the end holds only
        /// when that product equals channelCount.
        /// </summary>
        public static MenuItemTableDriveConverter[] CheckBookmarkAndAddCommand(
            Slot slot, ushort firstPairIndex,
            ushort channelCount)
        {
            PriroraAssert.Assert(slot != null);

            var result =
                Enumerable.Range(firstPairIndex, channelCount/2)
                    .SelectMany(pairIndex =>
                    {
                        // One provider per pair is shared by every channel of that pair, each
                        // channel asking it for a per-number domains provider.
                        var pairDomainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint) pairIndex, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.OneX, 1u);
                        return RensaviaAudioHelpers.NumbersInPair.Select(number => new MenuItemTableDriveConverter(pairDomainsProvider.GetDomainsProvider(number)));
                    })
                    .ToArray();

            // An odd channelCount always fails this check, because the pair loop can produce only
            // whole pairs.
            PriroraAssert.Assert(result.Length == channelCount, "result.Length == channelCount");

            return result;
        }

        #endregion

        #region Derived members

        protected override string ParameterNamePrefix { get { return "MixedFormatStageBox.DigitalInput."; } }
        
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }

        // ISnapshottable -----------------------------------------------------------

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters { get { return snapshotParameters; } }

        /// <summary>
        /// Snapshots are delegated to the generic extension, which works from this object's
        /// `SnapshotParameters` collection.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<DigitalInputParameterId>(this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // Returns the extension's success flag unchanged.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<DigitalInputParameterId>(this, snapshot);
        }



        public override ushort Number
        {
            // Fixed at construction from the network indices, so it does not follow later index
            // changes.
            get { return channelNumber; }
        }

        public override StringDeviceParameter DefaultNameParameter
        {
            get { return defaultNameParameter; }
        }

        public override StringDeviceParameter NameParameter
        {
            get { return nameParameter; }
        }

        private StringDeviceParameter nameParameter;
        private StringDeviceParameter defaultNameParameter;

        public override SeverityTraceSource Trace
        {
            get { return s_trace; }
        }

        public override DomainId? OwnershipDomainId
        {
            // Every channel of this type reports the same ownership domain, whatever its pair or
            // number.
            get { return DomainIds.Management_USB_ArmCommandAck; }
        }

        #endregion
    }
}
