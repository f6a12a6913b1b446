/*
 * Provides the IO service for GPI inputs. The constructor gives the base class a GPI
 * channel-domain builder for the given slot and channel count, marked as a destination, along with
 * the range builder. The class also supplies its own trace source.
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
    ///     GPI input IO service.
    /// </summary>
    internal sealed class GpiInputIO : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// Passing IoStyle.Destination to this builder is the only difference from GpiOutputIO's
        /// constructor, which passes IoStyle.Source.
        /// </summary>
        public GpiInputIO(
            Slot slot,
            int channelCount,
            ParameterRangeBuilder rangeBuilder)
            : base(
                 new GpiChannelDomainsBuilder(slot, channelCount, IoStyle.Destination),
                 rangeBuilder)
        {
        }

        /// <summary>
        /// Static, so one trace source serves every GPI input IO instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiInput", true);

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }
    }
}
