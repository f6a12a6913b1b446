/*
 * Defines a GPIO input IODevice for one slot position. It builds on the generic Dante device IO
 * base, with GPI channel domains marked as Dante input channels. The only thing it adds is its own
 * diagnostic trace source.
 */
using DanteDotNet.Diagnostics;

using PRIRORA.Severity;

using SolraLor.Domains;

using PRIRORA.IODevice.Control;

using NetworkTypes.RoutingAssignerArgs;

using PRIRORA.TempestDante;
using TempestDante.IODevice;
using TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Stagebox receiver GPIO IODevice driver (processor).
    /// </summary>
    internal sealed class AssistantInfo : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// The domains builder gets the slot and index, so each instance stands for one GPI
        /// position in that slot.
        /// </summary>
        public AssistantInfo(Slot slot, int index, ParameterRangeBuilder rangeBuilder)
            : base(
                new GpiChannelDomainsBuilder(slot, index, IoStyle.DanteInputChannel),
                rangeBuilder)
        {
        }

        #region IODevice.IODevice overrides

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
        #endregion // IODevice.IODevice overrides
    }
}
