/*
 * Represents one GPI output channel as a Dante device IO that can also be owned, with its
 * ownership placed in the GPO domain. Its domains come from the slot, the GPI number and the
 * output style. The constructor builds a local ownership enforcer once the base is set up, the
 * explicit IOwnable property hands out that enforcer's context, and disposal releases the enforcer
 * before the base.
 */
using PRIRORA.MadiBridge;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

using System;

namespace PRIRORA.MadiBridge.Driver
{
    /// <summary>
    /// GpiOutput
    /// </summary>
    internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        public GpiOutput( Slot slot, Int32 gpiNumber )
            : base( new GpiChannelDomainsBuilder( slot, gpiNumber, IoStyle.Output ) )
        {
            // Runs after the base constructor has completed; the readonly field is set only here,
            // and both the ownership context and Dispose rely on it.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        protected override string ParameterNamePrefix
        {
            get
            {
                return "MadiBridge.GpioOutput.";
            }
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "MadiBridge.Driver.GpiOutput" );

        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }

        public override DomainId? OwnershipDomainId
        {
            get
            {
                // Every output reports the same GPO domain, so all outputs share one ownership
                // domain rather than each having its own.
                return new DomainId?( DomainId.Gpo );
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }

        protected override void Dispose( Boolean disposing )
        {
            // The try/finally makes base disposal run even if disposing the enforcer throws. The
            // enforcer is disposed only on an explicit Dispose, not on the finalizer path.
            try
            {
                if( disposing )
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }

        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;
    }
}
