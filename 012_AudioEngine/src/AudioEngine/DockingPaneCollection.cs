/*
 * Reports and updates a 020 card's firmware. Required versions are read per hardware revision from
 * text files beside the executable and compared with the version the card reports, and the result
 * is pushed to displays through one assigner function. A second assigner function starts a
 * background update. It asks the external programmer tool which cables exist and which devices
 * each one carries, picks the first cable whose devices match a set for the card's revision, then
 * runs the tool on that revision's firmware file and shows progress. A shared flag changed with
 * Interlocked lets a new update start only while the flag is 0.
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
using Process=System.Diagnostics.Process;

namespace AudioEngine {
/// <summary>
/// Keeps the card's revision and reported version and passes them to its two assigner functions.
/// Revision 0 or 1 indexes FirmwareFiles, VersionFiles, RequiredDevices and requiredVersions alike,
/// so these tables must keep the same length and order.
/// </summary>
internal sealed class DockingPaneCollection : MenuItemInfo {
#region Types and Constants
    private const string FirmwareFolder             = "MadiMaxFirmware";
    private static readonly SeverityTraceSource Tracer =
        new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose, true, false);
    private static readonly string[] FirmwareFiles = {"MADIMax.cdf","MADIMax_5CGXFC9E7F31C8N.cdf"};
    private static readonly string[] VersionFiles = { "MADIMax_version.txt", "MADIMax_version_5CGXFC9E7F31C8N.txt" };
    /// <summary>
    /// One entry per hardware revision. Each entry lists alternative device sets, and a cable
    /// qualifies when it reports every name in any one set.
    /// </summary>
    private static readonly List<string[]>[] RequiredDevices;
    /// <summary>
    /// Required firmware version per revision, where 0 means the version file was not read or held
    /// no version.
    /// </summary>
    private readonly uint[] requiredVersions = new uint[2];
    /// <summary>
    /// Revision 0 accepts either of two device pairs. Revision 1 has a single pair.
    /// </summary>
    static DockingPaneCollection() {
        List<string[]> firstRevision;
        List<string[]> secondRevision;
        List<string[]> firstList;
        List<string[]> secondList;
        firstList = new List<string[]>();
        firstList.Add(new string[] { "EP4CGX75", "5M1270Z/EPM1270" });
        firstList.Add(new string[] { "EP4CGX50", "5M1270Z/EPM1270" });
        firstRevision = firstList;
        secondList = new List<string[]>();
        secondList.Add(new string[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" });
        secondRevision = secondList;
        RequiredDevices = new List<string[]>[] { firstRevision, secondRevision };
    }
    #endregion Types and Constants
#region Fields (3)

    private readonly VersionDataFunction versionData;
    private readonly FirmwareUpdateFunction firmwareUpdate;
    private readonly string cardName;

#endregion Fields (3)
#region Constructors (1)

    /// <summary>
    /// ReadRequiredVersions runs before the functions are built, so a later AttachNode finds the
    /// required versions in place. The version display starts as "No current version" until
    /// AttachNode reports real values.
    /// </summary>
    public DockingPaneCollection(string prefix, string cardName) {
        this.cardName = cardName;
        CurrentVersion = 0;
        HardwareRevision = 0;
        ReadRequiredVersions();
        versionData = new VersionDataFunction(prefix, this);
        versionData.ShowNoCurrentVersion();
        firmwareUpdate = new FirmwareUpdateFunction(prefix, this);
    }

#endregion Constructors (1)

    /// <summary>
    /// Returns the required version for the current revision. It is only valid while
    /// HardwareRevision is 0 or 1, because any larger value indexes past the two-element array.
    /// </summary>
    internal uint CopyEmulator {
		get { return requiredVersions[HardwareRevision]; }
	}

	internal string CheckMenuItem {
		get { return cardName; }
	}
    /// <summary>
    /// Checks the case in order: an unknown revision, then a missing required version, then no
    /// usable current version, then a comparison. For example, with revision 1, a required version
    /// of 42 and a reported 40, the versions differ, so the display shows both numbers with the
    /// update prompt and canUpdate set to true. If the card reported 42, it would show "Up to date"
    /// with updating disabled.
    /// </summary>
    internal override void AttachNode(uint hardwareRevision, uint currentVersion) {
        HardwareRevision = hardwareRevision;
        CurrentVersion = currentVersion;
        // This guard must stay before the array lookup below, because only revisions 0 and 1 have
        // table entries.
        if (HardwareRevision > 1) {
            Tracer.TraceEvent(TraceEventType.Error, 0,
                              $"{CheckMenuItem} 020 card hardware revision is too new: {HardwareRevision}");
            versionData.ShowVersion("", "","Error: Missing update file",false);
            return;
        }
        var requiredVersion = requiredVersions[HardwareRevision];
        // Zero comes from ReadRequiredVersions when the file was absent, unreadable or not
        // numeric.
        if (requiredVersion == 0) {
            versionData.ShowVersion("", "", "Error: Missing update file", false);
            return;
        }
        // A reported version of 0 or 1 is treated as no usable version from the card.
        if (CurrentVersion == 0 || CurrentVersion == 1) {
            Tracer.TraceEvent(TraceEventType.Error, 0,
                              $"{CheckMenuItem} 020 card firmware current version is missing: {CurrentVersion}");
            versionData.ShowVersion("", "", "Error: No current version", false);
            return;
        }
        string current = CurrentVersion.ToString(CultureInfo.InvariantCulture);
        string required = requiredVersion.ToString(CultureInfo.InvariantCulture);
        if (CurrentVersion == requiredVersion) {
            versionData.ShowVersion(current, required, "Up to date", false);
        } else {
            versionData.ShowVersion(current, required, "Press and hold button to start update (refer to install notes)", true);
        }
    }

    /// <summary>
    /// Returns the version display to its "No current version" state.
    /// </summary>
    internal override void InsertSymbol() {
        versionData.ShowNoCurrentVersion();
    }


    /// <summary>
    /// For each revision, reads the second line of that revision's version file and skips the first
    /// line. The default stays 0 when file access is disabled, the file has fewer than two lines,
    /// or opening or parsing fails. Failures are only traced, so construction continues.
    /// </summary>
    private void ReadRequiredVersions() {
        for (int revision = 0; revision < requiredVersions.Length; ++revision) {
            requiredVersions[revision] = 0;
            if ( ProcessUtil.AccessUpdateFiles ) {
                string path = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFiles[revision]);
                try
                {
                    using (var reader = new StreamReader(path))
                    {
                        reader.ReadLine();
                        string version = reader.ReadLine();
                        if (version != null)
                        {
                            // uint.Parse throws on non-numeric or negative text. The catch below
                            // then leaves the value at 0.
                            requiredVersions[revision] = uint.Parse(version);
                        }
                    }
                } catch ( Exception ex ) {
                    Tracer.TraceEvent( TraceEventType.Error, 0,
                                             "ReadRequiredVersions: file '{0}' failed with '{1}'", path, ex.Message
                                            );
                }
            }
        }
    }

#region Nested classes (2)

    /// <summary>
    /// Display-only function that sends one VersionData row, labelled with the card name, to the
    /// displays. Input to it is ignored.
    /// </summary>
    private sealed class VersionDataFunction : AssignerFunction {
        private readonly DockingPaneCollection owner;

        public VersionDataFunction(string prefix, DockingPaneCollection owner)
            : base($"{prefix}Dsp020CardVersionData", AssignerRegularity.ProductionBuildOnly, 0, 0,
                   DisplayAs.Dsp020CardVersion, null, InputValidity.Mandatory,
                   OutputValidity.OutputsAllowed, DisplayUnits.NoUnits, default(LedColourType), true) {
            this.owner = owner;
        }

        public void ShowNoCurrentVersion() {
            ShowVersion("", "", "Error: No current version", false);
        }

        /// <summary>
        /// Wraps the values in a one-element list, so each call replaces the whole row shown for
        /// this card.
        /// </summary>
        public void ShowVersion(string currentVersion, string requiredVersion, string status,
                                 bool canUpdate) {
            VersionListValueEventArgs args = new VersionListValueEventArgs(new[] {
                new VersionData($"{owner.CheckMenuItem} 020 Card", currentVersion, requiredVersion,
                                status, canUpdate, 0, 0, 0)
            });
            SendToDisplays(args);
        }

        protected override void Input(ValueEventArgs e) {}
    }

    /// <summary>
    /// Write-only function: any input it receives is taken as a request to start the firmware
    /// update.
    /// </summary>
    private sealed class FirmwareUpdateFunction : AssignerFunction {
        private readonly DockingPaneCollection owner;

        public FirmwareUpdateFunction(string prefix, DockingPaneCollection owner)
            : base($"{prefix}Dsp020CardFirmwareUpdate", AssignerRegularity.ProductionBuildOnly, 0, 0,
                   DisplayAs.Dsp020CardFirmwareUpdate, null, InputValidity.MandatoryWriteOnly,
                   OutputValidity.OutputsAllowed, DisplayUnits.NoUnits, default(LedColourType), true) {
            this.owner = owner;
        }

        /// <summary>
        /// The compare-exchange sets the shared flag from 0 to 1 only when it is 0. Only the caller
        /// that wins starts the worker thread, and other requests are logged and dropped. The
        /// worker is a background thread, so it does not keep the process alive on exit.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                              $"User requested {owner.CheckMenuItem} 020 card firmware update."
                                             );
            int previous = Interlocked.CompareExchange(ref ConnectionTable.nextPropStore, 1, 0);
            if (previous == 0) {
                var thread = new Thread(UpdateFirmware) {
                    IsBackground = true,
                    Name = "Internal " + owner.CheckMenuItem + " 020 Card Firmware Update"
                };
                thread.Start();
                // The started thread is passed on here after Start.
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(thread);
            } else {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                                                   "Ignoring request as another update is in progress.");
            }
        }

        private void ShowProgress(bool visible, string message, int percent) {
            SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
        }

        /// <summary>
        /// Runs on the worker thread and reports progress in steps: 0% at start, 50% once a cable
        /// is chosen, then a hidden popup with the final message. A cable lookup failure is
        /// reported apart from other exceptions. The finally block decrements the flag on every
        /// path, which lets the next request through.
        /// </summary>
        private void UpdateFirmware() {
            string card = owner.CheckMenuItem + " 020 card";
            try {
                ShowProgress(true, "Starting firmware update of " + card, 0);
                string cable = FindCable();
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                                                   TraceEventType.Information, 0,
                                                   "Writing new " + card + " firmware: revision=" + owner.HardwareRevision + ", current version="
                                                   + owner.CurrentVersion + ", required version="
                                                   + owner.CopyEmulator
                                                  );
                ShowProgress(true, "Updating " + card + " firmware", 50);

                // Programs the file matching the card's revision and returns true only when the
                // tool exits with code 0.
                if ( ConditionTable.PrintStub(cable, Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFiles[owner.HardwareRevision])) ) {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Update of " + card + " firmware finished.");
                    ShowProgress(false, "Firmware update of " + card + " finished (power cycle required)", 100);
                } else {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Update of " + card + " firmware failed.");
                    ShowProgress(false, "Firmware update of " + card + " failed - programming error", 0);
                }
            }
            catch ( PaneFactory cableError ) {
                Tracer.TraceEvent( TraceEventType.Error, 0, "Update of " + card + " firmware failed with: {0}", cableError.Message );
                ShowProgress(false, "Firmware update of " + card + " failed - cable not found", 0);
            }
            catch ( Exception ex ) {
                Tracer.TraceEvent( TraceEventType.Error, 0, "Update of " + card + " firmware failed with: {0}", ex.Message );
                ShowProgress( false, "Firmware update of " + card + " failed", 0 );
            } finally {
                Interlocked.Decrement(ref ConnectionTable.nextPropStore);
            }
        }

        /// <summary>
        /// Tries cables in dictionary order and, for each, every device set of the current
        /// revision. It returns the first cable that reports all names in a set. Matching uses
        /// List.Contains, so each required name must equal a reported device name exactly. For
        /// example, a cable reporting EP4CGX50 and 5M1270Z/EPM1270 fails the first revision-0 set
        /// and passes the second.
        /// </summary>
        private string FindCable() {
            if ( !ConditionTable.DeployIcon( out var cables ) ) {
                throw new PaneFactory( "Could not read USB Blaster info." );
            }
            var deviceSets = RequiredDevices[owner.HardwareRevision];
            foreach ( var cable in cables ) {
                Tracer.TraceEvent(TraceEventType.Information, 0,
                                         "Looking on cable: " + cable.Key);
                foreach ( var devices in deviceSets ) {
                    Tracer.TraceEvent(TraceEventType.Information, 0,
                                             devices.Aggregate("Looking for devices:",
                                                                                               JoinWithSpace));
                    int found = devices.Count(device => cable.Value.Contains(device));
                    if (found == devices.Length) {
                        Tracer.TraceEvent(TraceEventType.Information, 0,
                                                 "Found cable: {0}", cable.Key);
                        return cable.Key;
                    }
                }
            }
            // Reached when no cable is found, including when the tool lists no cables at all.
            throw new PaneFactory("Could not find cable with the required devices.");
        }

        private static string JoinWithSpace(string text, string device) {
            return text + " " + device;
        }

#endregion Nested classes (2)
    }
}

    /// <summary>
    /// IOException subtype used for cable-lookup and device-parsing failures, so callers can catch
    /// them apart from other errors.
    /// </summary>
    internal sealed class PaneFactory : IOException {
        public PaneFactory(string message)
            : base(message) {}
    }

    /// <summary>
    /// Static helpers that run the external programmer tool: list cables, list the devices on a
    /// cable, and program a file. Each one turns exceptions into a false result plus a trace.
    /// </summary>
    internal sealed class ConditionTable {
        private const string ProgrammerPath = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";
        private const int CableCapacity = 8;
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("UsbBlasterDriver", true);

        /// <summary>
        /// Runs the tool once for the cable list, then once per cable, and builds a map from cable
        /// name to device names. It returns false as soon as one step fails, leaving a partly
        /// filled map. On an exception, including a duplicate cable name in Add, the map is null.
        /// </summary>
        public static bool DeployIcon(out Dictionary<string,List<string>> cables) {
            try {
                cables = new Dictionary<string, List<string>>( CableCapacity );
                if (!ReadCableNames(out var cableNames)) {
                    return false;
                }
                foreach (string cableName in cableNames) {
                    if (!ReadDevicesOnCable(cableName, out var devices)) {
                        return false;
                    }
                    cables.Add(cableName, devices);
                }
                return true;
            }
            catch (Exception ex) {
                cables = null;
                Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the tool with the cable name in quotes and the firmware file name, using the
        /// firmware's folder as the working directory. It waits with no timeout, then pauses a
        /// further 5 seconds before reporting whether the exit code was 0.
        /// </summary>
        public static bool PrintStub( string cableName, string firmwarePath ) {
            try {
                if (!File.Exists(ProgrammerPath)) {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }
                string directory = Path.GetDirectoryName(firmwarePath);
                string fileName = Path.GetFileName(firmwarePath);
                int exitCode;
                using (var process = new Process()) {
                    process.StartInfo.FileName = ProgrammerPath;
                    process.StartInfo.Arguments = "-c \"" + cableName + "\" " + fileName;
                    process.StartInfo.WorkingDirectory = directory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;
                    process.Start();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
                Thread.Sleep(5000);
                return (exitCode == 0);
            }
            catch (Exception ex) {
                Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds an argument with ImageHelper.PrintStub(30, 128), applies the flag, passes it to
        /// site.RemoveResource, then blocks the caller for 2 seconds.
        /// </summary>
        public static void DisconnectAspect(FormSite site, bool first) {
            ImageHelper arg = ImageHelper.PrintStub(30, 128);
            arg.UncheckMethod(first);
            site.RemoveResource(arg, false);
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Same pattern as DisconnectAspect but with 31 and two flags, applied in the order first,
        /// then second.
        /// </summary>
        public static void QuoteReference(FormSite site, bool first, bool second) {
            ImageHelper arg = ImageHelper.PrintStub(31, 128);
            arg.UncheckMethod(first);
            arg.UncheckMethod(second);
            site.RemoveResource(arg, false);
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Same pattern with 32 and two flags, followed by the same 2-second pause.
        /// </summary>
        public static void UncheckMethod( FormSite site, bool first, bool second ) {
            ImageHelper arg = ImageHelper.PrintStub(32, 128);
            arg.UncheckMethod(first);
            arg.UncheckMethod(second);
            site.RemoveResource(arg, false);
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Runs the tool with -l and passes each output line to AddCableName. Stderr is read
        /// asynchronously and discarded, and stdout is read to the end before waiting, so a full
        /// pipe cannot stall the child. The 5-second wait result is not checked. A missing tool
        /// returns false with an empty list.
        /// </summary>
        private static bool ReadCableNames( out List<string> cableNames ) {
            try {
                cableNames = new List<string>( CableCapacity );
                if (!File.Exists(ProgrammerPath)) {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }
                string output;
                using (var process = new Process()) {
                    process.StartInfo.FileName = ProgrammerPath;
                    process.StartInfo.Arguments = "-l";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += IgnoreErrorData;
                    process.Start();
                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit( 5000 );
                }
                using (var reader = new StringReader(output)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        AddCableName(line, cableNames);
                    }
                }

                return true;
            }
            catch (Exception ex) {
                cableNames = null;
                Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the tool with -c and -a for one cable and feeds each line to the parser until it
        /// reaches Done. Output that never mentions the cable gives true with an empty list, which
        /// no device set then matches. A parse error thrown as PaneFactory is caught here and gives
        /// false with a null list.
        /// </summary>
        private static bool ReadDevicesOnCable(string cableName, out List<string> devices) {
            try {
                devices = new List<string>( 2 );
                if (!File.Exists(ProgrammerPath)) {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }
                string output;
                using (var process = new Process()) {
                    process.StartInfo.FileName = ProgrammerPath;
                    process.StartInfo.Arguments = "-c \"" + cableName + "\" -a";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += IgnoreErrorData;
                    process.Start();
                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit( 5000 );
                }
                using (var reader = new StringReader(output)) {
                    var state = ParseState.FindingCable;
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        ParseDeviceLine(cableName, ref state, line, devices);
                        if (state == ParseState.Done)
                            break;
                    }
                }

                return true;
            }
            catch (Exception ex) {
                devices = null;
                Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A line with the cable marker is always longer than three characters, so Substring(3)
        /// cannot throw. The remainder, minus its first three characters, is kept verbatim and
        /// later quoted after -c.
        /// </summary>
        private static void AddCableName(string line, List<string> cableNames) {
            if (line.Contains("USB-Blaster")) {
                string cableName = line.Substring(3);
                Tracer.TraceEvent(TraceEventType.Information, 0, "Found cable '{0}'", cableName);
                cableNames.Add(cableName);
            }
        }

        /// <summary>
        /// Empty lines are skipped in every state. The parser first waits for a line that names the
        /// cable, then reads device lines. It stops on an info line, an unreadable chain, an
        /// unindented line or a line that does not split into exactly two tokens. It throws on an
        /// error or a locked chain. "Info" is tested before "Error", so a line with both only ends
        /// parsing.
        /// </summary>
        private static void ParseDeviceLine(string cableName, ref ParseState state, string line,
                                      List<string> devices) {
            if ( String.IsNullOrEmpty( line ) ) {
                return;
            }
            switch ( state ) {
                    case ParseState.FindingCable:
                        if (line.Contains(cableName)) {
                            state = ParseState.ReadingDevices;
                        }
                        break;
                    case ParseState.ReadingDevices: {
                        if (line.Contains("Info") ||
                            line.Contains("Unable to read device chain")) {
                            state = ParseState.Done;
                        }
                        else if (line.Contains("Error") ||
                                 line.Contains("Unable to lock chain")) {
                            throw new PaneFactory("Error while parsing device names.");
                        }
                        else {
                            if (line.StartsWith(" ") == false) {
                                state = ParseState.Done;
                                break;
                            }
                            // A null separator splits on whitespace. For example, "  X  EP4CGX75"
                            // yields two tokens, and EP4CGX75 is added as a device.
                            string[] parts = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length != 2) {
                                state = ParseState.Done;
                            }
                            else {
                                string device = parts[1];
                                Tracer.TraceEvent(TraceEventType.Information, 0,
                                        "Found device '{0}'", device);
                                devices.Add(device);
                            }
                        }
                    }
                    break;
                }
        }

        /// <summary>
        /// Handler that empties the asynchronously read stderr stream without keeping its text.
        /// </summary>
        private static void IgnoreErrorData( object sender, DataReceivedEventArgs e ) {}
        private enum ParseState {
            FindingCable,
            ReadingDevices,
            Done
        }
    }
}
