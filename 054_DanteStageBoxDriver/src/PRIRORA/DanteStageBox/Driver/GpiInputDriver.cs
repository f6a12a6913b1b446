/*
 * Driver for a single GPI input. Its domains are built from the slot and number with the Capture
 * I/O style, and it traces to its own source. Unlike the GPI output driver, it sets no ownership
 * domain and has no ownership enforcer.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiInputDriver : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// This source is shared by every GPI input instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        public GpiInputDriver(Slot slot,
            int number,
            ParameterRangeBuilder parameterRangeBuilder)
            : base(new GpiChannelDomainsBuilder(slot, number, NetworkTypes.RoutingAssignerArgs.IoStyle.Capture), parameterRangeBuilder)
        {
        }

        #region Overrides of Hardware
        
        public override SeverityTraceSource Trace => trace;

        #endregion        
    }
}
