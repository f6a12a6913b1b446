/*
 * Gates and starts card firmware updates over the active DSP connection. Updates are allowed only
 * while the clock's sample rate sits at 96000. UpdateEnabledChanged is raised whenever that
 * allowance flips. AddXmlFile checks the allowance and atomically claims the shared
 * BitmapTable.wrapperLength flag, then reads the firmware file and raises UpdateEnabledChanging.
 * It then sends the file as one message and a card-load message after it. The flag is released
 * here only when starting the update throws.
 */
using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.TalbeVik.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
    /// <summary>
    /// Member order fixes the integer values, 0 for Card041 up to 4 for Card053B. These values are
    /// cast from input in ReferenceProvider and sent on the wire in SendUpdateMessage, so
    /// reordering changes both.
    /// </summary>
    internal enum UpdateCard
    {
        Card041,
        Card023A,
        Card023B,
        Card053A,
        Card053B,
    }

    internal sealed class SolutionSerializer
    {
        private readonly DspConnections dspConnections;

        public SolutionSerializer(DspConnections dspConnections, ClockControl clockControl)
        {
            this.dspConnections = dspConnections;
            clockControl.SampleRateChanged += this.SampleRateHandler;
            // UpdateEnabled starts false, so this raises UpdateEnabledChanged only if the initial
            // rate is 96000. No subscriber can exist yet at that point.
            this.SetSampleRate(clockControl.SampleRate);
        }

        /// <summary>
        /// Applied as an absolute difference in the rate's own units, not as a fraction of it.
        /// </summary>
        private const float FsTolerance = 0.01f;     // 1%
        private const float FsLimit = 96000;

        private const string Card023A_Hex = @"\Firmware023\Firmware023.hex";
        private const string Card053A_Hex = @"\Firmware053\Firmware053.hex";
        private const string Card041_Hex = @"\Firmware041\Firmware041.hex";

        /// <summary>
        /// The A and B variants of a card type share one firmware file.
        /// </summary>
        private static string GetFirmwareFile(UpdateCard arg)
        {
            switch (arg)
            {
                case UpdateCard.Card023A:
                case UpdateCard.Card023B:
                    return Card023A_Hex;

                case UpdateCard.Card053A:
                case UpdateCard.Card053B:
                    return Card053A_Hex;

                case UpdateCard.Card041:
                    return Card041_Hex;

                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        private void SampleRateHandler(ClockControl.SampleRateData data)
        {
            this.SetSampleRate(data.ActualSampleRate);
        }

        private void SetSampleRate(double newSampleRate)
        {
            // Examples: 96000.0 and 96000.005 enable updates; 48000 and 96000.02 disable them.
            this.UpdateEnabled = Math.Abs(newSampleRate - FsLimit) < FsTolerance;
        }

        private bool currentUpdateEnabled;
        public bool UpdateEnabled
        {
            get { return this.currentUpdateEnabled; }

            private set
            {
                // Returning early means UpdateEnabledChanged fires only on a real transition, not
                // on every rate report.
                if (this.currentUpdateEnabled == value)
                {
                    return;
                }
                this.currentUpdateEnabled = value;
                this.OnUpdateEnabledChanged();
            }
        }

        /// <summary>
        /// Raised from AddXmlFile when an update is about to be sent, not when the enabled state
        /// changes.
        /// </summary>
        public event EventHandler UpdateEnabledChanging;

        private void OnUpdateEnabledChanging()
        {
            var handler = this.UpdateEnabledChanging;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler UpdateEnabledChanged;

        private void OnUpdateEnabledChanged()
        {
            var handler = this.UpdateEnabledChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Prepare the device for updating and return to the controller if the operation succeeded
        /// </summary>
        public bool AddXmlFile(int Arg1, int Arg2, UpdateCard card)
        {
            // Logging comes first, so refused requests are traced too. An unknown card value
            // throws here, before the update flag is touched.
            Log(card);

            if (!this.UpdateEnabled)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as update is not enabled.");
                return false;
            }

            // Atomically claims the single update slot; if the flag is already nonzero, another
            // update holds it and this request is refused. Here it is set back to zero only when
            // the update fails to start.
            if (Interlocked.CompareExchange(ref BitmapTable.wrapperLength, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as another update is in progress.");
                return false;
            }

            try
            {
                // Read the file into memory.
                byte[] fileData = UpdateFileAccess.ReadFileIntoMemory(GetFirmwareFile(card));

                // Raised only after the file read succeeds, so a failed read never opens the
                // progress popup.
                this.OnUpdateEnabledChanging();

                // The firmware data goes first; the card message that follows carries its byte
                // length.
                SendBinaryBlob(fileData);
                SendUpdateMessage(Arg1, Arg2, card, fileData.Length);
                return true;
            }
            catch
            {
                // On success the flag stays at 1, and nothing in this class clears it. Later
                // requests are then refused with the "another update" warning.
                Interlocked.Exchange(ref BitmapTable.wrapperLength, 0);
                throw;
            }
        }

        /// <summary>
        /// Maps the card to a log label and its catalogue component, so the trace records the
        /// required version the user is updating towards.
        /// </summary>
        private static void Log(UpdateCard card)
        {
            string versionDescription;
            VersionedComponent type;
            switch (card)
            {
                case UpdateCard.Card023A:
                    versionDescription = "023 A";
                    type = VersionedComponent.Card023;
                    break;

                case UpdateCard.Card023B:
                    versionDescription = "023 B";
                    type = VersionedComponent.Card023;
                    break;

                case UpdateCard.Card053A:
                    versionDescription = "053 A";
                    type = VersionedComponent.Card053;
                    break;

                case UpdateCard.Card053B:
                    versionDescription = "053 B";
                    type = VersionedComponent.Card053;
                    break;

                case UpdateCard.Card041:
                    versionDescription = "041";
                    type = VersionedComponent.Card041;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0,
                "User requested {0} card firmware update: required version={1}", versionDescription,
                RequiredVersionsCatalogue.GetRequiredVersion(type));
        }

        private void SendBinaryBlob(byte[] data)
        {
            const byte LOAD_FIRMWARE_BMP = 73;

            // Example: a 10000-byte file gives an 11024-byte message, with 1024 bytes of headroom
            // beyond the data.
            int size = data.Length + 1024;                                      // Allow space for message header and data length, followed by data.
            TxMessage message = TxMessage.Allocate(LOAD_FIRMWARE_BMP, size);  // Pool message with size required.
            // Length prefix first, then the raw bytes, so the receiver knows how much data
            // follows.
            message.AddInt(data.Length);
            message.AddBytes(data);
            this.dspConnections.ActiveConnection.SendMessage(message, false);
        }

        private void SendUpdateMessage(int Arg1, int Arg2, UpdateCard card, int size)
        {
            const byte LOAD_FIRMWARE_CARD = 78;

            // 128 bytes comfortably holds the four integer fields added below.
            var message = TxMessage.Allocate(LOAD_FIRMWARE_CARD, 128);
            message.AddInt(Arg1);
            message.AddInt(Arg2);
            // The card travels as its enum integer value, 0 to 4.
            message.AddInt((Int32)card);
            message.AddInt(size);
            this.dspConnections.ActiveConnection.SendMessage(message, false);
        }
    }
}
