using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.NetworkUtils.Point;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    ///     Manages the state of external 153 card firmware
    /// </summary>
    internal sealed class MenuItemConverter
    {
        /// <summary>
        /// Firmware updates are only offered when the engine runs at 96 kHz; see
        /// IsSupportedSampleRate.
        /// </summary>
        private const float TargetSampleRate = 96000f;
        private const float SampleRateTolerance = 0.01f;
        private const string Firmware023File = @"\Firmware023\Firmware023.hex";
        private const string Firmware053File = @"\Firmware053\Firmware053.hex";
        private const string Firmware041File = @"\Firmware041\Firmware041.hex";

        private readonly OptionsSerializer settings;

        private bool updateEnabled;


        /// <summary>
        ///     Initializes a new instance of the MenuItemConverter class
        /// </summary>
        /// <param name="settings">Parent backplane</param>
        /// <param name="dspSettings">DspIO settings</param>
        public MenuItemConverter(OptionsSerializer settings, CommandService dspSettings)
        {
            this.settings = settings;
            // Subscribe before reading the current rate so a change during construction is not
            // lost; the initial read sets availability without needing an event.
            dspSettings.rootWrapper += this.OnSampleRateChanged;
            this.UpdateSampleRate(dspSettings.FormatQueue);
        }

        /// <summary>
        ///     Fired whenever the 153 firmware update changes state
        /// </summary>
        public event EventHandler queryCache;

        /// <summary>
        ///     Fired whenever the ether firmware update options are changed
        /// </summary>
        public event EventHandler containerCollection;

        /// <summary>
        ///     Gets a value indicating whether update functionality should be exposed
        /// </summary>
        public bool DisconnectDialog
        {
            get
            {
                return this.updateEnabled;
            }

            // Setting an unchanged value returns early, so containerCollection fires only on a
            // real change.
            private set
            {
                if (this.updateEnabled == value)
                {
                    return;
                }

                this.updateEnabled = value;
                this.OnUpdateAvailabilityChanged();
            }
        }

        /// <summary>
        ///     Gets which firmware file to use for the given card
        /// </summary>
        /// <param name="card">Card to get firmware file for</param>
        /// <returns>Firmware file to use for given card</returns>
        private static string GetFirmwareFile(MemoryOptions card)
        {
            // Paired cards (A and B) share one firmware image; any other value throws.
            switch (card)
            {
                case MemoryOptions.cancelInitialized:
                case MemoryOptions.parentVersion:
                    return Firmware023File;

                case MemoryOptions.childUrl:
                case MemoryOptions.userDataID:
                    return Firmware053File;

                case MemoryOptions.urlList:
                    return Firmware041File;

                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        private void UpdateSampleRate(double sampleRate)
        {
            this.DisconnectDialog = IsSupportedSampleRate(sampleRate);
        }

        /// <summary>
        /// Send a request to the DSP card to do a firmware update with the supplied firmware
        /// </summary>
        /// <param name="pof">Firmware file</param>
        private void SendFirmwareFile(byte[] pof)
        {
            // The buffer is sized as the payload plus 1024 bytes of headroom for the length prefix
            // and message header.
            var br = ConfigQueue.UnregisterEditor(73, pof.Length + 1024);
            br.DisconnectDialog(pof.Length);
            br.ProcessNetwork(pof);
            this.settings.PublishDockingPane.DeleteToolbox(br, false);
        }

        /// <summary>
        ///     Send the firmware file to the firmware updater over IID
        /// </summary>
        /// <param name="offset">byte offset</param>
        /// <param name="byteCount">Number of bytes to send</param>
        /// <param name="card">DAL card</param>
        /// <param name="fileBytesLength">File size in bytes</param>
        private void SendUpdateRequest(int offset, int byteCount, MemoryOptions card, int fileBytesLength)
        {
            // The request carries offset, byte count, card and file length, in that order; the
            // receiver reads them in the same order.
            var br = ConfigQueue.UnregisterEditor(78, 128);
            br.DisconnectDialog(offset);
            br.DisconnectDialog(byteCount);
            br.DisconnectDialog((int) card);
            br.DisconnectDialog(fileBytesLength);
            this.settings.PublishDockingPane.DeleteToolbox(br, false);
        }

        /// <summary>
        ///     Start a firmware update of the given card
        /// </summary>
        /// <param name="offset">byte offset</param>
        /// <param name="byteCount">Number of bytes to send</param>
        /// <param name="card">DAL card</param>
        /// <returns>true if request was successful, or false if not (due to another update being in process)</returns>
        public bool RebuildImage(int offset, int byteCount, MemoryOptions card)
        {
            LogUpdateRequest(card);
            if (!this.DisconnectDialog)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // The shared flag acts as a lock: only a caller that moves it from 0 to 1 may start an
            // update. It is released in PartitionSet.OnUpdateStatus when a final status arrives,
            // so if no final status comes, further updates stay refused.
            var initialVersion = Interlocked.CompareExchange(ref ActivityDictionary.urlList, 1, 0);
            if (initialVersion != 0)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            // If anything below throws after the flag is set, the flag is released before the
            // exception propagates.
            try
            {
                var pofFile = GetFirmwareFile(card);
                var fileBytes = StreamType.JoinAspect(pofFile);
                this.OnUpdateStarted();
                // The file must be sent before the update request, which refers to its length.
                this.SendFirmwareFile(fileBytes);
                this.SendUpdateRequest(offset, byteCount, card, fileBytes.Length);
            }
            catch
            {
                Interlocked.Exchange(ref ActivityDictionary.urlList, 0);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Logs the required version for the card; LoadControl throws when version data was not
        /// loaded.
        /// </summary>
        private static void LogUpdateRequest(MemoryOptions card)
        {
            string coreName;
            StreamSite versionedComponent;

            switch (card)
            {
                case MemoryOptions.cancelInitialized:
                    coreName = "023 A";
                    versionedComponent = StreamSite.urlList;
                    break;
                case MemoryOptions.parentVersion:
                    coreName = "023 B";
                    versionedComponent = StreamSite.urlList;
                    break;
                case MemoryOptions.childUrl:
                    coreName = "053 A";
                    versionedComponent = StreamSite.parentVersion;
                    break;
                case MemoryOptions.userDataID:
                    coreName = "053 B";
                    versionedComponent = StreamSite.parentVersion;
                    break;
                case MemoryOptions.urlList:
                    coreName = "041";
                    versionedComponent = StreamSite.cancelInitialized;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", coreName, AssemblyConverter.LoadControl(versionedComponent));
        }

        /// <summary>
        ///     Handles a change of the sample rate
        /// </summary>
        /// <param name="sampleRateInfo">Sample rate information</param>
        private void OnSampleRateChanged(CommandService.ControlHelper sampleRateInfo)
        {
            this.UpdateSampleRate(sampleRateInfo.ActualSampleRate);
        }

        /// <summary>
        ///     Check if a float is the same as (within 0.01f), to 96kHz
        /// </summary>
        /// <param name="sampleRate">Sample rate</param>
        /// <returns>Is the specified sample rate 96000</returns>
        private static bool IsSupportedSampleRate(double sampleRate)
        {
            // Compares against 96000 with a tolerance of 0.01, so 95999.995 passes and 95999.98
            // does not.
            return Math.Abs(sampleRate - 96000) < 0.01f;
        }

        /// <summary>
        /// Fire the queryCache event
        /// </summary>
        private void OnUpdateStarted()
        {
            // Copying the handler to a local avoids a race with unsubscription between the null
            // check and the call.
            var handler = this.queryCache;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fire the containerCollection event
        /// </summary>
        private void OnUpdateAvailabilityChanged()
        {
            var handler = this.containerCollection;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
