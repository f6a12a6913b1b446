using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;

namespace AudioEngine
{
    /// <summary>
    /// Firmware update control for cards 041, 023 and 053.
    /// </summary>
    internal sealed class FirmwareUpdateControl
    {
        /// <summary>
        /// The DSP will only allow a firmware update when the sample rate is 96kHz.
        /// </summary>
        private const float RequiredSampleRate = 96000;

        /// <summary>
        /// Tolerance for sample rate comparisons.
        /// </summary>
        private const float SampleRateTolerance = 0.01f;

        /// <summary>
        /// Path to the 023 firmware (slots A and B).
        /// </summary>
        private const string Firmware023Path = @"\Firmware023\Firmware023.hex";

        /// <summary>
        /// Path to the 053 firmware (slots A and B).
        /// </summary>
        private const string Firmware053Path = @"\Firmware053\Firmware053.hex";

        /// <summary>
        /// Path to the 041 firmware.
        /// </summary>
        private const string Firmware041Path = @"\Firmware041\Firmware041.hex";

        /// <summary>
        /// Checks the clock sample rate, allows only one update per process, and sends the firmware
        /// image and then the update command to the active DSP.
        /// </summary>
        private readonly DspConnections connections;

        /// <summary>
        /// Whether the update is currently enabled.
        /// </summary>
        private bool enabled;

        public FirmwareUpdateControl(DspConnections connections, ClockControl clockControl)
        {
            this.connections = connections;
            clockControl.SampleRateChanged += OnSampleRateChanged;
            // The state is set from the current rate at once, so IsEnabled is correct before any
            // rate change arrives.
            UpdateEnabled(clockControl.SampleRate);
        }

        /// <summary>
        /// Gets the path for the hex file relating to the requested card type.
        /// </summary>
        /// <param name="card">The requested card type.</param>
        /// <returns>The path to the hex file.</returns>
        private static String GetFirmwarePath(FirmwareCard card)
        {
            // Both slots of one card type use the same hex file.
            switch (card)
            {
                case FirmwareCard.Card023SlotA:
                case FirmwareCard.Card023SlotB:
                    return FirmwareUpdateControl.Firmware023Path;

                case FirmwareCard.Card053SlotA:
                case FirmwareCard.Card053SlotB:
                    return FirmwareUpdateControl.Firmware053Path;

                case FirmwareCard.Card041:
                    return FirmwareUpdateControl.Firmware041Path;

                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the update is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get { return enabled; }
            private set
            {
                // The event is raised only when the value actually changes.
                if (enabled != value)
                {
                    enabled = value;
                    OnIsEnabledChanged();
                }
            }
        }

        /// <summary>
        /// Automatically enables or disables the Update command.
        /// </summary>
        /// <param name="sampleRate"></param>
        private void UpdateEnabled(Double sampleRate)
        {
            IsEnabled = IsRequiredSampleRate(sampleRate);
        }

        /// <summary>
        /// Writes the firmware data to DSP memory.
        /// </summary>
        /// <param name="bytes"></param>
        private void WriteFirmwareData(Byte[] bytes)
        {
            // Message 73 holds the length followed by the raw bytes. The extra 1024 bytes of
            // capacity leave room beyond the payload.
            TxMessage message = TxMessage.Allocate(73, bytes.Length + 1024);
            message.AddInt(bytes.Length);
            message.AddBytes(bytes);
            connections.ActiveConnection.SendMessage(message, false);
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        private void UpdateFirmware(Int32 connectorIndex, Int32 daisyIndex, FirmwareCard card, Int32 dataLength)
        {
            // Message 78 must come after the data message, since it names the card and the length
            // of the data already written.
            TxMessage message = TxMessage.Allocate(78, 128);
            message.AddInt(connectorIndex);
            message.AddInt(daisyIndex);
            message.AddInt((Int32) card);
            message.AddInt(dataLength);
            connections.ActiveConnection.SendMessage(message, false);
        }

        /// <summary>
        /// Starts the firmware update process.
        /// </summary>
        /// <param name="card">The card to update.</param>
        /// <returns><c>false</c> if the firmware couldn't be updated at this time.</returns>
        public Boolean StartUpdate(Int32 connectorIndex, Int32 daisyIndex, FirmwareCard card)
        {
            LogUpdateRequest(card);

            // If update is not enabled...
            if (!IsEnabled)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }
            // This flag changes only from 0 to 1 here and is never cleared in this class. After
            // one accepted update, later requests are refused until something else resets it.
            Int32 oldValue = System.Threading.Interlocked.CompareExchange(ref ServerOptions.handlerCount, 1, 0);
            if (oldValue != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }
            // Get the firmware hex file as a byte array.
            Byte[] firmwareData = UpdateFileAccess.ReadFileIntoMemory(GetFirmwarePath(card));

            // Listeners are told before the data is sent, so "updated" here means the update was
            // started.
            OnFirmwareUpdated();
            WriteFirmwareData(firmwareData);
            UpdateFirmware(connectorIndex, daisyIndex, card, firmwareData.Length);
            return true;
        }

        /// <summary>
        /// Logging the update.
        /// </summary>
        /// <param name="card"></param>
        private static void LogUpdateRequest(FirmwareCard card)
        {
            String cardName;
            VersionedComponent versionedComponent;

            switch (card)
            {
                case FirmwareCard.Card023SlotA:
                    cardName = "023 A";
                    versionedComponent = VersionedComponent.Card023;
                    break;
                case FirmwareCard.Card023SlotB:
                    cardName = "023 B";
                    versionedComponent = VersionedComponent.Card023;
                    break;
                case FirmwareCard.Card053SlotA:
                    cardName = "053 A";
                    versionedComponent = VersionedComponent.Card053;
                    break;
                case FirmwareCard.Card053SlotB:
                    cardName = "053 B";
                    versionedComponent = VersionedComponent.Card053;
                    break;
                case FirmwareCard.Card041:
                    cardName = "041";
                    versionedComponent = VersionedComponent.Card041;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0,
                String.Format("User requested {0} card firmware update: required version={1}", cardName,
                              RequiredVersionsCatalogue.GetRequiredVersion(versionedComponent)));
        }

        private void OnSampleRateChanged(ClockControl.SampleRateData sampleRateData)
        {
            UpdateEnabled(sampleRateData.ActualSampleRate);
        }

        private static Boolean IsRequiredSampleRate(Double sampleRate)
        {
            // With a tolerance of 0.01, a rate of 96000.005 passes and 96000.02 fails.
            return Math.Abs(sampleRate - FirmwareUpdateControl.RequiredSampleRate) < FirmwareUpdateControl.SampleRateTolerance;
        }

        /// <summary>
        /// Raised when any firmware has been updated.
        /// </summary>
        public event EventHandler FirmwareUpdated;

        /// <summary>
        /// Raises the FirmwareUpdated event.
        /// </summary>
        private void OnFirmwareUpdated()
        {
            EventHandler handler = FirmwareUpdated;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when <see cref="IsEnabled"/> status changes.
        /// </summary>
        public event EventHandler IsEnabledChanged;

        /// <summary>
        /// Raises the IsEnabledChanged event.
        /// </summary>
        private void OnIsEnabledChanged()
        {
            EventHandler handler = IsEnabledChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
