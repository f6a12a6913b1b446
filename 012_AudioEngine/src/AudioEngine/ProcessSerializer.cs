using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioEngine
{
    /// <summary>
    /// Sound card firmware update function.
    /// </summary>
    internal sealed class ProcessSerializer : AssignerFunction
    {
        #region Fields

        private readonly ClientInvoker firmwareUpdater;

        #endregion Fields

        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External051CardUpdateFunction",
            SourceLevels.Information);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Create a new instance of the sound card firmware update class.
        /// </summary>
        public ProcessSerializer(ClientInvoker firmwareUpdater)
            : base("External051CardFirmwareUpdate",
                AssignerRegularity.Blacklight42PortMemStore,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.Blacklight42PortMemStore, firmwareUpdater.BlacklightPortIndex),
                (int) firmwareUpdater.CardIndex,
                DisplayAs.EXTERNAL_CARD_UPDATE)
        {
            this.firmwareUpdater = firmwareUpdater;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Start a firmware update.
        /// </summary>
        /// <param name="e"> The event argument. </param>
        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");

            // The request is refused when another update is running; the path and versions are
            // those from the latest device status.
            if (
                !External051CardFirmwareUpdater.DoUpdate(GenerateProgressPopup, (int) firmwareUpdater.CardIndex, firmwareUpdater.FullFilePath, firmwareUpdater.CurrentVersion,
                    firmwareUpdater.RequiredVersion))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Generate a progress popup event with the specified parameters.
        /// </summary>
        /// <param name="canceled"> Cancelation state. </param>
        /// <param name="message"> Progress message. </param>
        /// <param name="percent"> Progress percentage. </param>
        private void GenerateProgressPopup(bool canceled, string message, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(canceled, message, percent));
        }

        #endregion Methods
    }
}
