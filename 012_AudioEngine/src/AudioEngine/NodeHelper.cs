/*
 * Lets a display trigger the firmware update of one 051 card. It is registered on the same
 * regularity and card index as the card's version node but accepts broadcast input. On input it
 * starts the updater with the card's current file path and versions and relays the updater's
 * progress to displays as a popup.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.SignalEvent;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal sealed class NodeHelper : AssignerFunction
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("External051CardUpdateFunction", System.Diagnostics.SourceLevels.Information);
        private readonly ContextEditor card;

        public NodeHelper(ContextEditor card) : base(SignalIdType.External051CardFirmwareUpdate.ToString(), AssignerRegularity.External051CardFirmware, AssignerRegularityHelper.ToRegular(AssignerRegularity.External051CardFirmware, card.BlacklightPortIndex), (int)card.CardIndex, DisplayAs.ProgressPopup, null, InputValidity.Broadcast, OutputValidity.SIEng, DisplayUnits.None, LedColourType.Internal, true)
        {
            this.card = card;
        }

        protected override void Input(ValueEventArgs e)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested external 051 card firmware update.");

            // A false result is only logged; nothing is sent to displays for a refused request.
            if (!External051CardFirmwareUpdater.DoUpdate(ReportProgress, (int)card.CardIndex, card.FullFilePath, card.CurrentVersion, card.RequiredVersion))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        } // Input

        /// <summary>
        /// Passed to the updater as its progress callback; show, message and progress go out
        /// unchanged.
        /// </summary>
        private void ReportProgress(bool show, string message, int progress)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(show, message, progress));
        }

    } // NodeHelper
} // namespace AudioEngine
