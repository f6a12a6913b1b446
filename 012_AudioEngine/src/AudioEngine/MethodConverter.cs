/*
 * Tracks firmware of external 051 cards on two connectors, where slots 0 and 1 hold each
 * connector's first card and slots 2 and 3 its twin, and compares reported versions with required
 * versions read from two version files beside the executable. Configuration messages arrive
 * through ReceiveConfiguration, which passes each connector's pair of versions to UpdateConnector.
 * UpdateConnector picks the missing, single or twin case and calls SetVersionState, which stores
 * the read version and pushes a status row through the matching ResourceAttribute. Each
 * TreeNodeLoader button starts a background update thread, and the static Memory.UpdateInProgress
 * flag lets only one update run at a time across all buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    public class MethodConverter
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("External051CardFirmwareUpdater", SourceLevels.Verbose, true, false);

        private const string FirmwareDirectory = "Firmware051";
        private const string FirmwareFilename = "Firmware051.cdf";
        private const string VersionListFilename = "Firmware051_version.txt";
        private const string TwinFirmwareDirectory = "Firmware051Twin";
        private const string TwinFirmwareFilename = "Firmware051Twin.cdf";
        private const string TwinVersionListFilename = "Firmware051Twin_version.txt";

        private readonly uint m_requiredBackplaneVersion;
        private readonly uint m_requiredVersion;
        /// <summary>
        /// Indexed by slot 0 to 3 and read by GetBackplaneVersion; holds the last version
        /// SetVersionState stored, with 0 meaning no card.
        /// </summary>
        private readonly List<uint> m_readVersion = new List<uint>();
        private readonly List<ResourceAttribute> m_names = new List<ResourceAttribute>();
        private readonly List<TreeNodeLoader> m_updateFunctions = new List<TreeNodeLoader>();
        /// <summary>
        /// UpdateConnector sets one device type per connector, so only entries 0 and 1 are ever set
        /// here.
        /// </summary>
        private readonly BlacklightDevicesStatus m_configuredDevices = new BlacklightDevicesStatus(2);

        internal MethodConverter(ContextDictionary numSettings)
        {
            m_names.Add(new ResourceAttribute(0));
            m_names.Add(new ResourceAttribute(1));
            m_names.Add(new ResourceAttribute(2));
            m_names.Add(new ResourceAttribute(3));

            m_updateFunctions.Add(new TreeNodeLoader(0, this));
            m_updateFunctions.Add(new TreeNodeLoader(1, this));
            m_updateFunctions.Add(new TreeNodeLoader(2, this));
            m_updateFunctions.Add(new TreeNodeLoader(3, this));

            // A missing or unreadable version file leaves the required version at 0, which
            // SetVersionState later reports as a missing update file.
            m_requiredBackplaneVersion = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirectory, VersionListFilename));
            m_requiredVersion = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, TwinFirmwareDirectory, TwinVersionListFilename));

            // The index is the connector type number
            m_readVersion.Add(uint.MaxValue);
            m_readVersion.Add(uint.MaxValue);
            m_readVersion.Add(uint.MaxValue);
            m_readVersion.Add(uint.MaxValue);

            // The four entries must exist before this call indexes them; it then overwrites every
            // placeholder with 0.
            ResetAssignableAttributes();
            // Hooks ReceiveConfiguration to the settings object under the id 65; the reset runs
            // first, so all four slots start cleared.
            numSettings.CleanTextFile(65, ReceiveConfiguration);
        }

        public BlacklightDevicesStatus ConfiguredDevices
        {
            get { return m_configuredDevices; }
        }

        public uint RequiredBackplaneVersion
        {
            get { return m_requiredBackplaneVersion; }
        }

        public uint RequiredVersion
        {
            get { return m_requiredVersion; }
        }

        public uint GetBackplaneVersion(int type)
        {
            return m_readVersion[type];
        }

        internal void ResetAssignableAttributes()
        {
            // Reset all attributes to the unknown value. The Assigner will only propagate changes in value, so we need to force
            // a change for each value whilst the 051 cards are not available.
            SetVersionState(string.Empty, 0, 0U, 0U);
            // Passing 0 as the read version makes DisplayVersion send an empty list, so each
            // slot's row disappears rather than showing the missing-file text.
            SetVersionState(string.Empty, 1, 0U, 0U);
            SetVersionState(string.Empty, 2, 0U, 0U);
            SetVersionState(string.Empty, 3, 0U, 0U);
            m_configuredDevices.ResetDeviceTypes();
        }

        private void ReceiveConfiguration(TextFileScope textFileScope)
        {
            // The four reads must stay in this order: the first versions of connectors 0 and 1,
            // then their twin versions.
            uint firmwareVersion0a = textFileScope.SplitControl();
            uint firmwareVersion1a = textFileScope.SplitControl();
            uint firmwareVersion0b = textFileScope.SplitControl();
            uint firmwareVersion1b = textFileScope.SplitControl();
            UpdateConnector(0, firmwareVersion0a, firmwareVersion0b);
            UpdateConnector(1, firmwareVersion1a, firmwareVersion1b);
        }

        private void UpdateConnector(int connector, uint version, uint twinVersion)
        {
            // A version of 0 clears both the connector's slot and its twin slot (connector + 2),
            // whatever twinVersion says.
            if (version == 0)
            {
                // This means cable connected, but 051 missing.
                SetVersionState(string.Empty, connector, 0U, 0U);
                SetVersionState(string.Empty, connector + 2, 0U, 0U);
                m_configuredDevices.SetDeviceType(connector, BlacklightDeviceType.Unknown);
            }
            else if (twinVersion == 0)
            {
                // This means single 051 card, not twinned.
                SetVersionState("BLII/MADI Concentrator 051 Card " + (connector + 1), connector, version, m_requiredBackplaneVersion);
                // Example: connector 1 with version 5 and twin 0 names slot 1 "Card 2", checks 5
                // against the single-card requirement and clears slot 3.
                SetVersionState(string.Empty, connector + 2, 0U, 0U);
                m_configuredDevices.SetDeviceType(connector, BlacklightDeviceType.BL2);
            }
            else
            {
                // This means twinned 051 cards.
                SetVersionState("BLII/MADI Concentrator 051 Card " + (connector + 1) + "a", connector, version, m_requiredVersion);
                // Both twinned cards are checked against the twin requirement, not the backplane
                // one used for a single card.
                SetVersionState("BLII/MADI Concentrator 051 Card " + (connector + 1) + "b", connector + 2, twinVersion, m_requiredVersion);
                m_configuredDevices.SetDeviceType(connector, BlacklightDeviceType.BL2BL);
            }
        }

        private void SetVersionState(string name, int type, uint backplaneVersion, uint version)
        {
            // Stored before the checks, so GetBackplaneVersion and RunUpdate see the latest
            // reading even when the required version is 0.
            m_readVersion[type] = backplaneVersion;
            if (version == 0)
            {
                // A required version of 0 comes from a failed ReadRequiredVersion, so the update
                // button stays disabled.
                m_names[type].DisplayVersion(name, m_readVersion[type], version, "Error: Missing update file", false);
            }
            else if (m_readVersion[type] == version)
            {
                m_names[type].DisplayVersion(name, m_readVersion[type], version, "Up to date", false);
            }
            else
            {
                // Example: read 7 with required 9 lands here and enables the button; a read
                // version newer than required lands here too, since only equality counts as up to
                // date.
                m_names[type].DisplayVersion(name, m_readVersion[type], version, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        private static uint ReadRequiredVersion(string filename)
        {
            try
            {
                using (var streamReader = new StreamReader(filename))
                {
                    // The first line is skipped; only the second line is parsed as the version.
                    streamReader.ReadLine();
                    return uint.Parse(streamReader.ReadLine());
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, fewer than two lines or a non-numeric
                // second line, is logged and yields 0.
                Logger.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filename, e.Message);
                return 0;
            }
        }

        private sealed class ResourceAttribute : AssignerFunction
        {
            public ResourceAttribute(int type)
                : base("External051CardVersionData", AssignerRegularity.Status, 0, type, DisplayAs.VersionList, null, InputValidity.None, OutputValidity.Any, DisplayUnits.None, LedColourType.None, true)
            {
            }

            public void DisplayVersion(string name, uint currentVersion, uint requiredVersion, string state, bool enableButton)
            {
                string requiredVersionString = requiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (requiredVersion == 0)
                {
                    requiredVersionString = "";
                }

                VersionListValueEventArgs valueEventArgs;

                string currentVersionString = currentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // A current version of 0 sends an empty list, which is how cleared slots remove
                // their row; a required version of 0 shows as a blank string.
                if (currentVersion > 0)
                {
                    valueEventArgs = new VersionListValueEventArgs(new[]
                    {
                        new VersionData(name, currentVersionString, requiredVersionString, state, enableButton, 0,0,0)
                    });
                }
                else
                {
                    valueEventArgs = new VersionListValueEventArgs(new VersionData[0]);
                }

                SendToDisplays(valueEventArgs);
            }

            /// <summary>
            /// Status only: values coming back from displays are ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Push button for one slot; the constructor creates connectors 0 to 3, so slots 2 and 3
        /// get buttons too.
        /// </summary>
        private sealed class TreeNodeLoader : AssignerFunction
        {
            private readonly MethodConverter m_methodConverter;
            private readonly int m_connector;

            public TreeNodeLoader(int connector, MethodConverter methodConverter)
                : base("External051CardFirmwareUpdate", AssignerRegularity.Status, 0, connector, DisplayAs.PushButton, null, InputValidity.Any, OutputValidity.Any, DisplayUnits.None, LedColourType.None, true)
            {
                m_methodConverter = methodConverter;
                m_connector = connector;
            }

            protected override void Input(ValueEventArgs e)
            {
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
                // Sets the flag from 0 to 1 atomically; because the flag is static, a press on any
                // of the four buttons is refused while another update runs.
                if (Interlocked.CompareExchange(ref Memory.UpdateInProgress, 1, 0) != 0)
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
                else
                {
                    // A background thread does not hold the process open; RunUpdate always clears
                    // the flag in its finally block.
                    var handler = new Thread(RunUpdate) { IsBackground = true, Name = "External 051 Card Firmware Update" };
                    handler.Start();
                    Utils.ControlProviderPaneSite.DisconnectServer(handler);
                }
            }

            private void ShowProgress(bool visible, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            private void RunUpdate(object state)
            {
                try
                {
                    ShowProgress(true, "Starting firmware update of external 051 card", 0);
                    string port = GetPort();
                    string filename;
                    uint expectedVersion;
                    // A zero reading in the connector's twin slot (2 for connector 0, 3 for
                    // connector 1) means no twin card, so the single-card file is used; connectors
                    // 2 and 3 match neither test and always take the twin file.
                    if (((m_connector == 0) && (m_methodConverter.GetBackplaneVersion(2) == 0)) ||
                        ((m_connector == 1) && (m_methodConverter.GetBackplaneVersion(3) == 0)))
                    {
                        filename = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirectory, FirmwareFilename);
                        expectedVersion = m_methodConverter.RequiredBackplaneVersion;
                    }
                    else
                    {
                        filename = Path.Combine(ProcessUtil.ExecutableDirectory, TwinFirmwareDirectory, TwinFirmwareFilename);
                        expectedVersion = m_methodConverter.RequiredVersion;
                    }
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, 
                        "Writing new external 051 card firmware to card=" + m_connector + ": current version=" + m_methodConverter.GetBackplaneVersion(m_connector) + ", required version=" + expectedVersion);

                    ShowProgress(true, "Updating firmware of external 051 card", 50);
                    // Progress jumps from 50 straight to 100, or back to 0, with no values
                    // reported in between.
                    if (NetworkResolver.OrderDisk(port, filename))
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Update of external 051 card firmware finished.");
                        ShowProgress(false, "Firmware update of external 051 card finished", 100);
                    }
                    else
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "Update of external 051 card firmware failed.");
                        ShowProgress(false, "Firmware update of external 051 card failed - programming error", 0);
                    }
                }
                catch (TextFileTree openError)
                {
                    // GetPort throws TextFileTree for its failures, and those land here with the
                    // "cable not found" message.
                    Logger.TraceEvent(TraceEventType.Error, 0, "Update of external 051 card firmware failed with: {0}", openError.Message);
                    ShowProgress(false, "Firmware update of external 051 card failed - cable not found", 0);
                }
                catch (Exception exception)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Update of external 051 card firmware failed with: {0}", exception.Message);
                    ShowProgress(false, "Firmware update of external 051 card failed", 0);
                }
                finally
                {
                    // Runs on success, failure and any exception, returning the flag from 1 to 0
                    // so later button presses are accepted.
                    Interlocked.Decrement(ref Memory.UpdateInProgress);
                }
            }

            private static string GetPort()
            {
                Dictionary<string, List<string>> cables;
                if (!NetworkResolver.SearchServer(out cables))
                {
                    throw new TextFileTree("Could not read USB Blaster info.");
                }
                // Waits five seconds after the cable list is read and before filtering it.
                Thread.Sleep(5000);
                List<KeyValuePair<string, List<string>>> cablesWithNoDevices = (from pair in cables where pair.Value.Count == 0 select pair).ToList();
                // Exactly one cable with an empty device list is required; for example, cable A
                // with one device and cable B with none returns "B", while two empty cables throw.
                if (cablesWithNoDevices.Count != 1)
                {
                    throw new TextFileTree(string.Format("Found {0} cables with no devices. Expecting 1.", cablesWithNoDevices.Count));
                }
                return cablesWithNoDevices[0].Key;
            }
        }
    }

    internal class Memory
    {
        /// <summary>
        /// 0 means idle and 1 means an update is running; the shown code changes it only through
        /// Interlocked calls.
        /// </summary>
        public static int UpdateInProgress;
    }
}
