using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// A driver for a single Gpi Input bit. Assumes three contiguous <see cref="GpioDomainChannel"/> objects that represent the switch states.
    /// </summary>
    internal sealed class GpiInputDriver
        : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// One trace source is shared by all GPI inputs.
        /// </summary>
        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        /// <summary>
        /// Constructs a <see cref="GpiInputDriver"/> instance.
        /// </summary>
        public GpiInputDriver(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Receiver))
        {
        }

        /// <inheritdoc />
        public override SeverityTraceSource Trace => _trace;
    }
}
