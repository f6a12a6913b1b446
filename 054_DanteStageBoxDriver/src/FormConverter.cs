/*
 * Represents one GPI channel of a device slot as a Dante device I/O object keyed by
 * GpiInputParameterId, building its parameter domains from the slot and channel index; beyond that
 * it only supplies its own trace source.
 */
using PRIRORA.WelveZo.AudioRouting;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class FormConverter : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// Static, so every instance writes to the same named trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DanteStageBox.Driver.GpiInput", true);

        public FormConverter(Slot slot, int channel, ParameterRangeBuilder rangeBuilder) : base(new GpiChannelDomainsBuilder(slot, channel, IoStyle.Output), rangeBuilder)
        {
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }
    }
}
