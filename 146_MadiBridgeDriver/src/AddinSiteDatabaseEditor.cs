/*
 * A GPI input channel device I/O keyed by GpiInputParameterId, whose channel domains come from a
 * GpiChannelDomainsBuilder for the given slot and index with the Input style.
 */
#region

using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;

#endregion

namespace MadiBridge.Driver
{
    internal sealed class AddinSiteDatabaseEditor : DanteDeviceIO<GpiInputParameterId>
    {
        #region Ctor

        public AddinSiteDatabaseEditor(PRIRORA.SolraLor.Domains.Slot slot, int index)
            : base(
                new GpiChannelDomainsBuilder(slot, index, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
        }

        #endregion

        #region Overrides

        public override SeverityTraceSource Trace => trace;
        /// <summary>
        /// Static, so every GPI input channel logs under this one source name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiInput");

        #endregion
    }
}
