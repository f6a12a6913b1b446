namespace AudioEngine
{
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Library class to notify client to start firmware update.
    /// </summary>
    internal sealed class AspectStream : AssignerFunction
    {
        /// <summary>
        /// The external 051 card we are associated with.
        /// </summary>
        private readonly TemplateDesigner external051Card;

        /// <summary>
        /// Initializes a new instance of the AspectStream class.
        /// </summary>
        /// <param name="external051Card">External 051 card information class.</param>
        public AspectStream(TemplateDesigner external051Card)
            : base(
                "External051CardFirmwareUpdate",
                AssignerRegularity.External051CardFirmwareUpdater,
                AssignerRegularityHelper.ToRegular(
                    AssignerRegularity.External051CardFirmwareUpdater,
                    external051Card.BlacklightPortIndex),
                (int)external051Card.CardIndex,
                DisplayAs.ButtonWideCentreText,
                null,
                InputValidity.ValidIfNoSlavesSync,
                OutputValidity.ValidIfNoSlavesSync,
                DisplayUnits.NotADisplay,
                LedColourType.OnOff,
                true)
        {
            this.external051Card = external051Card;
        }

        /// <summary>
        /// Trace severity.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("External051CardUpdateFunction", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Called when firmware update button is pressed on the external 051 tab.
        /// </summary>
        /// <param name="e">Button value.</param>
        protected override void Input(ValueEventArgs e)
        {
            AspectStream.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested external 051 card firmware update.");

            // Update firmware in thread.
            if (!External051CardFirmwareUpdater.DoUpdate(
                this.ReplaceDomain,
                (int)this.external051Card.CardIndex,
                this.external051Card.FullFilePath,
                this.external051Card.CurrentVersion,
                this.external051Card.RequiredVersion))
            {
                AspectStream.Severity.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Send external 051 card update progress to the client.
        /// </summary>
        /// <param name="updateInProgress">True if update in progress, false if completed.</param>
        /// <param name="message">Progress message.</param>
        /// <param name="percentageProgress">Percentage complete.</param>
        private void ReplaceDomain(bool updateInProgress, string message, int percentageProgress)
        {
            this.SendToDisplays(new ProgressPopupValueEventArgs(updateInProgress, message, percentageProgress));
        }
    }
}
