/*
 * Permits card firmware updates only while the system clock's actual sample rate is within 0.01 of
 * 96000, re-checked on every SampleRateChanged. A request first checks that updates are enabled
 * and takes a shared in-progress flag. It then reads the card's image, raises the start event and
 * sends the image as message 73, followed by the update request as message 78. ResourceToken
 * exposes this as a push-button assigner function. It greys out its input while updates are
 * disabled, forwards three-integer input to FreeMenu and sends a progress popup to displays when
 * an update starts.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    /// <summary>
    /// Controls firmware updates based on sample rate.
    /// </summary>
    sealed internal class AssistantEventArgs
    {
        const float RequiredSampleRate = 96000f;
        /// <summary>
        /// Practically an exact match, since 96000.005 passes and 95999.9 does not.
        /// </summary>
        const float SampleRateTolerance = 0.01f;
        private const string Firmware023Path = @"\Firmware023\Firmware023.hex";
        private const string Firmware053Path = @"\Firmware053\Firmware053.hex";
        private const string Firmware041Path = @"\Firmware041\Firmware041.hex";

        /// <summary>
        /// Starts false, so the constructor's first check raises propStoreCollection only if the
        /// current rate already qualifies.
        /// </summary>
        bool mEnabled;
        readonly DspConnections mDspConnections;

        public AssistantEventArgs(DspConnections dspCoreConnections, ClockControl systemClock)
        {
            mDspConnections = dspCoreConnections;
            systemClock.SampleRateChanged += OnSampleRateChanged;
            // Runs before anyone can subscribe, so subscribers must read EnableTeltanex themselves
            // for the starting state.
            UpdateEnabled(systemClock.SampleRate);
        }

        /// <summary>
        /// The A and B variants of a card share one image, and an unknown card throws.
        /// </summary>
        static string GetFirmwarePath(MenuItemAttribute card)
        {
            switch (card)
            {
                case MenuItemAttribute.containerInstance:
                case MenuItemAttribute.logCount:
                    return Firmware023Path;

                case MenuItemAttribute.versionAvailable:
                case MenuItemAttribute.managerList:
                    return Firmware053Path;

                case MenuItemAttribute.categoryHeader:
                    return Firmware041Path;

                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        public bool EnableTeltanex
        {
            get { return mEnabled; }
            private set
            {
                // Raises the change event only on a real transition, not on every rate update.
                if (mEnabled == value)
                    return;

                mEnabled = value;
                OnEnabledChanged();
            }
        }

        private void UpdateEnabled(double newSampleRate)
        {
            EnableTeltanex = IsUpdateSampleRate(newSampleRate);
        }

        private void SendFirmwareImage(byte[] imageData)
        {
            // Allocates the image size plus 1024 bytes, enough for the length prefix; the receiver
            // gets the length first, then the raw bytes.
            var pkt = TxMessage.Allocate(73, imageData.Length + 1024);
            pkt.AddInt(imageData.Length);
            pkt.AddBytes(imageData);
            mDspConnections.ActiveConnection.SendMessage(pkt, false);
        }

        private void SendUpdateRequest(int connectionUniqueId, int dIagnosticsClientId, MenuItemAttribute card, int imageSize)
        {
            // Fixed size, enough for the four integers written below.
            const int totalPacketSize = 128;

            var pkt = TxMessage.Allocate(78, totalPacketSize);
            pkt.AddInt(connectionUniqueId);
            pkt.AddInt(dIagnosticsClientId);
            pkt.AddInt((int) card);

            // Repeats the length of the image sent just before this request.
            pkt.AddInt(imageSize);

            mDspConnections.ActiveConnection.SendMessage(pkt, false);
        }

        public bool FreeMenu(int credentialsCheckerUtilityPortId, int applicationId, MenuItemAttribute card)
        {
            // Throws for an unknown card before the flag is taken, so a bad card value never
            // leaves an update marked in progress.
            TraceUpdateRequest(card);
            // A disabled request returns false without touching the shared flag.
            if (!EnableTeltanex)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as update is not enabled.");
                return false;
            }

            // Takes the shared in-progress flag atomically, so two concurrent requests cannot both
            // start. It is only reset here if reading or sending fails.
            if (Interlocked.CompareExchange(ref ContextList.categoryHeader, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as another update is in progress.");
                return false;
            }

            try
            {
                // The image is read before the start event is raised, so a failed read raises no
                // start event.
                var image = UpdateFileAccess.ReadFileIntoMemory(GetFirmwarePath(card));

                OnUpdateStarted();
                SendFirmwareImage(image);
                // Sent after the image, over the same active connection.
                SendUpdateRequest(credentialsCheckerUtilityPortId, applicationId, card, image.Length);
            }
            catch
            {
                Interlocked.Exchange(ref ContextList.categoryHeader, 0);
                throw;
            }

            // On success the flag stays set, and any later request is refused until it is cleared.
            return true;
        }

        private static void TraceUpdateRequest(MenuItemAttribute card)
        {
            string cardString;
            VersionedComponent requestedComponent;
            switch (card)
            {
                case MenuItemAttribute.containerInstance:
                    cardString = "023 A";
                    requestedComponent = VersionedComponent.Card023;
                    break;
                case MenuItemAttribute.logCount:
                    cardString = "023 B";
                    requestedComponent = VersionedComponent.Card023;
                    break;
                case MenuItemAttribute.versionAvailable:
                    cardString = "053 A";
                    requestedComponent = VersionedComponent.Card053;
                    break;
                case MenuItemAttribute.managerList:
                    cardString = "053 B";
                    requestedComponent = VersionedComponent.Card053;
                    break;
                case MenuItemAttribute.categoryHeader:
                    cardString = "041";
                    requestedComponent = VersionedComponent.Card041;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            // Logs the card label with the version RequiredVersionsCatalogue gives for that card's
            // component.
            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", cardString, RequiredVersionsCatalogue.GetRequiredVersion(requestedComponent));
        }

        /// <summary>
        /// Subscribed to systemClock.SampleRateChanged event.
        /// </summary>
        private void OnSampleRateChanged(ClockControl.SampleRateData newSampleRate)
        {
            // Uses the measured actual rate, not a nominal one.
            UpdateEnabled(newSampleRate.ActualSampleRate);
        }

        static bool IsUpdateSampleRate(double rate)
        {
            return Math.Abs(rate - RequiredSampleRate) < SampleRateTolerance;
        }

        /// <summary>
        /// Raised after the image is loaded and before anything is sent.
        /// </summary>
        public event EventHandler optionsInstance;
        void OnUpdateStarted()
        {
            optionsInstance?.Invoke(this, EventArgs.Empty);
        }

        // The mixer needs to know when firmware update availability changes.
        public event EventHandler propStoreCollection;
        void OnEnabledChanged()
        {
            // Raised on every enable or disable transition.
            propStoreCollection?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Push-button assigner function named "IODoUpdate" that lets a user start a card firmware
    /// update and shows its state.
    /// </summary>
    sealed class ResourceToken : AssignerFunction
    {
        private readonly AssistantEventArgs mFirmwareUpdater;

        public ResourceToken(AssistantEventArgs firmwareUpdater)
            : base("IODoUpdate", AssignerRegularity.Raven, 0, 0, DisplayAs.FunctionButton, null, InputValidity.PushButton, OutputValidity.Normal, DisplayUnits.None, LedColourType.RedGreen, true)
        {
            mFirmwareUpdater = firmwareUpdater;

            mFirmwareUpdater.optionsInstance += FirmwareUpdaterStarted;
            mFirmwareUpdater.propStoreCollection += FirmwareUpdaterStateChanged;

            // Needed because the updater's first enable change happens before this object
            // subscribes.
            SetDisplayStateAndWriteMetering();
        }

        /// <summary>
        /// Validity changed and write metering state.
        /// </summary>
        void SetDisplayStateAndWriteMetering()
        {
            // The button accepts presses only while the updater is enabled and is disabled
            // otherwise.
            SetInputValidity(mFirmwareUpdater.EnableTeltanex ? InputValidity.PushButton : InputValidity.Disabled, true);
        }

        void FirmwareUpdaterStarted(object sender, EventArgs eventArgs)
        {
            // Sent on every update start, whichever card it is for.
            CloseAndClonePane(new ProgressPopupValueEventArgs(true, String.Empty, 0));
        }

        void FirmwareUpdaterStateChanged(object sender, EventArgs eventArgs)
        {
            SetDisplayStateAndWriteMetering();
        }

        /// <summary>
        /// Send an event to the UI.
        /// </summary>
        public void CloseAndClonePane(ProgressPopupValueEventArgs e)
        {
            SendToDisplays(e);
        }

        protected override sealed void Input(ValueEventArgs e)
        {
            // Only integer-list input is acted on; any other input is ignored.
            var intListEvent = e as IntListValueEventArgs;
            if (intListEvent != null)
            {
                var intList = intListEvent.IntListValue;
                // Items 0, 1 and 2 are the port id, the application id and the card code.
                // FreeMenu's result is discarded, and its exceptions propagate out of Input.
                mFirmwareUpdater.FreeMenu(intList[0], intList[1], (MenuItemAttribute)intList[2]);
            }
        }
    }
}
