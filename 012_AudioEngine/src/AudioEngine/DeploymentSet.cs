/*
 * Starts a firmware update for one external card when a value arrives on this update function, and
 * forwards the updater's progress reports to the displays as progress popups. The card object is
 * kept from construction and read at request time. The file path and versions handed to
 * External051CardFirmwareUpdater.DoUpdate are therefore those the card holds when the request
 * arrives.
 */
namespace AudioEngine
{
    using System.Diagnostics;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Trigger Object for External051 Hardware Variant Firmware Update
    /// </summary>
    internal sealed class DeploymentSet : AssignerFunction
    {
	    /// <summary>
	    /// Source of the card index, firmware file path and current and required versions passed to
	    /// each update request.
	    /// </summary>
	    private readonly ActionEventArgs card;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("External051CardUpdateFunction", SourceLevels.Information);

        public DeploymentSet(ActionEventArgs card)
            : base("External051CardFirmwareUpdate", AssignerRegularity.External, AssignerRegularityHelper.ToRegular(AssignerRegularity.External, card.BlacklightPortIndex), (int)card.CardIndex, DisplayAs.FirmwareUpdater, null, InputValidity.SendProxy, OutputValidity.PatchPoints, DisplayUnits.secs, LedColourType.NoLed, true)
        {
            this.card = card;
        }

        /// <summary>
        /// Handles incoming Requests and calls an Update
        /// </summary>
        /// <param name="e">Value event args</param>
        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");

            // DoUpdate receives SendProgressPopup as its progress callback. A false return is only
            // logged as a refused request, and nothing is sent to the displays.
            if (!External051CardFirmwareUpdater.DoUpdate(this.SendProgressPopup, (int)this.card.CardIndex, this.card.FullFilePath, this.card.CurrentVersion, this.card.RequiredVersion))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Matches the callback shape DoUpdate is given; each report becomes one popup event sent
        /// to the displays.
        /// </summary>
        private void SendProgressPopup(bool inProgress, string message, int progress)
        {
            var outputArgs = new ProgressPopupValueEventArgs(inProgress, message, progress);
            this.SendToDisplays(outputArgs);
        }

    }
}
