/*
 * Models one GPI output channel and makes it ownable: it builds its domains with output style and
 * keeps a local ownership enforcer whose context answers IOwnable. The enforcer lives as long as
 * the channel and is disposed before the base.
 */
using PRIRORA.ZenleLin;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace ZenleLin.Driver
{
    sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipFacility;

        public GpiOutput(Slot host, int slotIndex, ParameterRangeBuilder parameterRangeBuilder)
            : base(new GpiChannelDomainsBuilder(host, slotIndex, IoStyle.Output), parameterRangeBuilder)
        {
            // Built in the constructor body, after the base constructor has run, so the enforcer
            // is made from an initialised channel; readonly keeps it fixed for the channel's life.
            ownershipFacility = this.BuildLocalOwnershipEnforcer();
        }

        static readonly SeverityTraceSource TraceInstance = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");
        public override SeverityTraceSource Trace
        {
            get { return TraceInstance; }
        }

        /// <summary>
        /// Always reports the CloseLoop domain for ownership.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.CloseLoop;
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipFacility.OwnershipContext; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipFacility.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
