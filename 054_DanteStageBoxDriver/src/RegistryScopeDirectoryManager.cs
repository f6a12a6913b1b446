/*
 * Drives one GPI input of a stage box, built from GPI channel domains in the input style; unlike
 * the output, it keeps no ownership enforcer and has no dispose override.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiInputDriver : DanteDeviceIO<GpiInputParameterId>
    {
        static readonly SeverityTraceSource traceSource = new("DanteStageBox.Driver.GpiInput");

        /// <summary>
        /// Built with the input I/O style.
        /// </summary>
        public GpiInputDriver(Slot slot, int channelIndex) :
            base(
                new GpiChannelDomainsBuilder(
                    slot,
                    channelIndex,
                    IoStyle.Input))
        {
        }

        /// <summary>
        /// Shares the GPIO prefix family with the output but ends in Input.
        /// </summary>
        protected override string ParameterNamePrefix => "DanteStageBox.GpioInput.";

        public override SeverityTraceSource Trace => traceSource;
    }
}
