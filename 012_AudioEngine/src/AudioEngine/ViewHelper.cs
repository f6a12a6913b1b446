/*
 * ViewHelper lets an IO card firmware update start only while the clock runs at 96000. It
 * re-checks on every SampleRateChanged event and raises optionsCache when that enabled state
 * flips. Program checks the enabled state and claims the shared AddinSerializer.nameToken slot by
 * moving it from 0 to 1. It then reads the hex file chosen for the target, raises wrapperLength,
 * and sends a data message (code 73) followed by a command message (code 78). DirectoryLoader
 * connects this to the assigner system: it turns int-list input into Program calls, mirrors the
 * enabled state into its input validity and shows a progress popup when an update starts. The slot
 * stays taken after a successful start; IOFirmwareUpdater releases it when a status with success
 * false arrives.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// Class that actually responsible for the whole update process
    /// </summary>
    internal sealed class ViewHelper
    {
        /// <summary>
        /// A rate counts as 96000 when it is within 0.01 of it: 96000.005 enables updates, 95999.98
        /// does not.
        /// </summary>
        private const float UpdatesSampleRate = 96000.0f;
        private const float UpdatesSampleRateTolerance = 0.01f;

        /// <summary>
        /// Holds the local 023 firmware path that GetFirmwareFile returns for 023 targets when
        /// local is true.
        /// </summary>
        public const string syncObjectLength = "\\Firmware023\\Firmware023Local.hex";
        private const string Firmware023ExternalFile = "\\Firmware023\\Firmware023External.hex";
        private const string Firmware053File = "\\Firmware053\\Firmware053.hex";
        private const string Firmware041File = "\\Firmware041\\Firmware041.hex";
        private const string Firmware041LatticeFile = "\\Firmware041Lattice\\Firmware041Lattice.hex";
        private const string Firmware023LatticeFile = "\\Firmware023Lattice\\Firmware023Lattice.hex";
        private const string Firmware053LatticeFile = "\\Firmware053Lattice\\Firmware053Lattice.hex";

        private readonly RequiredVersionsCatalogue m_requiredVersions;
        private readonly DspConnections m_connections;
        private RequiredVersionsCatalogue RequiredVersionsCatalogue => m_requiredVersions;

        public ViewHelper(RequiredVersionsCatalogue requiredVersions, DspConnections connections, 
            ClockControl clockControl)
        {
            m_requiredVersions = requiredVersions;
            m_connections = connections;

            clockControl.SampleRateChanged += OnSampleRateChanged;

            // Respect current sample rate
            UpdateEnabledState(clockControl.SampleRate);
        }

        /// <summary>
        /// The local flag only matters for 023 targets. First and Second variants share one file,
        /// and any unlisted target throws.
        /// </summary>
        private static string GetFirmwareFile(FirmwareUpdateTarget card, bool local)
        {
            switch (card)
            {
                case FirmwareUpdateTarget.Card023First:
                case FirmwareUpdateTarget.Card023Second:
                    return local ? syncObjectLength : Firmware023ExternalFile;
                case FirmwareUpdateTarget.Card053First:
                case FirmwareUpdateTarget.Card053Second:
                    return Firmware053File;
                case FirmwareUpdateTarget.Card041:
                    return Firmware041File;
                case FirmwareUpdateTarget.Card041Lattice:
                    return Firmware041LatticeFile;
                case FirmwareUpdateTarget.Card023LatticeFirst:
                case FirmwareUpdateTarget.Card023LatticeSecond:
                    return Firmware023LatticeFile;
                case FirmwareUpdateTarget.Card053LatticeFirst:
                case FirmwareUpdateTarget.Card053LatticeSecond:
                    return Firmware053LatticeFile;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        private bool m_updatesEnabled;

        /// <summary>
        /// Backed by m_updatesEnabled. The setter raises optionsCache only when the value actually
        /// changes, so repeated rate events at the same rate stay quiet.
        /// </summary>
        public bool ListMemory
        {
            get => m_updatesEnabled;
            private set
            {
                if (m_updatesEnabled == value)
                {
                    return;
                }

                m_updatesEnabled = value;
                RaiseEnabledChanged();
            }
        }

        private void UpdateEnabledState(double sampleRate)
        {
            ListMemory = IsUpdateSampleRate(sampleRate);
        }

        // Pushes update data to the DSP
        private void SendFirmwareData(byte[] firmwareData)
        {
            // Capacity is the data length plus 1024 bytes. The length is written before the bytes,
            // so the receiver knows how many follow.
            TxMessage message = TxMessage.Allocate(73, firmwareData.Length + 1024);
            message.AddInt(firmwareData.Length);
            message.AddBytes(firmwareData);

            m_connections.ActiveConnection.SendMessage(message, false);
        }

        // Sends the message to the DSP to update firmware on the required device
        private void SendUpdateCommand(int first, int second, FirmwareUpdateTarget card, int dataLength)
        {
            // Fields go first, second, target, data length; the length repeats the byte count
            // already sent by SendFirmwareData.
            TxMessage message = TxMessage.Allocate(78, 128);
            message.AddInt(first);
            message.AddInt(second);
            message.AddInt((int) card);
            message.AddInt(dataLength);

            m_connections.ActiveConnection.SendMessage(message, false);
        }

        /// <summary>
        /// Returns false without throwing when updates are disabled or another update holds the
        /// slot. True only means both messages were sent, not that the card was updated.
        /// </summary>
        public bool Program(int first, int second, FirmwareUpdateTarget card, bool local)
        {
            // Tracing runs first, so an unknown target throws ArgumentOutOfRangeException before
            // the slot is claimed, and rejected requests are still logged.
            TraceUpdateRequest(card, local);

            if (!ListMemory)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // Only the caller that sees 0 and writes 1 proceeds; any other concurrent caller gets
            // the old non-zero value and is rejected.
            if (Interlocked.CompareExchange(ref AddinSerializer.nameToken, 1, 0) != 0)
            {
                IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Ignoring request as another update is in progress.");
                return false;
            }

            // If reading the file or sending throws here, the slot is released before the
            // exception goes on.
            try
            {
                byte[] firmwareData = UpdateFileAccess.ReadFileIntoMemory(GetFirmwareFile(card, local));

                // Raised only after the file has been read, so a failed read shows no progress
                // popup.
                RaiseUpdateStarting();

                SendFirmwareData(firmwareData);

                // Only the low byte of the target is sent; e.g. a value of 0x1A5 would go out as
                // 0xA5.
                SendUpdateCommand(first, second, card & (FirmwareUpdateTarget) 0xFF, firmwareData.Length);

                return true;
            }
            catch
            {
                // Resetting to 0 frees the slot so a later request can start, then the original
                // exception propagates unchanged.
                Interlocked.Exchange(ref AddinSerializer.nameToken, 0);
                throw;
            }
        }

        /// <summary>
        /// Logs the request with the required version for the matching component. 023 targets pick
        /// the local or external component from the flag.
        /// </summary>
        private void TraceUpdateRequest(FirmwareUpdateTarget card, bool local)
        {
            string cardDescription;
            VersionedComponent versionedComponent;
            switch (card)
            {
                case FirmwareUpdateTarget.Card023First:
                    cardDescription = "023 A";
                    versionedComponent = local ? VersionedComponent.Card023Local : VersionedComponent.Card023External;
                    break;
                case FirmwareUpdateTarget.Card023Second:
                    cardDescription = "023 B";
                    versionedComponent = local ? VersionedComponent.Card023Local : VersionedComponent.Card023External;
                    break;
                case FirmwareUpdateTarget.Card053First:
                    cardDescription = "053 A";
                    versionedComponent = VersionedComponent.Card053;
                    break;
                case FirmwareUpdateTarget.Card053Second:
                    cardDescription = "053 B";
                    versionedComponent = VersionedComponent.Card053;
                    break;
                case FirmwareUpdateTarget.Card041:
                    cardDescription = "041";
                    versionedComponent = VersionedComponent.Card041;
                    break;
                case FirmwareUpdateTarget.Card041Lattice:
                    cardDescription = "041 Lattice";
                    versionedComponent = VersionedComponent.Card041Lattice;
                    break;
                case FirmwareUpdateTarget.Card023LatticeFirst:
                    cardDescription = "023 A Lattice";
                    versionedComponent = VersionedComponent.Card023Lattice;
                    break;
                case FirmwareUpdateTarget.Card023LatticeSecond:
                    cardDescription = "023 B Lattice";
                    versionedComponent = VersionedComponent.Card023Lattice;
                    break;
                case FirmwareUpdateTarget.Card053LatticeFirst:
                    cardDescription = "053 A Lattice";
                    versionedComponent = VersionedComponent.Card053Lattice;
                    break;
                case FirmwareUpdateTarget.Card053LatticeSecond:
                    cardDescription = "053 B Lattice";
                    versionedComponent = VersionedComponent.Card053Lattice;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0,
                "User requested {0} card firmware update: required version={1}", cardDescription,
                RequiredVersionsCatalogue.GetRequiredVersion(versionedComponent));
        }

        private void OnSampleRateChanged(ClockControl.SampleRateData sampleRateData)
        {
            UpdateEnabledState(sampleRateData.ActualSampleRate);
        }

        /// <summary>
        /// The absolute difference applies the tolerance both above and below 96000.
        /// </summary>
        private static bool IsUpdateSampleRate(double sampleRate)
        {
            return Math.Abs(sampleRate - UpdatesSampleRate) < UpdatesSampleRateTolerance;
        }

        /// <summary>
        /// wrapperLength fires when an update starts, and optionsCache fires when the enabled state
        /// changes; DirectoryLoader subscribes to both.
        /// </summary>
        public    event EventHandler wrapperLength;

        private void RaiseUpdateStarting()
        {
            wrapperLength?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler optionsCache;

        private void RaiseEnabledChanged()
        {
            optionsCache?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Exposes ViewHelper to the assigner system: input starts updates, and its input validity
    /// tracks whether updates are enabled.
    /// </summary>
    internal sealed class DirectoryLoader : AssignerFunction
    {
        private readonly ViewHelper m_updater;

        public
            DirectoryLoader(ViewHelper updater) : base("IODoUpdate", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsUpdateProgress,
                                                         null, InputValidity.InputValid, OutputValidity.OutputInvalid,
                                                         DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            m_updater = updater;
            m_updater.wrapperLength += OnUpdateStarting;
            m_updater.optionsCache += OnEnabledChanged;

            // Sets validity once from the current state, since optionsCache only fires on later
            // changes.
            UpdateInputValidity();
        }

        private void UpdateInputValidity()
        {
            SetInputValidity(m_updater.ListMemory
                                 ? InputValidity.InputValid
                                 : InputValidity.InputInvalid, true);
        }


        private void OnUpdateStarting(object sender, EventArgs e)
        {
            
            // Opens the progress popup with success true, empty text and a block value of 0 before
            // any status arrives.
            UncheckComponent(new ProgressPopupValueEventArgs(true, string.Empty, 0, null));
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            UpdateInputValidity();
        }

        public void UncheckComponent(ProgressPopupValueEventArgs args)
        {
            this.SendToDisplays(args);
        }

        /// <summary>
        /// Non-int-list input is ignored. A list must hold at least four values: first, second,
        /// target, and a local flag where any non-zero value means true.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Only called for Update Firmware Action GBA windows
            if (e is IntListValueEventArgs ilvea)
            {
                System.Collections.Generic.IReadOnlyList<int> p = ilvea.IntListValue;
                // The bool result is discarded, so a rejected request leaves the display
                // unchanged.
                m_updater.Program(p[0], p[1], (FirmwareUpdateTarget) p[2], p[3] != 0);
            }
        }
    }
}
