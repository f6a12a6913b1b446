/*
 * Defines a GPIO input driver on DanteDeviceIO, built directly through a public constructor from a
 * GpiChannelDomainsBuilder with the slot, number and IoStyle.Input. Unlike the audio channel
 * drivers, it has no factory, naming, ownership or disposal logic, and it adds only its shared
 * trace source.
 */
using JetBrains.Annotations;
using PRIRORA.IODevice.Monitoring.Tracing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Domains.AudioChannelDomains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="DanteDeviceIO{TParameter}" />.
    /// </summary>
    internal sealed class ServerDictionaryDirectoryManager : DanteDeviceIO<GpioInputParameterId>
    {
        /// <summary>
        /// Static, so all GPIO inputs share one source name.
        /// </summary>
        [NotNull]
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

        /// <summary>
        /// Public, so callers create each input one number at a time. All setup is done by the base
        /// class from the builder.
        /// </summary>
        public ServerDictionaryDirectoryManager(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Input))
        {
        }

        /// <summary>
        /// Returns the shared static source.
        /// </summary>
        [NotNull]
        public override SeverityTraceSource Trace => trace;
    }
}
