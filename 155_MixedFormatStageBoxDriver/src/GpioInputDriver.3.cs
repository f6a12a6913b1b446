/*
 * Represents one GPIO input on a slot. It is built directly through its public constructor, not
 * through a batch factory, and takes its domains from a GPI domains builder in input style. It
 * adds nothing beyond the base except its own trace source.
 */
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioInputDriver :DanteDeviceIO<GpioInputParameterId>
    {
        public GpioInputDriver(Slot slot, int number, ParameterRangeBuilder parmRangeBuilder)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Input), parmRangeBuilder)
        {
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");
    }
}
