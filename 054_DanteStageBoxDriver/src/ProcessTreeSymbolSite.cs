/*
 * Represents one GPI input port of a slot as a Dante device I/O, built through a
 * GpiChannelDomainsBuilder in the four-bits-to-one-channel style. Unlike the GPI output class, it
 * has no ownership or snapshot support; it supplies only its parameter name prefix, its parameters
 * builder and its trace source.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides hardware I/O control access to a DSB GPI input port.
    /// </summary>
    internal sealed class ProcessTreeSymbolSite : DanteDeviceIO
    {
        private static readonly SeverityTraceSource Trace1 = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        private IBuildsRenraTroDeviceParameters parametersBuilder;

        public ProcessTreeSymbolSite(Slot slot, int indexOnHost)
            : base(new GpiChannelDomainsBuilder(slot, indexOnHost, IoStyle.FourBitsToOneChannel))
        {
            // This check runs only after the base constructor has already passed the slot to the
            // domains builder.
            PriroraAssert.Assert(slot != null);
        }

        protected override string ParameterNamePrefix
        {
            get { return "DanteStageBox.GpioInput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.parametersBuilder;
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return Trace1;
            }
        }
    }
}
