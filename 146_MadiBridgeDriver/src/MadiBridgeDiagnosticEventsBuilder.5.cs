using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Creates the diagnostic event instances of the device.
    /// </summary>
    /// <seealso cref="DiagnosticEventsBuilder{TDiagnosticEvent}" />
    internal sealed class MadiBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MadiBridgeDiagnosticEventsBuilder"/> class.
        /// </summary>
        /// <param name="resources">
        /// Provides importable dependencies.
        /// </param>
        public MadiBridgeDiagnosticEventsBuilder(ResourceImporter resources)
            : base (resources)
        {
        }

        /// <see cref="DiagnosticEventsBuilder{TDiagnosticEvent}.BuildOne" />
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            // Each event shares the importer's range builder, so common value ranges are not
            // rebuilt per event.
            return new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
        }
    }
}
