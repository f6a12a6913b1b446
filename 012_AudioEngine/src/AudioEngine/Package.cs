using System;

namespace AudioEngine
{
    /// <summary>
    /// Handles everything to do with updating the firmware of the HC IO Device.
    /// </summary>
    internal sealed class Package
    {
        private const float RequiredSampleRate = 96000.0f;

        /// <summary>
        /// The rate is accepted if it lies strictly within 0.01 Hz of 96000. For example, 96000.005
        /// is accepted and 96000.02 is not.
        /// </summary>
        private const float SampleRateTolerance = 0.01f;

        /// <summary>
        /// These message ids must match what the device update module on the DSP expects.
        /// </summary>
        private const int VersionUpdateImageMessage = 73;

        private const int VersionUpdateStartMessage = 78;

        private const PRIRORA.AudioEngineLib.IO.VersionedComponent Card023Local = (PRIRORA.AudioEngineLib.IO.VersionedComponent)0;

        private const PRIRORA.AudioEngineLib.IO.VersionedComponent Card023External = (PRIRORA.AudioEngineLib.IO.VersionedComponent)1;

        #region Host Control File Names

        /// <summary>The name of the 023 local file.</summary>
        public const string rootLog = @"\Firmware023\Firmware023Local.hex";

        /// <summary>The name of the 023 external file.</summary>
        private const string External023File = @"\Firmware023\Firmware023External.hex";

        /// <summary>The name of the 053 file.</summary>
        private const string Firmware053File = @"\Firmware053\Firmware053.hex";

        /// <summary>The name of the 041 file.</summary>
        private const string Firmware041File = @"\Firmware041\Firmware041.hex";

        #endregion Host Control File Names

        /// <summary>
        /// Used to read in the required version numbers from file.
        /// </summary>
        private readonly PRIRORA.AudioEngineLib.IO.RequiredVersionsCatalogue requiredVersions;

        /// <summary>
        /// The DSP connections from which to send messages out.
        /// </summary>
        private readonly PRIRORA.AudioEngineLib.DspConnections dspConnections;

        /// <summary>
        /// Set to true if update is possible.
        /// </summary> 
        private bool updateEnabled;

        /// <summary>
        /// Initializes a new instance.
        /// <para> 
        /// Pass in the DSP connections from which to send messages out, and the required versions object which reads from the version catalogue XML file.
        /// Also, we pass in the clock control which allows this class to know when the sample rate has changed (and thus whether updates are possible).
        /// </para>
        /// </summary>
        /// <param name="requiredVersions">The required versions object to read from.</param>
        /// <param name="dspConnections">The DSP connections from which to send messages.</param>
        /// <param name="clockControl">The clock control to which we need acccess to monitor sample rates.</param>
        public Package(PRIRORA.AudioEngineLib.IO.RequiredVersionsCatalogue requiredVersions, PRIRORA.AudioEngineLib.DspConnections dspConnections, PRIRORA.AudioEngineLib.ClockControl clockControl)
        {
            this.requiredVersions = requiredVersions;
            this.dspConnections = dspConnections;
            clockControl.SampleRateChanged += OnSampleRateChanged;

            // This initialises from the current rate so updates are enabled correctly before any
            // change event arrives.
            SetUpdatePossible(clockControl.SampleRate);
        }

        #region IO Update values

        /// <summary>Returns the required version values from file.</summary>
        private PRIRORA.AudioEngineLib.IO.RequiredVersionsCatalogue RequiredVersionsCatalogue => requiredVersions;

        /// <summary>Returns the required firmware file for the specified card in the DCU chain.</summary>
        private static string GetFirmwareFile(AssemblyType chainType, bool version)
        {
            switch (chainType)
            {
                case AssemblyType.firstAddress: // Fall through.
                case AssemblyType.rootLog:
                    return version ? rootLog : External023File;

                case AssemblyType.namesMap: // Fall through.
                case AssemblyType.lastTimer:
                    return Firmware053File;
                case AssemblyType.captionID:
                    return Firmware041File;
                default:
                    // An AssemblyType value outside the defined five throws here.
                    // TraceUpdateRequest runs earlier and throws first in the same way.
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        #endregion IO Update values

        /// <summary>
        /// Gets whether updates are currently possible.
        /// </summary> 
        public bool UncheckQueue
        {
            get
            {
                return updateEnabled;
            }
            private set
            {
                // The change event is raised only on an actual transition, so repeated rate
                // notifications at the same rate stay silent.
                if (updateEnabled == value)
                {
                    return;
                }

                updateEnabled = value;
                OnUpdateEnabledChanged();
            }
        }

        /// <summary>
        /// Sets whether updates are possible, and sends an event if the value has now changed.
        /// <para> Update is only possible if sample rate is at 96K. </para>
        /// </summary>
        /// <param name="sampleRate">Current sample rate.</param>
        private void SetUpdatePossible(double sampleRate)
        {
            UncheckQueue = IsUpdateSampleRate(sampleRate);
        }

        /// <summary>
        /// Sends update images to the Device Update Module on the DSP
        /// </summary>
        /// <param name="completeImage"> The complete set of images to send</param>
        private void SendUpdateImage(byte[] completeImage)
        {
            // The buffer is sized with 1024 bytes of headroom over the image. The length is
            // written ahead of the bytes so the DSP knows how much follows.
            PRIRORA.AudioEngineLib.TxMessage txMessage = PRIRORA.AudioEngineLib.TxMessage.Allocate(VersionUpdateImageMessage, completeImage.Length + 1024);
            txMessage.AddInt(completeImage.Length);
            txMessage.AddBytes(completeImage);

            // Both messages go to whichever connection is active at the time of sending.
            dspConnections.ActiveConnection.SendMessage(txMessage, false);
        }

        /// <summary>
        /// Sends the command to tell the remote DSP to erase the memory it needs to be written.
        /// </summary>
        /// <param name="objNum">Object number containing the device update module to which we want to start an update.</param>
        /// <param name="instance">Instance number of the device update module to which we want to start an update.</param>
        /// <param name="contID">Which card to be updated.</param>
        /// <param name="size">How big a file to be written.</param>
        private void SendUpdateStart(int objNum, int instance, AssemblyType contID, int size)
        {
            PRIRORA.AudioEngineLib.TxMessage txMessage = PRIRORA.AudioEngineLib.TxMessage.Allocate(VersionUpdateStartMessage, 128);
            txMessage.AddInt(objNum);
            txMessage.AddInt(instance);
            txMessage.AddInt((int) contID);
            txMessage.AddInt(size);

            dspConnections.ActiveConnection.SendMessage(txMessage, false);
        }

        /// <summary>
        /// Performs a firmware update for a particular IO standcard in the DCU chain.
        /// </summary>
        /// <param name="objNum">Object number of the device update module to which we want to start an update.</param>
        /// <param name="instance">Instance of the device update module to which we want to start an update.</param>
        /// <param name="chainType">Which type of card to be updated.</param>
        /// <param name="version">Version A or B for the 023 standcard.</param>
        public bool ViewPlugin(int objNum, int instance, AssemblyType chainType, bool version)
        {
            TraceUpdateRequest(chainType, version);

            if (!UncheckQueue)
            {
                PRIRORA.AudioEngineLib.IO.IOFirmwareUpdater.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // This is a shared flag set atomically from 0 to 1 so that only one update runs at a
            // time. This class resets it to 0 only when the file read fails, so the reset after a
            // started update must happen elsewhere.
            if (System.Threading.Interlocked.CompareExchange(ref ActionSite.captionID, 1, 0) != 0)
            {
                PRIRORA.AudioEngineLib.IO.IOFirmwareUpdater.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            // The file is read before any notification or message is sent. If the read throws, the
            // busy flag is cleared before the exception propagates.
            byte[] region;
            try
            {
                region = PRIRORA.AudioEngineLib.UpdateFileAccess.ReadFileIntoMemory(GetFirmwareFile(chainType, version));
            }
            catch
            {
                System.Threading.Interlocked.Exchange(ref ActionSite.captionID, 0);
                throw;
            }

            OnUpdateRequested();

            // The image must be sent before the start command, because the start command carries
            // the image size.
            SendUpdateImage(region);

            SendUpdateStart(objNum, instance, chainType, region.Length);
            return true;
        }

        /// <summary>
        /// Shows in trace log wihch card in which chain needs to be updated.
        /// </summary>
        private void TraceUpdateRequest(AssemblyType chainType, bool version)
        {
            string text;
            PRIRORA.AudioEngineLib.IO.VersionedComponent component;
            switch (chainType)
            {
                case AssemblyType.firstAddress:
                    text = "023 A";
                    component = version ? Card023Local : Card023External;
                    break;

                case AssemblyType.rootLog:
                    text = "023 B";
                    component = version ? Card023Local : Card023External;
                    break;

                case AssemblyType.namesMap:
                    text = "053 A";
                    component = PRIRORA.AudioEngineLib.IO.VersionedComponent.Card053;
                    break;

                case AssemblyType.lastTimer:
                    text = "053 B";
                    component = PRIRORA.AudioEngineLib.IO.VersionedComponent.Card053;
                    break;

                case AssemblyType.captionID:
                    text = "041";
                    component = PRIRORA.AudioEngineLib.IO.VersionedComponent.Card041;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            PRIRORA.AudioEngineLib.IO.IOFirmwareUpdater.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", text, RequiredVersionsCatalogue.GetRequiredVersion(component));
        }

        /// <summary>
        /// Called when the sample rate is changed.
        /// </summary>
        private void OnSampleRateChanged(PRIRORA.AudioEngineLib.ClockControl.SampleRateData sampleRateData)
        {
            SetUpdatePossible(sampleRateData.ActualSampleRate);
        }

        private static bool IsUpdateSampleRate(double sampleRate)
        {
            // The comparison uses the actual sample rate reported by the clock, not the nominal
            // one.
            return Math.Abs(sampleRate - RequiredSampleRate) < SampleRateTolerance;
        }

        #region Events

        /// <summary>
        /// Update Request Event.
        /// </summary>
        public event EventHandler lastManager;

        private void OnUpdateRequested()
        {
            lastManager?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Status Message Event.
        /// </summary>
        public event EventHandler childColor;

        private void OnUpdateEnabledChanged()
        {
            childColor?.Invoke(this, EventArgs.Empty);
        }

        #endregion Events
    }
}
