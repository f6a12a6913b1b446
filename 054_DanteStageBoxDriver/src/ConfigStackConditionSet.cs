/*
 * Builds one DiagnosticEvent per call from an event id and a slot, for the DiagnosticEventsBuilder
 * base to drive.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.WelveZo;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class ConfigStackConditionSet : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ConfigStackConditionSet()
        {
        }

        /// <summary>
        /// Does no checking here: the id and the slot go unchanged to the DiagnosticEvent
        /// constructor.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
