/*
 * Represents one GPIO input channel of a slot. Its domains come from GpiChannelDomainsBuilder in
 * input style. It has no ownership enforcer and does not implement IOwnable, so the driver's
 * ownership registration drops it even though it is GPIO IO.
 */
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.ResponseCodes;
using PRIRORA.UtilsLib;

namespace ZenleLin.Driver
{
    internal sealed class ResourceScopeSymbolSite : DanteDeviceIO
    {
        private IBuildsRenraTroDeviceParameters _builder;

        public ResourceScopeSymbolSite(Slot host, int channelNumber)
            : base(new GpiChannelDomainsBuilder(host, channelNumber, IoStyle.Input))
        {
            // The assertion runs only after the base constructor has already passed host to the
            // domains builder.
            PriroraAssert.Assert(host != null);
        }

        /// <summary>
        /// Static and separate from the output channel's source, so input and output tracing can be
        /// filtered apart.
        /// </summary>
        private readonly static SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.GpiInput");

        protected override string ParameterNamePrefix
        {
            get
            {
                return "ZenleLin.GpioInput.";
            }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _builder;
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return _trace;
            }
        }
    }
}
