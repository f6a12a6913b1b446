using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using System;
using System.Diagnostics;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    ///     Used to update the firmware of the various feve cards installed in Tempest
    /// </summary>
    /// <remarks>
    ///     Not able to make any assumptions about interleaving of the exposed member messages.
    /// </remarks>
    internal sealed class FeveCardFirmwareUpdater
    {
        private readonly RequiredVersionsCatalogue requiredVersionsCatalogue;

        private readonly DspConnections dspConnections;

        /// <summary>
        /// Only changed through UpdateEnabled, so UpdateEnabledChanged fires only on a real
        /// transition.
        /// </summary>
        private bool updateEnabled;

        /// <summary>
        /// This constant and the three that follow are not read here. IsNear96kHz and
        /// GetHexFilePath use literal values.
        /// </summary>
        private const float RequiredSampleRate = 96000f;

        private const float SampleRateTolerance = 0.01f;

        public const string Firmware023LocalFile = "\\Firmware023\\Firmware023Local.hex";

        private const string Firmware023ExternalFile = "\\Firmware023\\Firmware023External.hex";

        private const string Firmware053File = "\\Firmware053\\Firmware053.hex";

        private const string Firmware041File = "\\Firmware041\\Firmware041.hex";

        public bool UpdateEnabled
        {
            get
            {
                return updateEnabled;
            }
            private set
            {
                if (updateEnabled != value)
                {
                    updateEnabled = value;
                    OnUpdateEnabledChanged();
                }
            }
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue => requiredVersionsCatalogue;

        public FeveCardFirmwareUpdater(RequiredVersionsCatalogue requiredVersionsCatalogue, DspConnections dspConnections, ClockControl clockControl)
        {
            this.requiredVersionsCatalogue = requiredVersionsCatalogue;
            this.dspConnections = dspConnections;
            clockControl.SampleRateChanged += OnSampleRateChanged;
            // Sets the starting state from the current rate. A false result leaves the default
            // unchanged, so no event fires.
            UpdateEnabledState(clockControl.SampleRate);
        }

        /// <summary>
        ///     Converts the given enumeration value into the path to the associated HEX file.
        /// </summary>
        private static string GetHexFilePath(FeveCard card, bool isLocal)
        {
            switch (card)
            {
                case FeveCard.Card023A:
                case FeveCard.Card023B:
                    if (!isLocal)
                    {
                        // 023 cards have two images. isLocal picks between them, and both A and B
                        // use the same file.
                        return "\\Firmware023\\Firmware023External.hex";
                    }
                    return "\\Firmware023\\Firmware023Local.hex";
                case FeveCard.Card053A:
                case FeveCard.Card053B:
                    return "\\Firmware053\\Firmware053.hex";
                case FeveCard.Card041:
                    return "\\Firmware041\\Firmware041.hex";
                default:
                    // Any value outside FeveCard throws. Input from the display can carry such a
                    // value because it is cast from an int.
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        /// <summary>
        ///     Called when <see cref="ClockControl" /> announces a change to the current Word Clock frequency
        /// </summary>
        /// <param name="sampleRate">
        ///     A <see cref="T:System.Double" /> instance giving the current Word Clock frequency
        /// </param>
        private void UpdateEnabledState(double sampleRate)
        {
            UpdateEnabled = IsNear96kHz(sampleRate);
        }

        /// <summary>
        ///     Sends update data to DSP.
        /// </summary>
        private void SendUpdateData(byte[] data)
        {
            // Message 73 is sent with room for a length prefix plus the data; 1024 bytes are
            // allowed on top of the payload.
            TxMessage obj = TxMessage.Allocate(73, data.Length + 1024);
            obj.AddInt(data.Length);
            obj.AddBytes(data);
            // No retry on timeout. The send runs on whichever connection is active at the time of
            // the call.
            dspConnections.ActiveConnection.SendMessage(obj, retryOnTimeout: false);
        }

        /// <summary>
        ///     Sends the update request message to DSP.
        /// </summary>
        private void SendUpdateRequest(int connector, int location, FeveCard card, int dataLength)
        {
            TxMessage obj = TxMessage.Allocate(78, 128);
            obj.AddInt(connector);
            obj.AddInt(location);
            obj.AddInt((int)card);
            obj.AddInt(dataLength);
            dspConnections.ActiveConnection.SendMessage(obj, retryOnTimeout: false);
        }

        /// <summary>
        ///     Begins the process of updating the devices.
        /// </summary>
        public bool StartUpdate(int connector, int location, FeveCard card, bool isLocal)
        {
            // Tracing happens before the enabled check, so an unknown card throws even when
            // updates are disabled.
            TraceUpdateRequest(card, isLocal);
            if (!UpdateEnabled)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }
            // Atomically sets the shared activeSession flag from 0 to 1. Only one update may
            // start, and it is set back to 0 here only if the file read fails.
            if (Interlocked.CompareExchange(ref LineSite.activeSession, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }
            // The file is read before any message is sent or event raised. If the read fails,
            // nothing reaches the DSP, and the session flag is cleared.
            byte[] array;
            try
            {
                array = UpdateFileAccess.ReadFileIntoMemory(GetHexFilePath(card, isLocal));
            }
            catch
            {
                Interlocked.Exchange(ref LineSite.activeSession, 0);
                throw;
            }
            OnUpdateStarted();
            // The data goes out before the request (message 78), which carries the same length so
            // the DSP can match them.
            SendUpdateData(array);
            SendUpdateRequest(connector, location, card, array.Length);
            return true;
        }

        /// <summary>
        ///     Writes details of the current update to the trace log.
        /// </summary>
        private void TraceUpdateRequest(FeveCard selectedCard, bool isLocal)
        {
            string card;
            VersionedComponent component;
            switch (selectedCard)
            {
                case FeveCard.Card023A:
                    card = "023 A";
                    component = (isLocal ? VersionedComponent.Card023Local : VersionedComponent.Card023External);
                    break;
                case FeveCard.Card023B:
                    card = "023 B";
                    component = (isLocal ? VersionedComponent.Card023Local : VersionedComponent.Card023External);
                    break;
                case FeveCard.Card053A:
                    card = "053 A";
                    component = VersionedComponent.Card053;
                    break;
                case FeveCard.Card053B:
                    card = "053 B";
                    component = VersionedComponent.Card053;
                    break;
                case FeveCard.Card041:
                    card = "041";
                    component = VersionedComponent.Card041;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", card, RequiredVersionsCatalogue.GetRequiredVersion(component));
        }

        /// <summary>
        ///     Called when the current sample rate changes.
        /// </summary>
        private void OnSampleRateChanged(ClockControl.SampleRateData sampleRateData)
        {
            UpdateEnabledState(sampleRateData.ActualSampleRate);
        }

        /// <summary>
        ///     Determines whether the given frequency is close to 96KHz.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        private static bool IsNear96kHz(double frequency)
        {
            // Uses a tolerance of about 0.01 Hz. For example, 96000.005 is enabled and 96000.02 is
            // not.
            return Math.Abs(frequency - 96000.0) < 0.009999999776482582;
        }

        public event EventHandler UpdateStarted;

        /// <summary>
        ///     Notifies registered objects that an update has started.
        /// </summary>
        private void OnUpdateStarted()
        {
            this.UpdateStarted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler UpdateEnabledChanged;

        /// <summary>
        ///     Notifies registered objects that the
        ///     <see cref="UpdateEnabled" />
        ///     property has changed.
        /// </summary>
        private void OnUpdateEnabledChanged()
        {
            this.UpdateEnabledChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
