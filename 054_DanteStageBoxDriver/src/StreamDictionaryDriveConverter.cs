/*
 * Wraps one stage box GPI output as an ownable, snapshottable device. Its channel domains are
 * built in output style, and its ownership domain is fixed to GPIO output. Both snapshot
 * interfaces route to the generic snapshot helpers typed on GpiOutputParameterId. The ownership
 * enforcer is read and disposed through null-conditional access, so an unset enforcer yields a
 * null context and is skipped on disposal.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Driver/proxy class to wrap a Stage Box Gpi Output device within PRIRORACon
    /// </summary>
    sealed class StreamDictionaryDriveConverter :
        DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>, ISnapshottable
    {
        /// <summary>
        /// Shared by all GPI output wrappers.
        /// </summary>
        static readonly SeverityTraceSource DriverTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        IBuildsRenraTroDeviceParameters DeviceParametersBuilder;
        LocalOwnershipEnforcer OwnershipEnforcer;
        /// <summary>
        /// Returned as SnapshotParameters through the generic snapshot interface.
        /// </summary>
        EnumeratedParametersCollection<GpiOutputParameterId> SnapshotParameterCollection;

        /// <summary>
        /// Unlike the GPI input wrapper, this constructor asserts nothing about slot.
        /// </summary>
        public StreamDictionaryDriveConverter(Slot slot,
            int danteDeviceIndex)
            : base(new GpiChannelDomainsBuilder(
                slot,
                danteDeviceIndex,
                IoStyle.Output))
        {
        }

        [NotNull]
        IOwnershipContext IOwnable.OwnershipContext => OwnershipEnforcer?.OwnershipContext;

        protected override string ParameterNamePrefix => "DanteStageBox.GpioOutput.";

        public override IBuildsRenraTroDeviceParameters
            GetRenraTroDeviceParametersBuilder()
        {
            return DeviceParametersBuilder;
        }

        EnumeratedParametersCollection<GpiOutputParameterId>
            ISnapshottable<GpiOutputParameterId>.SnapshotParameters => SnapshotParameterCollection;

        Dictionary<object, object> ISnapshottable.
            TakeSnapshot()
        {
            // The non-generic interface forwards to the generic TakeSnapshot extension, so both
            // interfaces share one path keyed by GpiOutputParameterId.
            return this.TakeSnapshot<GpiOutputParameterId>();
        }

        bool ISnapshottable.
            ApplySnapshot(Snapshot snapshot)
        {
            // Returns whatever boolean the generic ApplySnapshot extension reports for this
            // snapshot.
            return this.ApplySnapshot<GpiOutputParameterId>(snapshot);
        }

        public override SeverityTraceSource Trace => DriverTraceSource;

        /// <summary>
        /// Non-null, so this device always reports the GPIO output ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.GpioOutput;

        /// <summary>
        /// The base Dispose runs even if disposing the enforcer throws. The enforcer is disposed only
        /// when set, as in OwnershipContext.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    OwnershipEnforcer?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
