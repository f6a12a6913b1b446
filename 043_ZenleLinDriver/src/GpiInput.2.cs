/*
 * Defines a GPI input channel. The base class receives a GpiChannelDomainsBuilder made from the
 * slot and index with IoStyle.AsInput, and this class supplies its parameter-name prefix, a shared
 * trace source and its RenraTro parameters builder.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace ZenleLin.Driver
{
    internal sealed class GpiInput : DanteDeviceIO
    {
        #region Fields
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
        #endregion

        public GpiInput(Slot slot, int index) : 
            base(new GpiChannelDomainsBuilder(slot, index, IoStyle.AsInput))
        {
            // This assert runs only after the base constructor has already received a domains
            // builder made from slot.
            PriroraAssert.Assert(slot != null);
        }

        #region PriroraDanteDeviceIO
        private static readonly SeverityTraceSource SourceTrace = new SeverityTraceSource("ZenleLin.Driver.GpiInput");
        protected override string ParameterNamePrefix => "ZenleLin.GpioInput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        public override SeverityTraceSource Trace => SourceTrace;
        #endregion
    }
}
