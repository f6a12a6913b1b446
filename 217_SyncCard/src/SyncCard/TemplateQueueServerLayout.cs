/*
 * Checks and updates card firmware. The constructor reads the required version from the second
 * line of a text file beside the executable and creates two assigner functions: one publishes
 * version status and one runs the update. Assigning DisconnectAspect stores the reported version
 * and publishes status, offering an update whenever it differs from the required one. Any input to
 * the update function starts a background task. Under a lock, that task calls GenerateDatabase on
 * the GroupEditorServerLayout singleton with the firmware path and relays progress and outcome to
 * displays as popups.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;

namespace SyncCard
{
    internal sealed class TemplateQueueServerLayout
    {
        /// <summary>
        /// Both paths are relative to the executable directory and use backslash separators.
        /// </summary>
        private const string RequiredVersionFile = "SyncCardFirmware\\Firmware022Version.txt";
        private const string FirmwareFile = "SyncCardFirmware\\Firmware022.bin";
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", true);
        private readonly VersionDataFunction versionFunction;
        private readonly FirmwareUpdateFunction updateFunction;
        private readonly ushort requiredVersion;
        private ushort currentVersion;
        public TemplateQueueServerLayout()
        {
            // Read first so later DisconnectAspect comparisons have it; it stays 0 if the file
            // cannot be read.
            requiredVersion = ReadRequiredVersion(RequiredVersionFile);
            versionFunction = new VersionDataFunction();
            // Only the path is fixed here; the firmware file is not opened until an update runs.
            string path = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFile);
            updateFunction = new FirmwareUpdateFunction(path, this);
        }
        /// <summary>
        /// The setter publishes on every assignment, even of an unchanged value. Example: with
        /// required 22, a current value of 21 gives the hold-button prompt with an update flagged,
        /// while 22 gives Up to date.
        /// </summary>
        public ushort DisconnectAspect
        {
            get => currentVersion;
            set
            {
                currentVersion = value;
                if (currentVersion == requiredVersion)
                    versionFunction.SendVersion(currentVersion, requiredVersion, @"Up to date", false);
                else
                    versionFunction.SendVersion(currentVersion, requiredVersion, @"Press and hold button to start update (refer to install notes)", true);
            }
        }
        /// <summary>
        /// Skips the first line and parses the second with ushort.Parse under the current culture;
        /// lines "Version" and "22" give 22. Any exception, such as a missing file or text like
        /// 70000 that overflows, is traced and gives 0. A file with no second line gives 0 without
        /// a trace.
        /// </summary>
        private static ushort ReadRequiredVersion(string textFile)
        {
            ushort minVersion = 0;
            var filePath = Path.Combine(ProcessUtil.ExecutableDirectory, textFile);
            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    reader.ReadLine(); // Header line.
                    string versionString = reader.ReadLine();
                    if (versionString != null)
                    {
                        minVersion = ushort.Parse(versionString);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filePath, ex.Message);
            }
            return minVersion;
        }
        private sealed class VersionDataFunction : AssignerFunction
        {
            public VersionDataFunction()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.EventOutput, 0, 0, (DisplayAs)70, null, InputValidity.None, OutputValidity.String, DisplayUnits.None, default(LedColourType), true) { }
            public void SendVersion(ushort current, ushort required, string status, bool updateAvailable)
            {
                // Zero becomes an empty string, so an unknown version, such as the 0 from a failed
                // file read, shows blank.
                var currentText = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
                var requiredText = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);
                var eventArgs = new VersionListValueEventArgs(new[] { new VersionData(@"Sync Card", currentText, requiredText, status, updateAvailable, 0, 0, 0) });
                SendToDisplays(eventArgs);
            }
            /// <summary>
            /// Input is ignored; this function only sends.
            /// </summary>
            protected override void Input(ValueEventArgs e) { }
        }
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly string firmwareFilePath;
            private readonly TemplateQueueServerLayout updater;
            /// <summary>
            /// Static, so updates from every instance are serialized, and a second request waits
            /// for the first to finish.
            /// </summary>
            private static readonly object updateLock = new object();
            public FirmwareUpdateFunction(string firmwareFilePath, TemplateQueueServerLayout outer)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.EventOutput, 0, 0, (DisplayAs)71, null, InputValidity.Boolean, OutputValidity.String, DisplayUnits.None, default(LedColourType), true)
            {
                this.firmwareFilePath = firmwareFilePath;
                updater = outer;
            }
            private void ShowProgress(bool inProgress, string value, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, value, percent));
            }
            /// <summary>
            /// Relies on e.Caller being the assigner that RunUpdate passed to GenerateDatabase; any
            /// other type makes the cast throw InvalidCastException.
            /// </summary>
            private static void OnProgress(object sender, GroupEditorServerLayout.ConfigHelperServerLayout e)
            {
                var instance = ((FirmwareUpdateFunction)e.Caller);
                instance.ShowProgress(true, "Updating...", e.ProgressPercent);
            }
            /// <summary>
            /// The input value is never read, so any input starts an update. StartNew queues the
            /// work on the thread pool without waiting, so Input returns at once.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", updater.DisconnectAspect, updater.requiredVersion);
                Task.Factory.StartNew(RunUpdateTask);
            }
            private static void RunUpdate(FirmwareUpdateFunction assigner)
            {
                try
                {
                    // Called before the lock and paired with ExitActivator in finally, which runs
                    // even if waiting for the lock or the update throws.
                    ToolbarEventArgsServerLayout.DisableWindow("RunUpdateTask");

                    lock (updateLock)
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                            "Beginning update of Sync Card firmware.");

                        assigner.ShowProgress(true, "Update Sync Card firmware...", 0);

                        // The boolean result alone picks the success or failure message; progress
                        // reported in between goes through OnProgress.
                        var success = Singleton<GroupEditorServerLayout>.Instance.GenerateDatabase(assigner, OnProgress, assigner.firmwareFilePath);
                        if (success)
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                                "Update of Sync Card firmware successful.");
                            assigner.ShowProgress(false, "Update of Sync Card firmware successful", 100);
                        }
                        else
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            assigner.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch
                {
                    // An exception also shows the failure popup, and throw rethrows it with its
                    // original stack.
                    assigner.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                    throw;
                }
                finally
                {
                    ToolbarEventArgsServerLayout.ExitActivator();
                }
            }
            /// <summary>
            /// Instance wrapper so StartNew receives a parameterless action.
            /// </summary>
            private void RunUpdateTask()
            {
                RunUpdate(this);
            }
        }
    }
}
