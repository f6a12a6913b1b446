/*
 * Controls firmware upgrades of I/O cards through the active DSP connection. The clock's sample
 * rate switches updates on or off, and every change is reported through EnabledChange.
 * RequestUpgrade logs the request and refuses it when disabled or when the shared in-progress flag
 * is already set. Otherwise it reads the card's hex file, raises RequestUpdate, then sends two
 * messages in order: the file contents, followed by the start-update command.
 */
using System;
using System.Threading;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;

using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal sealed class ToolboxDesigner
    {
        /// <summary>
        /// Updates are allowed only at this sample rate, within allowedSampleRateVariance.
        /// </summary>
        private const float requiredSampleRate = 96000f;
        public const String cmdCuiName = @"\Firmware023\Firmware023Local.hex";
        private const String cmdCeiName = @"\Firmware023\Firmware023External.hex";
        private const String cmdDeiName = @"\Firmware053\Firmware053.hex";
        private const String cmdFpName = @"\Firmware041\Firmware041.hex";
        private const float allowedSampleRateVariance = 0.01f;
        private readonly RequiredVersionsCatalogue requiredVersionsCatalogue;
        private readonly DspConnections connections;
        private bool enabled;

        public ToolboxDesigner(RequiredVersionsCatalogue requiredVersionsCatalogue,
                              DspConnections connections,
                              ClockControl clockControl)
        {
            this.requiredVersionsCatalogue = requiredVersionsCatalogue;
            this.connections = connections;

            clockControl.SampleRateChanged += SampleRateChangedEvent;
            // Sets Enabled from the current rate at construction, because the event covers only
            // later changes.
            SampleRateChangedEvent(clockControl.SampleRate);
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue
        {
            get
            {
                return requiredVersionsCatalogue;
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            private set
            {
                // EnabledChange fires only when the value actually changes.
                if (enabled != value)
                {
                    enabled = value;

                    OnEnabledChange();
                }
            }
        }

        public event EventHandler RequestUpdate;
        public event EventHandler EnabledChange;

        private void SampleRateChangedEvent(ClockControl.SampleRateData data)
        {
            SampleRateChangedEvent(data.ActualSampleRate);
        }

        private void SampleRateChangedEvent(double actualSampleRate)
        {
            Enabled = IsAllowedSampleRate(actualSampleRate);
        }

        private static bool IsAllowedSampleRate(double actualSampleRate)
        {
            // Example: 96000.005 is within the 0.01 margin and enables updates; 96000.02 does not.
            return Math.Abs((actualSampleRate - requiredSampleRate)) < allowedSampleRateVariance;
        }

        private void OnEnabledChange()
        {
            EnabledChange?.Invoke(this, EventArgs.Empty);
        }

        private void OnRequestUpdate()
        {
            RequestUpdate?.Invoke(this, EventArgs.Empty);
        }

        public bool RequestUpgrade(int deviceCount, int connector, PageSet card, bool local)
        {
            // Logging happens before any check, so refused requests are recorded too. An unknown
            // card value throws here even when updates are disabled.
            LogCardUpdateRequest(card, local);

            if (!Enabled)
            {
                IOFirmwareUpdater.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // Sets the shared flag from 0 to 1 atomically, so only one caller can start an update.
            // After a successful send the flag stays 1, and later requests are refused until it is
            // set back to 0.
            if (Interlocked.CompareExchange(ref ActionAttribute.outputCollection, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            try
            {
                // Get the Hex File data.
                byte[] fileData = UpdateFileAccess.ReadFileIntoMemory(File(card, local));

                // Set Update Enabled so that the Update button is set to display 'Updating'.
                OnRequestUpdate();

                // First Mute the Line Outputs, then do the update.
                MuteLineOutputs(fileData);

                // Sends the file size again alongside the slot, after the file data itself has
                // been sent.
                SendUpdateMessage(deviceCount, connector, card, fileData.Length);
            }
            catch
            {
                // Any failure in reading or sending clears the flag before rethrowing, so another
                // upgrade can be tried.
                Interlocked.Exchange(ref ActionAttribute.outputCollection, 0);
                throw;
            }

            return true;
        }

        private void LogCardUpdateRequest(PageSet card, bool local)
        {
            String cardNum;
            VersionedComponent component;

            // Both 023 slots pick the local or external component from the local flag rather than
            // from the slot.
            switch (card)
            {
                case PageSet.local023:
                    cardNum = "023 A";
                    component = local ? VersionedComponent.Card023Local : VersionedComponent.Card023External;
                    break;
                case PageSet.external023:
                    cardNum = "023 B";
                    component = local ? VersionedComponent.Card023Local : VersionedComponent.Card023External;
                    break;
                case PageSet.card053A:
                    cardNum = "053 A";
                    component = VersionedComponent.Card053;
                    break;
                case PageSet.card053B:
                    cardNum = "053 B";
                    component = VersionedComponent.Card053;
                    break;
                case PageSet.card041:
                    cardNum = "041";
                    component = VersionedComponent.Card041;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            IOFirmwareUpdater.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", cardNum, RequiredVersionsCatalogue.GetRequiredVersion(component));
        }

        // Methods for sending messages to the DSP.
        private void MuteLineOutputs(byte[] fileData)
        {
            // Send the message informing DSP to mute and pass the size of the exe file to be sent across.
            TxMessage muteMessage = TxMessage.Allocate(73, fileData.Length + 1024);
            // The payload is the file length as an int followed by the raw file bytes. The
            // allocation leaves 1024 bytes beyond the file length.
            muteMessage.AddInt(fileData.Length);
            muteMessage.AddBytes(fileData);

            // Send the message to the DSP.
            connections.ActiveConnection.SendMessage(muteMessage, false);
        }

        private void SendUpdateMessage(int deviceCount, int connector, PageSet updatingSlot, int fileSize)
        {
            // Send the message informing DSP to start update.
            TxMessage updateMessage = TxMessage.Allocate(78, 128);
            updateMessage.AddInt(deviceCount);
            updateMessage.AddInt(connector);
            // The slot is sent as its enum ordinal; for example, card053A is sent as 3.
            updateMessage.AddInt((int)updatingSlot);
            updateMessage.AddInt(fileSize);

            // Send the message to the DSP.
            connections.ActiveConnection.SendMessage(updateMessage, false);
        }

        /// <summary>
        /// Maps a slot to its firmware file path. Both 023 slots share a choice decided by the
        /// local flag, both 053 slots use the same file, and unknown values throw.
        /// </summary>
        private static string File(PageSet card, bool local)
        {
            switch (card)
            {
                case PageSet.local023:
                case PageSet.external023:
                    return local ? cmdCuiName : cmdCeiName;
                case PageSet.card053A:
                case PageSet.card053B:
                    return cmdDeiName;
                case PageSet.card041:
                    return cmdFpName;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }
    }
}
