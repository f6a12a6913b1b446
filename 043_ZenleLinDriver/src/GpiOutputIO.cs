/*
 * Provides the IO service for GPI outputs. The constructor gives the base class a GPI
 * channel-domain builder for the given slot and channel count, marked as a source, along with the
 * range builder. The class also supplies its own trace source.
 */
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    ///     GPO output IO service.
    /// </summary>
    internal sealed class GpiOutputIO : DanteDeviceIO<GpiOutputParameterId>
    {
        /// <summary>
        /// Passing IoStyle.Source to this builder is the only difference from GpiInputIO's
        /// constructor, which passes IoStyle.Destination.
        /// </summary>
        public GpiOutputIO(
            Slot slot,
            int channelCount,
            ParameterRangeBuilder rangeBuilder)
            : base(
                new GpiChannelDomainsBuilder(slot, channelCount, IoStyle.Source),
                rangeBuilder)
        {
        }

        /// <summary>
        /// Static, so one trace source serves every GPI output IO instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput", true);

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }
    }
}
