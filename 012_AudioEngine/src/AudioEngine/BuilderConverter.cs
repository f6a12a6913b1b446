/*
 * Gates in-service card firmware updates on the clock sample rate and starts them by sending
 * messages over the active DSP connection. The constructor subscribes to clock sample-rate changes
 * and seeds CanUpdate from the current rate. After that, every change re-evaluates it, and
 * CanUpdateChanged fires only when the result flips. RequestUpdate traces the request and refuses
 * it when updates are disabled or when the shared ClientEventArgs.activeManager flag is already
 * held. Otherwise it reads the card's image file, raises UpdateStarted, and sends the image
 * message followed by the request message.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;

namespace AudioEngine
{
    internal enum FirmwareSlot
    {
        Slot0 = 0,

        Slot1 = 1,

        Slot2 = 2,

        Slot3 = 3,

        Slot4 = 4
    }

    /// <summary>
    /// Requests card firmware updates and notifies observers of them.
    /// </summary>
    internal sealed class CardFirmwareUpdater
    {
        /// <summary>
        /// Updates are enabled only within the tolerance below of this rate: 96000.005 passes,
        /// while 96000.5 gives a difference of 0.5 and fails.
        /// </summary>
        private const float RequiredSampleRate = 96000;
        private const float SampleRateTolerance = 0.01f;

        /// <summary>
        /// Firmware image files.
        /// </summary>
        private const string Firmware023File = @"\Firmware023\Firmware023.hex";
        private const string Firmware053File = @"\Firmware053\Firmware053.hex";
        private const string Firmware041File = @"\Firmware041\Firmware041.hex";

        readonly DspConnections dspConnections;
        /// <summary>
        /// Backing field for CanUpdate; it starts false and changes only through the CanUpdate
        /// setter, so each flip raises CanUpdateChanged.
        /// </summary>
        bool canUpdate;

		public CardFirmwareUpdater(
                DspConnections connections, 
                ClockControl clockControl)
		{
		    dspConnections = connections;

            // Observe Clock Module SampleRate changes.
		    clockControl.SampleRateChanged +=
		        OnSampleRateChanged;

            // No outside handler can be attached yet, so a flip to true here sets the field
            // without anyone observing the event.
            UpdateCanUpdate(
                clockControl.SampleRate);
		}

	    /// <summary>
        /// Gets the firmware image file for the indicated card.
        /// </summary>
        /// <returns>path of the firmware image file</returns>
        static string GetFirmwareFile(FirmwareUpdateApplication card)
	    {
	        // Slots A and B of the same card type share one image file; any other value throws.
	        switch (card)
	        {
                case FirmwareUpdateApplication.Card023SlotA:
                case FirmwareUpdateApplication.Card023SlotB:
	                return Firmware023File;

                case FirmwareUpdateApplication.Card053SlotA:
                case FirmwareUpdateApplication.Card053SlotB:
	                return Firmware053File;

                case FirmwareUpdateApplication.Card041:
	                return Firmware041File;

	            default:
	                throw new ArgumentOutOfRangeException("card");
	        }
	    }

        /// <summary>
        /// Observable CanUpdate indicates whether an in-service update is possible at the current sample rate.
        /// </summary>
	    public bool CanUpdate
	    {
            get { return canUpdate; } 
            // Assigning the current value again is a no-op, so observers see only real
            // transitions.
            private set
            {
                // Lazy update
                if (canUpdate == value)
                    return;

                // Hook updated value.
                canUpdate = value;

                // Notify observers.
                OnCanUpdateChanged();
            }
        }

	    
        void UpdateCanUpdate(double sampleRate)
	    {
	        CanUpdate =
	            CheckSampleRate(sampleRate);
	    }

        /// <summary>
        /// The payload is the image length as an int followed by the raw bytes; the allocation
        /// allows 1024 bytes beyond the image length.
        /// </summary>
        private void SendFirmwareImage(byte[] memoryImage)
        {
            // Allocate max. sized buffer.
            var messagev = TxMessage.Allocate(
                73,
                memoryImage.Length + 1024);

            messagev.AddInt(memoryImage.Length);
            messagev.AddBytes(memoryImage);

            dspConnections.ActiveConnection.SendMessage(
                messagev,
                false);
        }


        /// <summary>
        /// The payload is four ints in this order: work surface, unit, numeric card value and image
        /// length.
        /// </summary>
        private void SendUpdateRequest(int workSurface, int unit, FirmwareUpdateApplication card, int maxLength)
        {
            var messagev =
                TxMessage.Allocate(
                    78, 128);

            messagev.AddInt(workSurface);
            messagev.AddInt(unit);
            messagev.AddInt((int) card);
            messagev.AddInt(maxLength);

            dspConnections.ActiveConnection.SendMessage(
                messagev,
                false);
        }

	    public bool RequestUpdate(int workSurface, int unit, FirmwareUpdateApplication card)
	    {
	        // Tracing runs before any check, so an undefined card value throws
	        // ArgumentOutOfRangeException here even when updates are disabled.
	        TraceUpdateRequest(card);

	        if (!CanUpdate)
	        {
	            IOFirmwareUpdater.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Ignoring request as update is not enabled.");

	            return false;
	        }

            // CompareExchange sets the shared flag from 0 to 1 atomically and returns the previous
            // value; a nonzero result means another caller already holds it.
            if (Interlocked.CompareExchange(ref ClientEventArgs.activeManager, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Ignoring request as another update is in progress.");

                return false;
            }

            // Read the firmware image file.
            var memoryImage =
                UpdateFileAccess.ReadFileIntoMemory(GetFirmwareFile(card));

            // Notify observers.
            OnUpdateStarted();

            // Initiate the update.
            SendFirmwareImage(memoryImage);
            // The image is sent before the request, and the request repeats the image length read
            // from the file.
            SendUpdateRequest(workSurface, unit, card, memoryImage.Length);

	        return true;
	    }

        /// <summary>
        /// Maps the application to a label and to the component whose required version is looked up
        /// in RequiredVersionsCatalogue for the log line.
        /// </summary>
        private static void TraceUpdateRequest(FirmwareUpdateApplication application)
        {
            string card;
            VersionedComponent expectedVersion;

            switch (application)
            {
                default:
                    throw new ArgumentOutOfRangeException("card");

                case FirmwareUpdateApplication.Card023SlotA:
                    card = "023 A";
                    expectedVersion = VersionedComponent.Card023;
                    break;

                case FirmwareUpdateApplication.Card023SlotB:
                    card = "023 B";
                    expectedVersion = VersionedComponent.Card023;
                    break;

                case FirmwareUpdateApplication.Card053SlotA:
                    card = "053 A";
                    expectedVersion = VersionedComponent.Card053;
                    break;

                case FirmwareUpdateApplication.Card053SlotB:
                    card = "053 B";
                    expectedVersion = VersionedComponent.Card053;
                    break;

                case FirmwareUpdateApplication.Card041:
                    card = "041";
                    expectedVersion = VersionedComponent.Card041;
                    break;
            }

            IOFirmwareUpdater.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "User requested {0} card firmware update: required version={1}",
                card,
                RequiredVersionsCatalogue.GetRequiredVersion(expectedVersion));
        }

        void OnSampleRateChanged(ClockControl.SampleRateData sampleRateData)
        {
            // Uses the actual rate, so a clock that is 0.01 or more away from 96000 disables
            // updates.
            UpdateCanUpdate(sampleRateData.ActualSampleRate);
        }

        static bool CheckSampleRate(double sampleRate)
        {
            return Math.Abs(sampleRate - RequiredSampleRate) < SampleRateTolerance;
        }

        public event EventHandler UpdateStarted;

        void OnUpdateStarted()
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var handler = UpdateStarted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public event EventHandler CanUpdateChanged;

        void OnCanUpdateChanged()
        {
            var handler = CanUpdateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
