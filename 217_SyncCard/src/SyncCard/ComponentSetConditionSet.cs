/*
 * Compares the sync card's installed firmware version with the version the shipped firmware
 * package requires, and runs a firmware update on request. The constructor reads the required
 * version from the second line of a text file beside the executable. It then creates two assigner
 * functions: one sends version rows to displays, and the other accepts an update request. Setting
 * InsertBuilder records the current version and pushes either an up-to-date row or an
 * update-available row. An update request runs on a thread-pool task under a static lock and hands
 * the firmware file to the card connection through FirmwareUpdateRunner, which relays percent
 * progress to a popup. On success the card is queried again so the displayed version refreshes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    internal sealed class ComponentSetConditionSet
    {
        /// <summary>
        /// File name of version number
        /// </summary>
        private const string VersionFileName = @"SyncCardFirmware\Firmware022Version.txt";
        /// <summary>
        /// File name of firmware
        /// </summary>
        private const string FirmwareFileName = @"SyncCardFirmware\Firmware022.bin";
        private static readonly SeverityTraceSource log = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);
        private readonly VersionDataFunction versionData;
        /// <summary>
        /// 0 when the version file could not be read or parsed; SendVersion then shows the required
        /// version as empty text.
        /// </summary>
        private readonly ushort requiredVersion;
        /// <summary>
        /// Stays 0 until InsertBuilder is set; RunUpdateTask sets it again after a successful
        /// update.
        /// </summary>
        private ushort currentVersion;

        public ComponentSetConditionSet()
        {
            string versionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, VersionFileName);
            requiredVersion = ReadRequiredVersion(versionFilePath);

            versionData = new VersionDataFunction();
            // The update function gets a reference back to this object so it can read
            // requiredVersion for logging and write InsertBuilder once the update succeeds.
            new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName), this);
        }
        /// <summary>
        /// Every set re-sends the version row, even when the value is unchanged, so displays show
        /// the last reported version.
        /// </summary>
        public ushort InsertBuilder
        {
            get
            {
                return currentVersion;
            }
            set
            {
                currentVersion = value;
                // Only an exact match counts as current; for example, current 21 against required
                // 22 flags an update, and so does 23 against 22.
                if (currentVersion == requiredVersion)
                {
                    versionData.SendVersion(currentVersion, requiredVersion, "Up to date", false);
                }
                else
                {
                    versionData.SendVersion(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }

        /// <summary>
        /// Read the required firmware version from the given file
        /// </summary>
        /// <returns>The firmware version or 0 if there's a problem</returns>
        private static ushort ReadRequiredVersion(string fileName)
        {
            ushort version = 0;
            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    // The first line is skipped and the version is taken from the second; a file
                    // with fewer than two lines leaves 0 without logging anything.
                    reader.ReadLine();
                    string line = reader.ReadLine();
                    if (line != null)
                    {
                        // Non-numeric text or a value above 65535 throws here and lands in the
                        // catch, which logs the error and returns 0.
                        version = UInt16.Parse(line);
                    }
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);
            }
            return version;
        }

        private sealed class VersionDataFunction : AssignerFunction
        {
            public VersionDataFunction()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.Static, 0, 0, DisplayAs.FirmwarePackageInfo, null, InputValidity.None, OutputValidity.Output, DisplayUnits.Raw, LedColourType.DefaultLedColour, true)
            {
            }

            public void SendVersion(ushort current, ushort required, string status, bool updateAvailable)
            {
                // 0 is treated as unknown and shown as an empty string rather than "0".
                string currentText = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
                string requiredText = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);
                string name = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";
                VersionListValueEventArgs args = new VersionListValueEventArgs(new[]
                    {
                        new VersionData(name, currentText, requiredText, status, updateAvailable, 0, 0, 0)
                    });
                SendToDisplays(args);
            }

            /// <summary>
            /// This function only feeds displays, so incoming values are ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly string firmwarePath;
            private readonly ComponentSetConditionSet owner;
            public FirmwareUpdateFunction(string firmwarePath, ComponentSetConditionSet owner)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.Static, 0, 0, DisplayAs.FirmwareVersionUpdate, null, InputValidity.ExactValue, OutputValidity.Output, DisplayUnits.Raw, LedColourType.DefaultLedColour, true)
            {
                this.firmwarePath = firmwarePath;
                this.owner = owner;
            }

            /// <summary>
            /// Static, so at most one update runs at a time across every instance; a second request
            /// waits for the first to finish rather than being rejected.
            /// </summary>
            private static readonly object updateLock = new object();

            private void ShowProgress(bool visible, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            /// <summary>
            /// This static handler recovers the function instance from Caller, which
            /// FirmwareUpdateRunner fills with the object passed to UpdateFirmware, here the
            /// FirmwareUpdateFunction itself.
            /// </summary>
            private static void OnUpdateProgress(object sender, UpdateProgressEventArgs e)
            {
                ((FirmwareUpdateFunction)e.Caller).ShowProgress(true, "Updating...", e.ProgressPercent);
            }
            /// <summary>
            /// The value in e is not examined, so any input starts an update; the work goes to a
            /// thread-pool task so this returns at once.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                log.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", owner.InsertBuilder, owner.requiredVersion);
                Task.Run(new Action(RunUpdate));
            }

            private static void RunUpdateTask(FirmwareUpdateFunction function)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");
                    lock (updateLock)
                    {
                        log.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
                        function.ShowProgress(true, "Update Sync Card firmware...", 0);
                        FirmwareUpdateRunner updater = new FirmwareUpdateRunner();
                        // Blocks until the card connection finishes with the file, while progress
                        // arrives through OnUpdateProgress along the way.
                        bool success = updater.UpdateFirmware(function, OnUpdateProgress, function.firmwarePath);
                        if (success)
                        {
                            log.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
                            function.ShowProgress(false, "Update of Sync Card firmware successful", 100);
                            // query the card so the displayed firmware version gets updated
                            try
                            {
                                // A failed version query after a good update is only logged; the
                                // success popup has already been closed.
                                function.owner.InsertBuilder = Singleton<SyncCardManager>.Instance.LoadPage.ViewPage();
                            }
                            catch (Exception ex)
                            {
                                log.TraceEvent(TraceEventType.Error, 0, $"RunUpdateTask: Failed to request firmware version after update: {ex}");
                            }
                        }
                        else
                        {
                            log.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", ex);
                    function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                    // The popup is closed first so it does not stay open; the exception is
                    // re-thrown only when the process is set to terminate on unhandled exceptions,
                    // which leaves the task faulted.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            private void RunUpdate()
            {
                RunUpdateTask(this);
            }
        }

        /// <summary>
        /// Carries the percent plus the object that started the update, so a static handler can
        /// route progress to the right instance.
        /// </summary>
        private class UpdateProgressEventArgs : EventArgs
        {
            private object caller;

            private int progressPercent;
            public UpdateProgressEventArgs()
            {
            }
            public object Caller
            {
                get
                {
                    return caller;
                }
                set
                {
                    caller = value;
                }
            }
            public int ProgressPercent
            {
                get
                {
                    return progressPercent;
                }
                set
                {
                    progressPercent = value;
                }
            }
        }

        private sealed class FirmwareUpdateRunner
        {
            /// <summary>
            /// Holds the caller only while UpdateFirmware runs, so OnCardProgress can stamp each
            /// event with it.
            /// </summary>
            private object caller;
            public FirmwareUpdateRunner()
            {
            }

            public bool UpdateFirmware(object caller, EventHandler<UpdateProgressEventArgs> progressHandler, string fileName)
            {
                log.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", fileName);
                bool result = false;
                this.caller = caller;
                // The handler is attached for this one call and removed after SortResource
                // returns; each update creates a new runner, so no handler from an earlier update
                // is on it.
                progress += progressHandler;
                ConnectionTableConditionSet connection = Singleton<SyncCardManager>.Instance.LoadPage;
                // With no card connection the result stays false and RunUpdateTask shows the
                // failure popup.
                if (connection != null)
                {
                    result = connection.SortResource(fileName, OnCardProgress);
                }
                else
                {
                    log.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }
                progress -= progressHandler;
                this.caller = null;
                return result;
            }

            private event EventHandler<UpdateProgressEventArgs> progress;

            /// <summary>
            /// Turns the connection's progress events into UpdateProgressEventArgs, copying only
            /// the percent; nothing is raised when no handler is attached.
            /// </summary>
            private void OnCardProgress(object sender, ConnectionTableConditionSet.QueueInfoConditionSet e)
            {
                progress?.Invoke(this, new UpdateProgressEventArgs { Caller = this.caller, ProgressPercent = e.ProgressPercent });
            }
        }
    }
}
