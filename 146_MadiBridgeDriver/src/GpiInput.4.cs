using PRIRORA.WelveZo.AudioFormat;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Takes care of a number of occurances of GPI input channel performance parameters.
    /// Each device comes with four of those, which can each be configured, independently,
    /// with (almost) arbitrary settings.
    /// </summary>
    /// <seealso cref="DanteDeviceIO{TChannelName}"/>
    internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// Static, so all four GPI inputs of every device share one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiInput");

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiInput"/> class.
        /// </summary>
        /// <param name="domain">
        /// The domain.
        /// </param>
        /// <param name="instanceOnHost">
        /// The instance on host.
        /// </param>
        /// <param name="paramGenCache">
        /// A cache containing all standard parameter value generators for those parameters
        /// that have identical ranges/lists of possible values on all/multiple devices and are not
        /// available to the public.
        /// If not applicable in a specific context, simply pass <c>null</c>.
        /// </param>
        public GpiInput(Slot domain, int instanceOnHost, ParameterRangeBuilder paramGenCache)
            : base(new GpiChannelDomainsBuilder(domain, instanceOnHost, IoStyle.Transmit), paramGenCache)
        {
        }

        /// <see cref="DeviceIO{TChannelName}.Trace" />
        public override SeverityTraceSource Trace
        {
            // Returns the shared static source rather than one per instance.
            get { return trace; }
        }
    }
}
