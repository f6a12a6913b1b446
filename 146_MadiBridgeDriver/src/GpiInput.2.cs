/*
 * Represents one GPI input channel of the MADI bridge as a Dante device I/O. Its domains come from
 * a GpiChannelDomainsBuilder for the given slot and index in the input direction.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace MadiBridge.Driver
{
    internal sealed class GpiInput : DanteDeviceIO
    {
        private static readonly SeverityTraceSource GpiTrace =
            new SeverityTraceSource("MadiBridge.Driver.GpiInput");


        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;


        public GpiInput(Slot slot, int index)
            : base(
                    new GpiChannelDomainsBuilder(slot,
                                                 index,
                                                 IoStyle.Input))
        {
            // The slot is checked only after the base constructor has already received it through
            // the domains builder.
            PriroraAssert.Assert(slot != null);
        }


        /// <summary>
        /// Distinct from the "MadiBridge.GpioOutput." prefix used by GpiOutput, so input and output
        /// parameter names stay apart.
        /// </summary>
        protected override string ParameterNamePrefix { get; } = "MadiBridge.GpioInput.";


        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
            => this.renraTroParametersBuilder;


        /// <summary>
        /// All input channels share one static trace source.
        /// </summary>
        public override SeverityTraceSource Trace => GpiTrace;
    }
}
