using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;

namespace AudioEngine
{
    /// <summary>
    /// Handles card firmware updates.
    /// </summary>
    internal sealed class CardFirmwareUpdate
    {
        #region Static Fields

        /// <summary>
        /// Updates are only allowed at this rate; the check compares against the same 96000
        /// literal.
        /// </summary>
        const float RequiredSampleRate = 96000;

        /// <summary>
        /// Allows float error in the reported rate, so 96000.005 counts as 96 kHz but 96000.02 does
        /// not.
        /// </summary>
        const float SampleRateTolerance = 0.01f;

        #endregion

        #region File Paths

        /// <summary>
        /// Local 023 card update file path.
        /// </summary>
        public const string Firmware023LocalPath = @"\Firmware023\Firmware023Local.hex";

        /// <summary>
        /// External 023 card update file path.
        /// </summary>
        const string Firmware023ExternalPath = @"\Firmware023\Firmware023External.hex";

        /// <summary>
        /// 053 card update file path.
        /// </summary>
        const string Firmware053Path = @"\Firmware053\Firmware053.hex";

        /// <summary>
        /// 041 card update file path.
        /// </summary>
        const string Firmware041Path = @"\Firmware041\Firmware041.hex";

        /// <summary>
        /// The Lattice variants use separate files. Their card values start at 256, above the
        /// standard card range.
        /// </summary>
        const string Firmware041LatticePath = @"\Firmware041Lattice\Firmware041Lattice.hex";

        const string Firmware023LatticePath = @"\Firmware023Lattice\Firmware023Lattice.hex";

        const string Firmware053LatticePath = @"\Firmware053Lattice\Firmware053Lattice.hex";

        #endregion

        #region Fields

        /// <summary>
        /// Current update files.
        /// </summary>
        readonly RequiredVersionsCatalogue requiredVersions;

        /// <summary>
        /// The connection to the hardware.
        /// </summary>
        readonly DspConnections dsp;

        /// <summary>
        /// <see langword="true"/> if updates are permitted.
        /// </summary>
        bool updateEnabled;

        #endregion

        #region Ctor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="firmware">Current update files.</param>
        /// <param name="dsp">The connection to the hardware.</param>
        /// <param name="clock">The sample rate monitor.</param>
        public CardFirmwareUpdate(RequiredVersionsCatalogue firmware, DspConnections dsp, ClockControl clock)
        {
            requiredVersions = firmware;
            this.dsp = dsp;

            // Subscribed before the first check, so the enabled state follows every later rate
            // change.
            clock.SampleRateChanged += OnSampleRateChanged;

            // Sets the initial state without waiting for the first SampleRateChanged event.
            UpdateEnabledFromSampleRate(clock.SampleRate);
        }

        RequiredVersionsCatalogue RequiredVersionsCatalogue => requiredVersions;

        #endregion

        #region Methods

        /// <summary>
        /// Return the required firmware file for the specific card.
        /// </summary>
        /// <param name="card">The specified card.</param>
        /// <param name="local"><see langword="true"/> if the local connection is required.</param>
        /// <returns>The name of the firmware file.</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        static string GetFirmwareFile(FirmwareCard card, bool local)
        {
            switch (card)
            {
                case FirmwareCard.Card023A:
                case FirmwareCard.Card023B:
                    // Only the 023 cards have separate local and external images; both A and B
                    // share each file.
                    if (!local)
                    {
                        return Firmware023ExternalPath;
                    }

                    return Firmware023LocalPath;

                case FirmwareCard.Card053A:
                case FirmwareCard.Card053B:
                    return Firmware053Path;

                case FirmwareCard.Card041:
                    return Firmware041Path;

                case FirmwareCard.Card041Lattice:
                    return Firmware041LatticePath;

                case FirmwareCard.Card023ALattice:
                case FirmwareCard.Card023BLattice:
                    return Firmware023LatticePath;

                case FirmwareCard.Card053ALattice:
                case FirmwareCard.Card053BLattice:
                    return Firmware053LatticePath;

                default:
                    // Any value outside the enum throws here, after the update slot has already
                    // been claimed in RequestUpdate.
                    throw new ArgumentOutOfRangeException(nameof(card));
            }
        }
        #endregion

        #region Update enable property and event

        /// <summary>
        /// Gets whether there should be an update button enabled.
        /// </summary>
        public bool UpdateEnabled {
            get => updateEnabled;
            private set {
                // Skipping equal values means subscribers only hear real transitions, so repeated
                // rate reports at 96 kHz raise nothing.
                if (updateEnabled == value) {
                    return;
                }
                updateEnabled = value;
                OnUpdateEnabledChanged();
            }
        }

        /// <summary>
        /// Enable the update button only when the sample rate is 96 kHz.
        /// </summary>
        /// <param name="sample">Sample rate.</param>
        void UpdateEnabledFromSampleRate(double sample)
        {
            UpdateEnabled = IsUpdateSampleRate(sample);
        }

        #endregion

        /// <summary>
        /// Publish a firmware update.
        /// </summary>
        /// <param name="firmware">The contents of the update file.</param>
        void SendFirmwareData(byte[] firmware)
        {
            TxMessage tx = TxMessage.Allocate(
                (int)AudioEngineTxMessage.FirmwareData, firmware.Length + 1024);

            // The receiver reads the length ahead of the raw bytes, so this order must be kept.
            tx.AddInt(firmware.Length);
            tx.AddBytes(firmware);

            // The data message goes out before FirmwareUpdateStart, so the hardware already holds
            // the image when told to start.
            dsp.ActiveConnection.SendMessage(tx, false);
        }

        /// <summary>
        /// Start the local or external update.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="session"></param>
        /// <param name="card"></param>
        /// <param name="length"></param>
        void StartUpdate(int pid, int session, FirmwareCard card, int length)
        {
            TxMessage tx = TxMessage.Allocate((int)AudioEngineTxMessage.FirmwareUpdateStart, 128);

            tx.AddInt(pid);
            tx.AddInt(session);
            tx.AddInt((int)card);
            tx.AddInt(length);

            // send it
            dsp.ActiveConnection.SendMessage(tx, false);
        }

        /// <summary>
        /// Insert a firmware update file.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="session"></param>
        /// <param name="card"></param>
        /// <param name="local"></param>
        /// <returns><see langword="true"/> if the insert was successful.</returns>
        public bool RequestUpdate(int pid, int session, FirmwareCard card, bool local)
        {
            // Logged before the checks, so requests that are refused still leave a trace.
            TraceUpdateRequest(card, local);

            if (!UpdateEnabled)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // Atomically claims a process-wide busy flag from 0 to 1; a second concurrent request
            // sees 1 and is refused. This class sets the flag back to 0 only if starting fails.
            if (Interlocked.CompareExchange(ref DriveAttribute.queryHeader, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            try
            {
                // A card with no file mapping throws here, after the busy flag was set.
                byte[] firmware = UpdateFileAccess.ReadFileIntoMemory(GetFirmwareFile(card, local));

                OnUpdateStarting();

                SendFirmwareData(firmware);
                // The mask keeps the low byte, so Lattice cards are sent with their base numbers:
                // Card023ALattice (257) goes as 1, the same as Card023A.
                StartUpdate(pid, session, card & (FirmwareCard)0xFF, firmware.Length);
            }
            catch
            {
                Interlocked.Exchange(ref DriveAttribute.queryHeader, 0);
                throw;
            }

            return true;
        }
        
        /// <summary>
        /// Trace the user's update request with the required firmware version.
        /// </summary>
        /// <param name="card"></param>
        /// <param name="local"></param>
        void TraceUpdateRequest(FirmwareCard card, bool local)
        {
            string name;
            VersionedComponent version;
            switch (card)
            {
                case FirmwareCard.Card023A:
                    name = "023 A";
                    // Both 023 slots report the same required version, chosen only by local or
                    // external connection.
                    version = local ? VersionedComponent.Card023Local : VersionedComponent.Card023External;
                    break;

                case FirmwareCard.Card023B:
                    name = "023 B";
                    version = local ? VersionedComponent.Card023Local : VersionedComponent.Card023External;
                    break;

                case FirmwareCard.Card053A:
                    name = "053 A";
                    version = VersionedComponent.Card053;
                    break;

                case FirmwareCard.Card053B:
                    name = "053 B";
                    version = VersionedComponent.Card053;
                    break;

                case FirmwareCard.Card041:
                    name = "041";
                    version = VersionedComponent.Card041;
                    break;

                case FirmwareCard.Card041Lattice:
                    name = "041 Lattice";
                    version = VersionedComponent.Card041Lattice;
                    break;

                case FirmwareCard.Card023ALattice:
                    name = "023 A Lattice";
                    version = VersionedComponent.Card023Lattice;
                    break;

                case FirmwareCard.Card023BLattice:
                    name = "023 B Lattice";
                    version = VersionedComponent.Card023Lattice;
                    break;

                case FirmwareCard.Card053ALattice:
                    name = "053 A Lattice";
                    version = VersionedComponent.Card053Lattice;
                    break;

                case FirmwareCard.Card053BLattice:
                    name = "053 B Lattice";
                    version = VersionedComponent.Card053Lattice;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(card));
            }

            // Reports the version required by the catalogue, not the one installed on the card.
            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0, $"User requested {name} card firmware update: required version={RequiredVersionsCatalogue.GetRequiredVersion(version)}");
        }

        static bool IsUpdateSampleRate(double sample)
        {
            // Compares against 96000 directly rather than RequiredSampleRate; both hold the same
            // value.
            return System.Math.Abs(sample - 96000) < SampleRateTolerance;
        }
        public event EventHandler UpdateStarting;
        void OnUpdateStarting()
        {
            UpdateStarting?.Invoke(this, EventArgs.Empty);
        }
        void OnSampleRateChanged(ClockControl.SampleRateData data)
        {
            UpdateEnabledFromSampleRate(data.ActualSampleRate);
        }
        public event EventHandler UpdateEnabledChanged;
        void OnUpdateEnabledChanged()
        {
            UpdateEnabledChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
