/*
 * A transmit-side pair driver built on a GpiChannelDomainsBuilder for the slot and pair number. It
 * does not implement IOwnable, does not override OwnershipDomainId and has no Dispose override. It
 * snapshots through both ISnapshottable interfaces, and the untyped calls are cast to the typed
 * one so the extension methods read _parameters.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalOutputWithoutOwnershipPairDriver : DanteDeviceIO,
        ISnapshottable<GpioOutputWithoutOwnershipParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _conMonBuilder;
        private EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> _parameters;

        public DigitalOutputWithoutOwnershipPairDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Tx))
        {
        }

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");
        /// <summary>
        /// This prefix and the trace name differ from the ownership variant's GpioOutput names.
        /// </summary>
        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutputWithoutOwnership.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _conMonBuilder;
        }

        EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId>
            ISnapshottable<GpioOutputWithoutOwnershipParameterId>.SnapshotParameters => _parameters;

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The cast selects the typed interface, so this snapshot covers only the entries in
            // _parameters.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<GpioOutputWithoutOwnershipParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // This applies the snapshot through the same typed path and returns the extension's
            // bool.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<GpioOutputWithoutOwnershipParameterId>)this, snapshot);
        }

        public override SeverityTraceSource Trace => _trace;
    }
}
