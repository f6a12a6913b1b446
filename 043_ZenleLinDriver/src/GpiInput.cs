/*
 * Describes the input side of a slot's GPI channels as a Dante device IO: the base receives a
 * channel-domain builder for input channels, and the class supplies its own trace source and the
 * "ZenleLin.GpioInput." parameter name prefix.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    internal sealed class GpiInput
        : DanteDeviceIO
    {
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("ZenleLin.Driver.GpiInput");

        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        public GpiInput(Slot slot, int channelCount)
            : base(new GpiChannelDomainsBuilder(slot, channelCount, IoStyle.InputChannels))
        {
            // Runs only after the base constructor has already been handed a builder made from
            // slot.
            PriroraAssert.Assert(slot != null);
        }

        protected override string ParameterNamePrefix => "ZenleLin.GpioInput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.renraTroParametersBuilder;
        }

        public override SeverityTraceSource Trace => trace;
    }
}
