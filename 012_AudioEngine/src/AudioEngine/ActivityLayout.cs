/*
 * Exposes the external 051 card firmware update as a one-shot push function for a single card. A
 * press runs External051CardFirmwareUpdater with the card's index, file path and versions, and the
 * updater reports progress back through ReportProgress as popups on displays. The card supplies
 * the regular, taken from its Blacklight port index, and the function index, and its values are
 * read again on every press.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal sealed class ActivityLayout : PRIRORA.AssignerLib.AssignerFunction
    {
        private readonly AssemblyAttribute card;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External051CardUpdateFunction", SourceLevels.Information);
        public ActivityLayout(AssemblyAttribute card)
            : base("External051CardFirmwareUpdate", AssignerRegularity.external, AssignerRegularityHelper.ToRegular(AssignerRegularity.external, card.BlacklightPortIndex), (int)card.CardIndex, DisplayAs.DspFirmwareUpdate, null, InputValidity.pushOneShotExpectMinMax, OutputValidity.required, DisplayUnits.Raw, LedColourType.red, ignoreFirstState: true)
        {
            this.card = card;
        }

        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
            // A false return is treated as another update already running, so the request is only
            // logged and nothing is sent to displays.
            if (!External051CardFirmwareUpdater.DoUpdate(ReportProgress, (int)card.CardIndex, card.FullFilePath, card.CurrentVersion, card.RequiredVersion))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        private void ReportProgress(bool busy, string message, int progress)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(busy, message, progress));
        }
    }
}
