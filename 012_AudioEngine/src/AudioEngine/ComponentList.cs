/*
 * Shows and updates the firmware of two internal 051 cards, indexed 0 and 1. The constructor
 * builds a version display and an update button for each card and reads the required version from
 * a text file beside the executable. It then registers OnVersionReceived. Reported versions go
 * through UpdateVersion, which compares them with the required version to choose the display text
 * and whether the button is enabled. Pressing a button runs UpdateFirmware on a background thread,
 * which finds a cable port, passes the port and the firmware file to ConditionTable.PrintStub, and
 * reports progress to the displays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Updates the 051 card FW
    /// </summary>
    internal class ComponentList
    {
        #region Private Types

        /// <summary>
        /// Displays the firmware version of an internal 051 card.
        /// </summary>
        private class VersionFunction : AssignerFunction
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="VersionFunction"/> class.
            /// </summary>
            public VersionFunction(int index)
                : base("Internal051CardFirmwareVersionData", AssignerRegularity.Single, 0, index, DisplayAs.VersionData,
                    null, InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
            {
            }

            /// <summary>
            /// Sets the data into the information display
            /// </summary>
            internal void SetInformation(string title, uint version, uint reqVersion, string explanation, bool enabled)
            {
                // A required version of 0 is shown as an empty string rather than "0".
                String reqVersionString = reqVersion.ToString(CultureInfo.InvariantCulture);
                if (reqVersion == 0)
                {
                    reqVersionString = "";
                }
                VersionListValueEventArgs updateEventArgs;
                String versionString = version.ToString(CultureInfo.InvariantCulture);
                // A version of 0 sends an empty list, so the display shows no entry whatever the
                // title, explanation or enabled flag say.
                if (version > 0)
                {
                    updateEventArgs = new VersionListValueEventArgs(new[] { new VersionData(title,
                            versionString, reqVersionString, explanation, enabled, 0, 0, 0) });
                }
                else
                {
                    updateEventArgs = new VersionListValueEventArgs(new VersionData[0]);
                }
                SendToDisplays(updateEventArgs);
            }

            /// <summary>
            ///     Ignores input.
            /// </summary>
            /// <param name="e">UpdateEventArgs info</param>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Input function for updating 051 card FW
        /// </summary>
        private class UpdateFunction : AssignerFunction
        {
            /// <summary>
            /// Back-reference used only to read the current and required versions for the trace
            /// message.
            /// </summary>
            private readonly ComponentList _parent;
            /// <summary>
            /// Card index, 0 or 1; it selects which of the two flags passed to QuoteReference is
            /// true, and it is shown to users as _card + 1.
            /// </summary>
            private readonly int _card;
            private readonly ActivatorInfo _driverMgr;

            /// <summary>
            /// Initialises a new instance of the <see cref="UpdateFunction" /> class.
            /// </summary>
            public UpdateFunction(int index, ComponentList parent, ActivatorInfo driverMgr)
                : base("Internal051CardFirmwareUpdate", AssignerRegularity.Single, 0, index, DisplayAs.Simple2SelectButton,
                    null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
            {
                _parent = parent;
                _card = index;
                _driverMgr = driverMgr;
            }

            /// <summary>
            ///     Starts the firmware update on a background thread unless one is already running.
            /// </summary>
            /// <param name="e">Value</param>
            protected override void Input(ValueEventArgs e)
            {
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                    "User requested internal 051 card firmware update.");
                // CompareExchange stores 1 only if the shared static field is 0 and returns the
                // old value. A result of 0 therefore means this call claimed the slot. Because the
                // field is shared, only one update can run at a time across both cards' buttons.
                if (Interlocked.CompareExchange(ref ConnectionTable.nextPropStore, 1, 0) == 0)
                {
                    var thread = new Thread(UpdateFirmware)
                    {
                        IsBackground = true,
                        Name = "Internal 051 Card Firmware Update"
                    };
                    thread.Start();
                    ToolbarEventArgsServerLayout.UncheckMethod(thread);
                }
                else
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                        "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            /// The parameter matches the ParameterizedThreadStart signature; Start() is called with
            /// no argument, so it receives null.
            /// </summary>
            private void UpdateFirmware(object thread)
            {
                try
                {
                    // Progress goes 0, 50, 100 with the popup flag true while running. The final
                    // message of each outcome sends false.
                    SendProgress(true, "Starting firmware update of internal 051 card " + (_card + 1), 0);

                    // For card 0 this passes (true, false) and for card 1 (false, true); the
                    // finally block passes (false, false) whatever the outcome.
                    ConditionTable.QuoteReference(_driverMgr.DisconnectEditor, _card == 0, _card == 1);

                    // Waits four seconds after the call above before the cable search starts.
                    Thread.Sleep(4000);

                    string firmwarePort = FindCablePort();

                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0,
                        "Writing new internal 051 card firmware to card=" + _card +
                        ": current version=" + _parent.GenerateDockingPane(_card) +
                        ", required version=" + _parent.DisableWindow);

                    SendProgress(true, "Updating firmware of internal 051 card " + (_card + 1), 50);

                    // The firmware file is resolved relative to the executable directory, e.g.
                    // <exe dir>\Firmware051\Firmware051.cdf.
                    string filePath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFile);
                    // A false result from PrintStub reports a programming error at 0 percent; true
                    // reports completion at 100 percent.
                    if (ConditionTable.PrintStub(firmwarePort, filePath))
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                            "Update of internal 051 card firmware finished.");

                        SendProgress(false, "Firmware update of internal 051 card " + (_card + 1) + " finished", 100);
                    }
                    else
                    {
                        UpdaterTrace.TraceEvent(TraceEventType.Error, 0,
                            "Update of internal 051 card firmware failed.");

                        SendProgress(false, "Firmware update of internal 051 card " + (_card + 1) + " failed - programming error", 0);
                    }
                }
                catch (PaneFactory ex)
                {
                    UpdaterTrace.TraceEvent(TraceEventType.Error, 0,
                        "Update of internal 051 card firmware failed with: {0}", ex.Message);

                    SendProgress(false, "Firmware update of internal 051 card " + (_card + 1) + " failed - cable not found", 0);
                }
                catch (Exception ex)
                {
                    UpdaterTrace.TraceEvent(TraceEventType.Error, 0,
                        "Update of internal 051 card firmware failed with: {0}", ex.Message);

                    SendProgress(false, "Firmware update of internal 051 card " + (_card + 1) + " failed", 0);
                }
                finally
                {
                    // The finally block runs on success, failure or exception. This resets the
                    // flags and decrements the guard from 1 back to 0, so a later button press can
                    // start a new update.
                    ConditionTable.QuoteReference(_driverMgr.DisconnectEditor, false, false);
                    Interlocked.Decrement(ref ConnectionTable.nextPropStore);
                }
            }

            private void SendProgress(bool popup, String text, int percentComplete)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(popup, text, percentComplete));
            }

            /// <exception cref="PaneFactory">Thrown when no usable cable is found.</exception>
            private static string FindCablePort()
            {
                //Check USB blaster is connected by seeing if we can find a cable
                if (!ConditionTable.DeployIcon(out Dictionary<string, List<string>> ftdiCables))
                {
                    // Signals through PaneFactory so the caller can report it as a cable problem
                    // rather than a generic failure.
                    throw new PaneFactory("Could not read USB Blaster info.");
                }

                //Make it more demonstrative that the search takes a while and no progress is being made
                Thread.Sleep(5000);

                // Keeps only cables whose device list is empty. For example, A:[dev], B:[], C:[]
                // yields B and C, and the return picks C, the last in the dictionary's enumeration
                // order.
                var cablesWithoutDevices = ftdiCables.Where(HasNoDevices).ToList();
                if (cablesWithoutDevices.Count > 0)
                {
                    return cablesWithoutDevices.Last().Key;
                }

                // Thrown when every cable found has at least one device, or when none were found
                // at all.
                throw new PaneFactory("Found 0 cables with no devices.");
            }

            private static bool HasNoDevices(KeyValuePair<string, List<string>> cable)
            {
                return cable.Value.Count == 0;
            }
        }

        #endregion Private Types

        #region Fields

        /// <summary>
        /// The three names below are joined with the executable directory to locate the firmware
        /// and version files.
        /// </summary>
        private const string FirmwareFolder = @"Firmware051"; //Subfolder from executables location that the firmware files are stored in
        private const string FirmwareFile = @"Firmware051.cdf"; //Firmware (source) file for internal 051 card
        private const string FirmwareVersionFile = @"Firmware051_version.txt"; //Text file containing version number of firmware (source) file

        /// <summary>
        /// Zero means no usable version file; UpdateVersion treats it as a missing update file.
        /// </summary>
        private readonly uint _required_version; //Version of 051 firmware required by installer
        /// <summary>
        /// Index 0 and 1 match the card indices used by the displays and buttons; 0 means no
        /// version known.
        /// </summary>
        private readonly uint[] _currentVersion = new uint[2]; //[2] - Version of 051 firmware actually running
        private readonly VersionFunction[] _versionDisplays = new VersionFunction[2]; //[2] - Version displays
        private readonly UpdateFunction[] _updateButtons = new UpdateFunction[2]; //[2] - Start buttons
        private readonly ActivatorInfo _activator;
        /// <summary>
        /// Static, so both UpdateFunction instances log to the same source.
        /// </summary>
        private static readonly SeverityTraceSource UpdaterTrace = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Verbose, true, false);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The displays must exist and the required version must be read before the callback is
        /// registered, since OnVersionReceived immediately uses both through UpdateVersion.
        /// </summary>
        public ComponentList(ActivatorInfo driverMgr)
        {
            _activator = driverMgr;

            _versionDisplays[0] = new VersionFunction(0);
            _versionDisplays[1] = new VersionFunction(1);

            _updateButtons[0] = new UpdateFunction(0, this, _activator);
            _updateButtons[1] = new UpdateFunction(1, this, _activator);

            _required_version = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareVersionFile));

            driverMgr.TestClient(67, OnVersionReceived);
        }

        #endregion Constructors

        /// <summary>
        /// Clears the version shown for both cards.
        /// </summary>
        public void UncheckMethod()
        {
            // Passing 0 makes each display receive an empty version list.
            UpdateVersion(0, 0);
            UpdateVersion(1, 0);
        }

        /// <summary>
        /// Gets the firmware version running on the indexed card.
        /// </summary>
        public uint GenerateDockingPane(int index)
        {
            // Index must be 0 or 1; any other value throws IndexOutOfRangeException.
            return _currentVersion[index];
        }

        /// <summary>
        /// Gets the firmware version required by the installer.
        /// </summary>
        public uint DisableWindow { get { return _required_version; } }

        /// <summary>
        /// The checks run in priority order: no current version, then no required version, then
        /// equal, else mismatch. For example, with required 12, a current 12 gives "Up to date"
        /// with the button disabled, and a current 11 enables the update prompt.
        /// </summary>
        private void UpdateVersion(int unit, uint version)
        {
            _currentVersion[unit] = version;

            if (_currentVersion[unit] == 0)
            {
                // The title is empty here, but SetInformation sends an empty list for version 0,
                // so none of these arguments are displayed.
                _versionDisplays[unit].SetInformation("", _currentVersion[unit], _required_version, "Error: No current version", false);
            }
            else if (_required_version == 0)
            {
                _versionDisplays[unit].SetInformation("Internal 051 Card " + (unit + 1), _currentVersion[unit], _required_version, "Error: Missing update file", false);
            }
            else if (_currentVersion[unit] == _required_version)
            {
                _versionDisplays[unit].SetInformation("Internal 051 Card " + (unit + 1), _currentVersion[unit], _required_version, "Up to date", false);
            }
            else
            {
                _versionDisplays[unit].SetInformation("Internal 051 Card " + (unit + 1), _currentVersion[unit], _required_version, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        private void OnVersionReceived(PathList value)
        {
            // Versions are applied only when the activator accepts the value's DisposeWindow;
            // otherwise the message is ignored and the displays keep their state.
            if (_activator.DisposeOutline(value.DisposeWindow))
            {
                // The first TestClient() result goes to card 0 and the second to card 1, so the
                // order of these two calls decides which card gets which value.
                UpdateVersion(0, value.TestClient());
                UpdateVersion(1, value.TestClient());
            }
        }

        /// <summary>
        /// Returns 0 when update-file access is off, the file is missing, it has fewer than two
        /// lines, or the second line fails uint.Parse. Any exception is logged and swallowed.
        /// </summary>
        private static uint ReadRequiredVersion(string filePath)
        {
            uint requiredVersion = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (var sr = new StreamReader(filePath))
                    {
                        // The first line is skipped; only the second line holds the version, e.g.
                        // a file "header" / "42" yields 42.
                        sr.ReadLine();
                        string strReqVer = sr.ReadLine();
                        if (strReqVer != null)
                        {
                            // uint.Parse uses the current culture and throws on negative, empty or
                            // non-numeric text. The catch turns that into a result of 0.
                            requiredVersion = uint.Parse(strReqVer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    UpdaterTrace.TraceEvent(TraceEventType.Error, 0,
                        "ReadRequiredVersion: file '{0}' failed with '{1}'", filePath, ex.Message);
                }
            }

            return requiredVersion;
        }
    }
}
