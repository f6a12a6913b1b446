using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Instances of this class fill the IODoUpdate function.
    /// They are (among other things) responsible for
    /// initiating external card firmware updates.
    /// </summary>
    internal sealed class PaneList : AssignerFunction
    {
        private readonly ActivatorManager activatorManager;

        public PaneList(ActivatorManager activatorManager)
            : base(
                  "IODoUpdate",
                  AssignerRegularity.Connector,
                  0,
                  0,
                  DisplayAs.da_btn_wide,
                  (ValueEventArgs)null,
                  InputValidity.VECTOR,
                  OutputValidity.VECTOR,
                  DisplayUnits.du_None,
                  LedColourType.led_none,
                  true)
        {
            this.activatorManager = activatorManager;

            this.activatorManager.UpdatingChanged += this.HandleUpdatingChanged;
            this.activatorManager.CanUpdateChanged += this.HandleCanUpdateChanged;

            // Sets the initial enabled state from CanUpdate, which the activator has already
            // worked out.
            this.HandleConfigFileChanged();
        }

        private void HandleConfigFileChanged()
        {
            this.SetInputValidity(this.activatorManager.CanUpdate ? InputValidity.VECTOR : InputValidity.DISABLED, true);
        }

        private void HandleUpdatingChanged(object sender, EventArgs e)
        {
            // Shows a progress popup with no text and zero progress as soon as an update starts.
            ShowButtonProgress(new ProgressPopupValueEventArgs(true, string.Empty, 0));
        }

        private void HandleCanUpdateChanged(object sender, EventArgs e)
        {
            this.HandleConfigFileChanged();
        }

        public void ShowButtonProgress(ProgressPopupValueEventArgs progressInfo)
        {
            SendToDisplays(progressInfo);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is IntListValueEventArgs vecValEvArgs)
            {
                var args = vecValEvArgs.IntListValue;
                // The vector must hold connector id, card and GroupDictionary value at indices 0
                // to 2.
                activatorManager.PerformComponentUpdate(args[0], args[1], (GroupDictionary)args[2]);
            }
        }
    }

    /// <summary>
    /// Instances of this class provide the main control for performing
    /// external card firmware updates as well as the defines the firmware
    /// update file locations.
    /// </summary>
    internal sealed class ActivatorManager
    {
        /// <summary>
        /// Updates are allowed only while the clock runs at 96 kHz, within a tolerance of 0.01 Hz.
        /// </summary>
        private const float SampleRate96k = 96000.0f;
        private const float SampleRateTolerance = 0.01f;
        private const string Firmware023File = @"\Firmware023\Firmware023.hex";
        private const string Firmware053File = @"\Firmware053\Firmware053.hex";
        private const string Firmware041File = @"\Firmware041\Firmware041.hex";
        private readonly DspConnections dspSocket;

        public event EventHandler UpdatingChanged;
        public event EventHandler CanUpdateChanged;

        public ActivatorManager(DspConnections dspSocket, ClockControl clockControl)
        {
            this.dspSocket = dspSocket;
            clockControl.SampleRateChanged += this.HandleSampleRateChanged;
            // Evaluated once at construction so CanUpdate is correct before the first rate change
            // event.
            this.DetermineCanUpdate(clockControl.SampleRate);
        }

        private static string MapComponentToFileName(GroupDictionary gd)
        {
            switch (gd)
            {
                case GroupDictionary.IO_023A:
                case GroupDictionary.IO_023B:
                    return Firmware023File;
                case GroupDictionary.IO_053A:
                case GroupDictionary.IO_053B:
                    return Firmware053File;
                case GroupDictionary.IO_041:
                    return Firmware041File;
                default:
                    // Any value outside the five GroupDictionary entries throws.
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        public bool CanUpdate
        {
            get { return this.canUpdate; }
            private set
            {
                // The event fires only on a real change, so repeated rate reports at the same rate
                // do not re-raise it.
                if (this.canUpdate == value)
                {
                    return;
                }

                this.canUpdate = value;
                this.OnCanUpdateChanged();
            }
        }

        private bool canUpdate;

        private void DetermineCanUpdate(double sampleRate)
        {
            this.CanUpdate = ReferenceEquals96k(sampleRate);
        }

        // This currently uses a fixed path, assuming that all products will have their updates here.
        public bool PerformComponentUpdate(int connectorID, int card, GroupDictionary gd)
        {
            // Warn on attempts to update the firmware whilst:
            // - the update mechanism is out of 'clearance' or
            // - it's already running.
            LogComponentUpdate(gd);

            if (!this.CanUpdate)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // Atomic test-and-set of the shared flag: only one caller moves it from 0 to 1, any
            // other concurrent request is rejected.
            if (System.Threading.Interlocked.CompareExchange(ref FirmwareUpdateStatus.IsUpdateInProgress, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            // The update sequence does the following:
            //
            // Reads the file specific to the card requested into memory.
            // Sends the update data to the DSP with the IO firmware update data message (73).
            // Sends details of the destination of the update with message (78), with
            // information telling the DSP the length of the data and where it is to be sent to.
            try
            {
                byte[] fileContents = UpdateFileAccess.ReadFileIntoMemory(MapComponentToFileName(gd));

                // Listeners are told before sending so the progress display is up while the data goes
                // out.
                OnUpdatingChanged(); // make sure the 'updating' button pops up
                // The data message 73 must go before destination message 78, which refers to its
                // length.
                this.SendFirmwareFileDataMessage(fileContents);
                this.SendDestinationFirmareCardMessage(connectorID, card, gd, fileContents.Length);
                return true;
            }
            catch
            {
                System.Threading.Interlocked.Exchange(ref FirmwareUpdateStatus.IsUpdateInProgress, 0);
                throw;
            }
        }

        private static void LogComponentUpdate(GroupDictionary gd)
        {
            string name;
            VersionedComponent vc;

            switch (gd)
            {
                case GroupDictionary.IO_023A:
                    name = "023 A";
                    vc = VersionedComponent.Card023;
                    break;
                case GroupDictionary.IO_023B:
                    name = "023 B";
                    vc = VersionedComponent.Card023;
                    break;
                case GroupDictionary.IO_053A:
                    name = "053 A";
                    vc = VersionedComponent.Card053;
                    break;
                case GroupDictionary.IO_053B:
                    name = "053 B";
                    vc = VersionedComponent.Card053;
                    break;
                case GroupDictionary.IO_041:
                    name = "041";
                    vc = VersionedComponent.Card041;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
            IOFirmwareUpdater.Trace.TraceEvent(
                TraceEventType.Information, 0,
                "User requested {0} card firmware update: required version={1}",
                name, RequiredVersionsCatalogue.GetRequiredVersion(vc));
        }

        private void HandleSampleRateChanged(ClockControl.SampleRateData sampleRateData)
        {
            this.DetermineCanUpdate(sampleRateData.ActualSampleRate);
        }

        private static bool ReferenceEquals96k(double sampleRate)
        {
            // For example 95999.995 is accepted, while 96000.02 is not.
            return (Math.Abs(sampleRate - SampleRate96k) < SampleRateTolerance);
        }

        // Send a new firmware file to the DSP
        private void SendFirmwareFileDataMessage(byte[] fileContents)
        {
            // Allocates 1024 bytes more than the file to leave room for the length prefix.
            TxMessage msg = TxMessage.Allocate(73, fileContents.Length + 1024);
            msg.AddInt(fileContents.Length); // Length of the data
            msg.AddBytes(fileContents); // The file contents
            this.dspSocket.ActiveConnection.SendMessage(msg, false);
        }

        // Send the address information to use for the IO card
        private void SendDestinationFirmareCardMessage(int connectorID, int card, GroupDictionary gd, int FileLength)
        {
            // Four ints fit easily in 128 bytes.
            TxMessage msg = TxMessage.Allocate(78, 128);
            msg.AddInt(connectorID);
            msg.AddInt(card);
            msg.AddInt((int)gd);
            msg.AddInt(FileLength);

            this.dspSocket.ActiveConnection.SendMessage(msg, false);
        }

        // Events for indicating when status may have changed.      
        private void OnUpdatingChanged()
        {
            var handler = UpdatingChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnCanUpdateChanged()
        {
            var handler = CanUpdateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
