/*
 * GPI input and output channels for a MADI Bridge, plus the builders and factory that produce
 * them. The factory reports the classification it was given and creates a MadiBridgeDeviceDriver
 * for a host and an index. That driver's GPI builder returns four GpiInput or four GpiOutput
 * objects for a slot, depending on the profile's IoStyle, and each takes its domains from
 * GpiChannelDomainsBuilder. GpiOutput is device-exclusive, which is why the driver gathers its
 * ownership context for the macros. Its snapshot calls go through the shared snapshotting
 * extensions keyed by GpiOutputParameterId, and it disposes its ownership enforcer. The diagnostic
 * builder makes one DiagnosticEvent for each event ID and slot it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;


namespace MadiBridge.Driver
{
    /// <summary>
    /// Input GPI channel; its domains are built with IoStyle.Input from the slot and its one-based
    /// index.
    /// </summary>
    internal sealed class GpiInput : DanteDeviceIO
    {
        public GpiInput([NotNull] Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input))
        {
            // The assert runs only after the base constructor has already passed the slot to
            // GpiChannelDomainsBuilder.
            PriroraAssert.Assert(slot != null);
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiBridge.Driver.GpiInput");

        protected override string ParameterNamePrefix
        {
            get
            {
                return "MadiBridge.GpioInput.";
            }
        }

        /// <summary>
        /// The RenraTro parameter builder for this device IO.
        /// </summary>
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        /// <summary>Returns the device parameter builder.</summary>
        [NotNull]
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        public override SeverityTraceSource Trace => trace;
    }

    /// <summary>
    /// Sets of GPIO outputs.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal sealed class GpiOutput : DanteDeviceIO,
        IOwnable,
        ISnapshottable<GpiOutputParameterId>,
        ISnapshottable
    {
        [NotNull]
        private readonly IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        /// <summary>
        /// Source of the context returned by IOwnable.OwnershipContext, and disposed in Dispose.
        /// </summary>
        [NotNull]
        private readonly LocalOwnershipEnforcer ownershipEnforcer;

        /// <summary>
        /// Parameter set read by the generic snapshot extensions through
        /// ISnapshottable&lt;GpiOutputParameterId&gt;.SnapshotParameters.
        /// </summary>
        [NotNull]
        private readonly EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;

        public GpiOutput(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output))
        {
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiBridge.Driver.GpiOutput");

        /// <summary>
        /// The null-conditional operator gives a null context, not an exception, when no enforcer
        /// is present.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer?.OwnershipContext;

        protected override string ParameterNamePrefix
        {
            get
            {
                return "MadiBridge.GpioOutput.";
            }
        }

        /// <summary>Returns the device parameter builder.</summary>
        [NotNull]
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>
            .SnapshotParameters
        {
            get
            {
                return snapshotParameters;
            }
        }

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The non-generic interface passes straight to the generic extension, which works on
            // the parameters keyed by GpiOutputParameterId.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<GpiOutputParameterId>(this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // The bool result of the extension is returned unchanged to the caller.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<GpiOutputParameterId>(this, snapshot);
        }

        public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// With this value, the driver's filter in RegisterOwnershipContextsWithMacros selects this
        /// output.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.DeviceExclusive;

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is disposed only on an explicit Dispose, not on the finalizer path
                // where disposing is false.
                if (disposing)
                {
                    ownershipEnforcer?.Dispose();
                }
            }
            finally
            {
                // Placed in finally so the base class is disposed even if disposing the enforcer
                // throws.
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Builds MADI bridge diagnostic event DeviceIO.
    /// </summary>
    internal sealed class MadiBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public MadiBridgeDiagnosticEventsBuilder()
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            // One event object is built for each event ID and slot pair that the base builder
            // requests.
            return new DiagnosticEvent(eventId, slot);
        }
    }

    /// <summary>Driver factory for Madi Bridge devices.</summary>
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
    {
        [NotNull]
        private readonly MadiBridgeDeviceClassification classification;

        internal MadiBridgeDeviceDriverFactory([NotNull] MadiBridgeDeviceClassification classification)
        {
            // Stored as is and returned by DeviceClassification.
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return classification;
            }
        }

        public override Type DeviceType
        {
            get
            {
                return typeof(MadiBridgeDeviceDriver);
            }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // Each call creates a new driver; DeviceType reports the same type.
            return new MadiBridgeDeviceDriver(host, indexOnHost);
        }
    }

    /// <summary>
    /// Builds MADI bridge GPI channel DeviceIOs.
    /// </summary>
    internal sealed class MadiBridgeGpiChannelsBuilder : DeviceIOBuilder
    {
        public MadiBridgeGpiChannelsBuilder()
        {
        }

        public override DeviceIO[] BuildDeviceIO([NotNull] IoFamilyProfile ioFamilyProfile)
        {
            // Unknown raises ArgumentException, and any value outside the named cases raises
            // ArgumentOutOfRangeException.
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Unknown:
                    throw new ArgumentException();
                case IoStyle.Input:
                    // Range(1, 4) yields indices 1, 2, 3 and 4, so a slot gets four inputs
                    // numbered from one. ToArray<DeviceIO> widens the element type to match the
                    // return type.
                    return Enumerable.Range(1, 4)
                        .Select(index => new GpiInput(ioFamilyProfile.Slot, index))
                        .ToArray<DeviceIO>();
                case IoStyle.Output:
                    // Output profiles follow the same pattern and yield four GpiOutput objects,
                    // indices 1 to 4, on the profile's slot.
                    return Enumerable.Range(1, 4)
                        .Select(index => new GpiOutput(ioFamilyProfile.Slot, index))
                        .ToArray<DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
