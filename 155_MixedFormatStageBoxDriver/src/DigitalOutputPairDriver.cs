/*
 * A transmit-side pair driver built on a GpiChannelDomainsBuilder for the slot and pair number. It
 * adds ownership through a LocalOwnershipEnforcer and snapshots over _parameters. The untyped
 * snapshot calls are cast to the typed interface and reach the shared extension methods. Dispose
 * releases the enforcer before handing over to the base class.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalOutputPairDriver : DanteDeviceIO, IOwnable, ISnapshottable<GpioOutputParameterId>,
        ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _conMonBuilder;
        private LocalOwnershipEnforcer _ownershipEnforcer;
        private EnumeratedParametersCollection<GpioOutputParameterId> _parameters;

        public DigitalOutputPairDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Tx))
        {
        }

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");

        /// <summary>
        /// The null-conditional operator yields null instead of throwing while no enforcer is held.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer?.OwnershipContext;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _conMonBuilder;
        }

        EnumeratedParametersCollection<GpioOutputParameterId> ISnapshottable<GpioOutputParameterId>.SnapshotParameters
            => _parameters;

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<GpioOutputParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<GpioOutputParameterId>)this, snapshot);
        }

        public override SeverityTraceSource Trace => _trace;

        /// <summary>
        /// This driver reports the Monarch ownership domain, where the input channel driver reports
        /// InputChannel.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Monarch;

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if disposing the enforcer throws.
            try
            {
                // Only a call with disposing true touches the enforcer; with disposing false the
                // method goes straight to base.Dispose.
                if (disposing)
                {
                    _ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
