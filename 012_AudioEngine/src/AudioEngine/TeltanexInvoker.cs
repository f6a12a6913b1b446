/*
 * Lets a local user start the firmware update of one 051 card slot. Input passes a progress
 * callback, plus the slot number, firmware path and versions of its OptionsLoader, to
 * External051CardFirmwareUpdater.DoUpdate. A false result is only traced, and the request is
 * dropped.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;


namespace AudioEngine
{
    internal sealed class TeltanexInvoker : AssignerFunction
    {
        private static readonly SeverityTraceSource dspTrace = new SeverityTraceSource("External051CardUpdateFunction", SourceLevels.Information);
        private readonly OptionsLoader cardUpdateBlacklightDevice;

        /// <summary>
        /// Registered per port and slot, using the same port conversion and slot number as the
        /// slot's ConditionStack.
        /// </summary>
        public TeltanexInvoker(OptionsLoader cardUpdateBlacklightDevice)
            : base("External051CardFirmwareUpdate",
            AssignerRegularity.BlacklightPortIndex,
            AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPortIndex, cardUpdateBlacklightDevice.BlacklightPortIndex),
            (int)cardUpdateBlacklightDevice.CardIndex,
            DisplayAs.ExternalDspCardFirmwareUpdate,
            inputValue: null,
            readGetClasses: InputValidity.CanOnlyBeLocal,
            saveValueClasses: OutputValidity.CanOnlyGo2Client,
            displayUnits: DisplayUnits.Unknown,
            ledColourType: LedColourType.None,
            isDfltRevertable: true)
        {
            this.cardUpdateBlacklightDevice = cardUpdateBlacklightDevice;
        }

        /// <summary>Input processing method, concrete subclasses should override either this method or, preferably, StoreValid.</summary>
        protected override void Input(ValueEventArgs e)
        {
            dspTrace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
            // Values are read at request time, so they come from the last Single or Twin status
            // handled by the slot. Before any such status, the path is null and both versions are
            // 0.
            if (!External051CardFirmwareUpdater.DoUpdate(ShowProgress, (int)this.cardUpdateBlacklightDevice.CardIndex,
                this.cardUpdateBlacklightDevice.FullFilePath, this.cardUpdateBlacklightDevice.CurrentVersion, this.cardUpdateBlacklightDevice.RequiredVersion))
            {
                dspTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Handed to DoUpdate as the callback; each call sends one progress value to this
        /// function's displays.
        /// </summary>
        private void ShowProgress(bool inProgress, string statusMessage, int percentComplete)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, statusMessage, percentComplete));
        }
    }
}
