/*
 * Defines a GPIO input device object whose domains come from a GpiChannelDomainsBuilder for the
 * given slot, and whose only addition is a shared trace source.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ServerStackDatabaseEditor : DanteDeviceIO<GpioInputParameterId>
    {
        /// <summary>
        /// Public, unlike the channel types here, so callers construct each GPIO input directly;
        /// firstLog goes to the builder with IoStyle.Input.
        /// </summary>
        public ServerStackDatabaseEditor(Slot outputID, int firstLog)
            : base(new GpiChannelDomainsBuilder(outputID, firstLog, IoStyle.Input))
        {
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
    }
}
