/*
 * Represents one general-purpose input of a slot as a Dante device IO whose domains come from a
 * GpiChannelDomainsBuilder set to inputs; it adds only a trace source.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioInputDriver : DanteDeviceIO<GpioInputParameterId>
    {
        /// <summary>
        /// Public, unlike the audio drivers here, so callers create each numbered input directly.
        /// </summary>
        public GpioInputDriver(Slot slot, int number):
            base(new GpiChannelDomainsBuilder(slot, number, RoutingAssignerArgs.IoStyle.Inputs))
        {
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
    }
}
