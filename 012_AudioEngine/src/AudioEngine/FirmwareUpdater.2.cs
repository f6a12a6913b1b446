/*
 * Sends a firmware file to an I/O card over the active DSP connection, and only while the clock
 * runs at 96 kHz. A clock change event re-evaluates UpdateEnabled, which raises
 * EnabledStateChanged only when the value flips. RequestUpdate first traces the card, then checks
 * the enable state, then takes the shared in-progress flag, reads the file, and sends a data
 * message followed by a start message. Listeners of FirmwareUpdateDataChanged are told just before
 * the data goes out.
 */
using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    sealed internal class FirmwareUpdater
    {
        private const float  TargetSampleRate    = 96000.0f;
        /// <summary>
        /// An update is enabled when the rate is within 0.01 of 96000. For example, 96000.005
        /// qualifies and 95999.9 does not.
        /// </summary>
        private const float  SampleRateTolerance =     0.01f;
        private const string Firmware023Path = "\\Firmware023\\Firmware023.hex";
        private const string Firmware053Path = "\\Firmware053\\Firmware053.hex";
        private const string Firmware041Path = "\\Firmware041\\Firmware041.hex";

        public FirmwareUpdater(DspConnections serviceIOModuleConnections, ClockControl clock)
        {
            this.refDspConnections = serviceIOModuleConnections;

            clock.SampleRateChanged += OnSampleRateChanged;
            // updateEnabled starts false, so this first call raises EnabledStateChanged only if
            // the clock is already at 96 kHz.
            UpdateEnabledState(clock.SampleRate);
        }
        /// <summary>
        /// Maps the card to a file path. previousKeywords uses the 041 file, urlInstance and
        /// generatorCache use the 023 file, and lastUri and childSession use the 053 file. Any
        /// other value throws.
        /// </summary>
        private static string GetFirmwarePath(ControlInfo card)
        {
            switch (card)
            {
                case ControlInfo.previousKeywords:
                    return Firmware041Path;
                case ControlInfo.urlInstance:
                case ControlInfo.generatorCache:
                    return Firmware023Path;
                case ControlInfo.lastUri:
                case ControlInfo.childSession:
                    return Firmware053Path;

                default: throw new ArgumentOutOfRangeException("card");
            }
        }
        public event EventHandler EnabledStateChanged;

        private void OnEnabledStateHasChanged()
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = this.EnabledStateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public bool UpdateEnabled
        {
            get { return updateEnabled; }
            private set
            {
                // Setting the current value again is a no-op, so repeated clock events with the
                // same outcome raise no event.
                if (updateEnabled == value)
                    return;

                updateEnabled = value;

                OnEnabledStateHasChanged();
            }
        }

        private void UpdateEnabledState(double sampleRate)
        {
            UpdateEnabled = IsUpdateSampleRate(sampleRate);
        }

        public event EventHandler FirmwareUpdateDataChanged;

        private void OnFirmwareUpdateDataChanged()
        {
            EventHandler handler = FirmwareUpdateDataChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void SendFirmwareData(byte[] data)
        {
            // The payload is the byte count followed by the raw bytes. The extra 1024 bytes of
            // capacity are added on top of the file size.
            TxMessage message = TxMessage.Allocate(73, data.Length + 1024);
            message.AddInt(data.Length);
            message.AddBytes(data);

            this.refDspConnections.ActiveConnection.SendMessage(message, false);
        }
        /// <summary>
        /// The data length sent here matches the length prefix already sent in the data message.
        /// </summary>
        private void SendStartUpdate(Int32 connector, Int32 chainIndex, ControlInfo card, Int32 dataLength)
        {
            TxMessage message = TxMessage.Allocate(78, 128);
            message.AddInt(connector);
            message.AddInt(chainIndex);
            message.AddInt((int)card);
            message.AddInt(dataLength);

            this.refDspConnections.ActiveConnection.SendMessage(message, false);
        }
        /// <summary>
        /// Returns false when updates are disabled or another update holds the flag. It throws for
        /// a card value outside the five supported ones, and does so inside TraceUpdateRequest,
        /// before the flag is touched.
        /// </summary>
        public Boolean RequestUpdate(Int32 connector, Int32 chainIndex, ControlInfo card)
        {
            TraceUpdateRequest(card);

            if (!UpdateEnabled)
            {
                ((TraceSource)IOFirmwareUpdater.Trace).TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }
            
            // Only one update at a time: the flag goes from 0 to 1 here and is set back to 0
            // in this class only when the firmware file cannot be read.
            if (Interlocked.CompareExchange(ref MethodOptions.previousKeywords, 1, 0) != 0)
            {
                ((TraceSource)IOFirmwareUpdater.Trace).TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            // Any read failure happens after the flag is set, so the flag is cleared before rethrowing.
            byte[] data;
            try
            {
                data = UpdateFileAccess.ReadFileIntoMemory(GetFirmwarePath(card));
            }
            catch
            {
                Interlocked.Exchange(ref MethodOptions.previousKeywords, 0);
                throw;
            }
            
            // Raised before any message is sent, so IODoUpdateFunction resets its progress display
            // before the transfer starts.
            this.OnFirmwareUpdateDataChanged();
            this.SendFirmwareData(data);
            this.SendStartUpdate(connector, chainIndex, card, data.Length);

            return true;
        }
        /// <summary>
        /// Accepts the same five cards as GetFirmwarePath and logs the card label together with the
        /// required version from RequiredVersionsCatalogue.
        /// </summary>
        private static void TraceUpdateRequest(ControlInfo card)
        {
            string text;
            VersionedComponent versionedComponent;
            switch (card)
            {
                case ControlInfo.urlInstance:
                    text = "023 A";
                    versionedComponent = VersionedComponent.Card023;
                    break;
                case ControlInfo.generatorCache:
                    text = "023 B";
                    versionedComponent = VersionedComponent.Card023;
                    break;
                case ControlInfo.lastUri:
                    text = "053 A";
                    versionedComponent = VersionedComponent.Card053;
                    break;
                case ControlInfo.childSession:
                    text = "053 B";
                    versionedComponent = VersionedComponent.Card053;
                    break;
                case ControlInfo.previousKeywords:
                    text = "041";
                    versionedComponent = VersionedComponent.Card041;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            ((TraceSource)IOFirmwareUpdater.Trace).TraceEvent(TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", text, RequiredVersionsCatalogue.GetRequiredVersion(versionedComponent));
        }
        /// <summary>
        /// Uses the actual rate reported by the clock, not a requested one.
        /// </summary>
        private void OnSampleRateChanged(ClockControl.SampleRateData sampleRateData)
        {
            UpdateEnabledState(sampleRateData.ActualSampleRate);
        }
        private static Boolean IsUpdateSampleRate(Double sampleRate)
        {
            return Math.Abs(sampleRate - FirmwareUpdater.TargetSampleRate) < FirmwareUpdater.SampleRateTolerance;
        }

        private readonly DspConnections refDspConnections;
        private bool updateEnabled;
    }
}
