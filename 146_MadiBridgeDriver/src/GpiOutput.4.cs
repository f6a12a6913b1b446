using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.IODevice.Control;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Takes care of a number of occurances of GPI output channel performance parameters.
    /// Each device comes with four of those, which can each be configured, independently,
    /// with (almost) arbitrary settings.
    /// </summary>
    /// <seealso cref="DanteDeviceIO{TChannelName}" />
    /// <seealso cref="IOwnable.OwnershipContext" />
    internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiOutput"/> class.
        /// </summary>
        /// <param name="domain">
        /// The domain.
        /// </param>
        /// <param name="instanceOnHost">
        /// The instance on host.
        /// </param>
        /// <param name="paramGenCache">
        /// A cache containing all standard parameter value generators for those parameters
        /// that have identical ranges/lists of possible values on all/multiple devices and are not
        /// available to the public.
        /// If not applicable in a specific context, simply pass <c>null</c>.
        /// </param>
        public GpiOutput(Slot domain, int instanceOnHost, ParameterRangeBuilder paramGenCache)
            : base(new GpiChannelDomainsBuilder(domain, instanceOnHost, IoStyle.Receive), paramGenCache)
        {
            // Built after the base constructor has run, so the channel domains already exist when
            // the enforcer is created from this object.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <see cref="DeviceIO{TChannelName}.Trace" />
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <see cref="DanteDeviceIO.OwnershipDomainId"/>
        public override DomainId? OwnershipDomainId
        {
            // Always reports the added station monitoring domain, so every GPI output is owned
            // through that one domain rather than a per-channel one.
            get { return DomainId.AddedStationMonitoringDomain; }
        }

        /// <see cref="IOwnable.OwnershipContext"/>
        IOwnershipContext IOwnable.OwnershipContext
        {
            // Ownership state lives in the enforcer; the explicit interface keeps it off the
            // public surface of the class.
            get { return ownershipEnforcer.OwnershipContext; }
        }

        /// <see cref="HardwareObject.Dispose(bool)"/>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base class is disposed even if disposing the
            // enforcer throws.
            try
            {
                // The enforcer is managed, so it is released only on an explicit dispose, not from
                // a finalizer.
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
