using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// A driver for a single Gpi Output bit. Assumes (3) ComplexDomainChannel objects that represent the switch states.
    /// </summary>
    internal sealed class GpiOutputDriver
        : DanteDeviceIO<GpiOutputParameterId>,
          IOwnable
    {
        /// <summary>
        /// Gives this GPI output its own ownership context, apart from the device's.
        /// </summary>
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> _localOwnershipEnforcer;

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        /// <summary>
        /// Constructs a <see cref="GpiOutputDriver"/> instance.
        /// </summary>
        public GpiOutputDriver(Slot slot, int index)
            : base(
                new GpiChannelDomainsBuilder(
                    slot,
                    index,
                    IoStyle.Transmitter))
        {
            // Built after the base constructor finishes, so the enforcer sees a fully set up IO
            // object.
            _localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <inheritdoc />
        public override SeverityTraceSource Trace => _trace;

        /// <summary>
        /// The domain id for this IODevice or null if it cannot ever have ownership.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.SecondRemote;

        /// <summary>
        /// Explicit implementation: ownership state is reached only through IOwnable.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => _localOwnershipEnforcer.OwnershipContext;

        /// <summary>
        /// Releases the enforcer only on explicit dispose. The finally block makes sure base
        /// cleanup still runs if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
