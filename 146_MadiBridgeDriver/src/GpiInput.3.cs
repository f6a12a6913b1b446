/*
 * Represents one GPI input channel as a Dante device IO. Its domains are built from its slot, its
 * GPI number and the input style, and its parameter names carry the input prefix.
 */
using PRIRORA.MadiBridge;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

using System;

namespace PRIRORA.MadiBridge.Driver
{
    /// <summary>
    /// GpiInput
    /// </summary>
    internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        public GpiInput( Slot slot, Int32 gpiNumber )
            : base( new GpiChannelDomainsBuilder( slot, gpiNumber, IoStyle.Input ) )
        {
        }

        protected override string ParameterNamePrefix
        {
            get
            {
                return "MadiBridge.GpioInput.";
            }
        }

        /// <summary>
        /// One trace source is shared by all input channels, so their messages cannot be told apart
        /// by source name.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "MadiBridge.Driver.GpiInput" );

        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }
    }
}
