/*
 * Driver for one GPI input channel: its domains come from a GPI builder given the slot, the
 * channel index and the input style, and it adds only its own trace source.
 */
using DanteStageBox.Driver;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiInputDriver : DanteDeviceIO<GpiInputParameterId>
    {
        #region Construction and destruction

        public GpiInputDriver([NotNull] Slot slot, int channelIndex)
            : base(new GpiChannelDomainsBuilder(slot, channelIndex, IoStyle.Input))
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Static, so every GPI input driver writes to the one shared trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        public override SeverityTraceSource Trace => trace;

        #endregion
    }
}
