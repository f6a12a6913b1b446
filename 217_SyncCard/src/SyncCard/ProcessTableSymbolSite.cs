/*
 * Compares the sync card's firmware version with a required version read from a text file next to
 * the executable, and runs a firmware update when the user presses the update button. The
 * constructor reads the required version and creates two assigner functions: one sends version
 * rows to the displays, and the other handles the button. Setting ConnectNode pushes a version row
 * marked either up to date or update available. A button press starts a background task that,
 * under a static lock, passes the firmware file to the sync card manager's IncreaseProject and
 * relays its progress to a popup. On success, the task stores the ushort returned by
 * DisconnectContext into ConnectNode.
 */
namespace SyncCard
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.SyncCard;
    using PRIRORA.UtilsLib;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;

    internal sealed class ProcessTableSymbolSite
    {
        private const string RequiredVersionFile = "SyncCardFirmware\\Firmware022Version.txt";
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SyncCardFirmwareUpdater", System.Diagnostics.SourceLevels.Information);

        private const string FirmwareFile = "SyncCardFirmware\\Firmware022.bin";

        private readonly FirmwareVersionAssigner versionAssigner;

        private readonly ushort requiredVersion;

        private ushort currentVersion;

        /// <summary>
        /// Skips the first line and parses the second line as an invariant-culture ushort, so a
        /// file whose second line is "22" gives 22. A file with fewer than two lines gives 0
        /// without logging. A missing file, or text that is not a whole number from 0 to 65535,
        /// gives 0 and logs the exception message.
        /// </summary>
        private static ushort ReadRequiredVersion(string fileName)
        {
            // 0 is the fallback value, and ShowVersion displays 0 as an empty string.
            ushort result = 0;

            string path = Path.Combine(ProcessUtil.ExecutableDirectory, fileName);
            try
            {
                using (var stream = new StreamReader(path))
                {
                    stream.ReadLine();
                    string line2 = stream.ReadLine();
                    if (line2 != null)
                    {
                        result = ushort.Parse(line2, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, ex.Message);
            }

            return result;
        }

        public ProcessTableSymbolSite()
        {
            requiredVersion = ReadRequiredVersion("SyncCardFirmware\\Firmware022Version.txt");
            versionAssigner = new FirmwareVersionAssigner();

            new FirmwareUpdateAssigner(Path.Combine(ProcessUtil.ExecutableDirectory, "SyncCardFirmware\\Firmware022.bin"), this);
        }

        /// <summary>
        /// The setter also refreshes the displays. For example, with a required version of 22,
        /// setting 21 shows the hold-button message with the update flag true, and setting 22 shows
        /// "Up to date" with the flag false. If the required version could not be read and is 0,
        /// every nonzero current version counts as not matching.
        /// </summary>
        public ushort ConnectNode
        {
            get
            {
                return currentVersion;
            }

            set
            {
                currentVersion = value;

                if (currentVersion == requiredVersion)
                {
                    versionAssigner.ShowVersion(currentVersion, requiredVersion, "Up to date", false);
                    return;
                }

                versionAssigner.ShowVersion(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        // Firmware version assigner
        private sealed class FirmwareVersionAssigner : AssignerFunction
        {
            public FirmwareVersionAssigner()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.Frequent, 0, 0, DisplayAs.SyncCardFirmware, null, InputValidity.IgnoreInput, OutputValidity.ControllerStatusChange)
            {
            }

            /// <summary>
            /// Builds a single VersionData row. A version of 0 is shown blank instead of "0", and
            /// the row label depends on Options.Options.IsBroadcastFamily.
            /// </summary>
            public void ShowVersion(ushort currentVersion, ushort requiredVersion, string status, bool updateAvailable)
            {
                string currentVersionText = currentVersion == 0 ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                string requiredVersionText = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);

                VersionListValueEventArgs data = new VersionListValueEventArgs(new VersionData[]
                {
                    new VersionData(Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main", currentVersionText,
                                requiredVersionText, status, updateAvailable, "Update")
                });

                SendToDisplays(data);
            }

            /// <summary>
            /// This assigner is created with InputValidity.IgnoreInput and only pushes output, so
            /// any input it receives is dropped.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // do nothing
            }
        }

        // Firmware Update assigner
        private sealed class FirmwareUpdateAssigner : AssignerFunction
        {
            private readonly string firmwarePath;

            /// <summary>
            /// Gives access to ConnectNode and requiredVersion for logging, and is the target for
            /// storing the version read after an update.
            /// </summary>
            private readonly ProcessTableSymbolSite owner;

            public FirmwareUpdateAssigner(string firmwarePath, ProcessTableSymbolSite owner)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.Frequent, 0, 0, DisplayAs.SyncCardFirmwareUpdate, null, InputValidity.SingleButton, OutputValidity.ControllerStatusChange)
            {
                this.firmwarePath = firmwarePath;
                this.owner = owner;
            }

            /// <summary>
            /// The lock is static, so it is shared by every instance. A second button press during
            /// an update queues its task behind the first one instead of running in parallel.
            /// </summary>
            private static readonly object UpdateLock = new object();

            private void ShowProgress(bool visible, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            /// <summary>
            /// Static handler that recovers the assigner from e.Caller. FirmwareUpdater fills
            /// Caller with the object passed to UpdateFirmware, so that object must be a
            /// FirmwareUpdateAssigner.
            /// </summary>
            private static void OnProgress(object sender, UpdateProgressEventArgs e)
            {
                ((FirmwareUpdateAssigner)e.Caller).ShowProgress(true, "Updating...", e.ProgressPercent);
            }

            protected override void Input(ValueEventArgs e)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
                    "User requested update of Sync Card firmware. Current version {0} Required version {1}", owner.ConnectNode, owner.requiredVersion);
                // Input returns at once, and the whole update runs on a thread pool task instead
                // of inside the input handler.
                Task.Run((Action)RunUpdate);
            }

            private static void RunUpdateTask(FirmwareUpdateAssigner assigner)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");

                    lock (UpdateLock)
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
                        assigner.ShowProgress(true, "Update Sync Card firmware...", 0);

                        FirmwareUpdater updater = new FirmwareUpdater();
                        // Progress callbacks reach OnProgress while this call is running.
                        if (updater.UpdateFirmware(assigner, OnProgress, assigner.firmwarePath))
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
                            assigner.ShowProgress(false, "Update of Sync Card firmware successful", 100);

                            try
                            {
                                // Setting ConnectNode here refreshes the version row on the
                                // displays. A failure at this step has its own catch, so a
                                // successful update is not reported as failed.
                                assigner.owner.ConnectNode = Singleton<SyncCardManager>.Instance.IncreaseAssistantAndSaveStream.DisconnectContext();
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("RunUpdateTask: Failed to request firmware version after update: {0}", ex));
                            }
                        }
                        else
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            assigner.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception hides the popup with a failure message. The exception is
                    // rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set;
                    // otherwise it is swallowed.
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", ex);
                    assigner.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every exit path, including a rethrow.
                    ThreadManager.ClearDebugName();
                }
            }

            /// <summary>
            /// Instance wrapper so that Task.Run can take a parameterless Action.
            /// </summary>
            private void RunUpdate()
            {
                RunUpdateTask(this);
            }
        }

        /// <summary>
        /// Carries the percent complete and the object that started the update back to the static
        /// OnProgress handler.
        /// </summary>
        private class UpdateProgressEventArgs : EventArgs
        {
            private object caller;
            private int progressPercent;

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

        /// <summary>
        /// Adapts the sync card manager's progress callback into UpdateProgressEventArgs tagged
        /// with the caller. RunUpdateTask creates a new updater for each update.
        /// </summary>
        private sealed class FirmwareUpdater
        {
            private event EventHandler<UpdateProgressEventArgs> ProgressChanged;

            private object caller;

            public bool UpdateFirmware(object caller, EventHandler<UpdateProgressEventArgs> progressHandler, string firmwarePath)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
                    "SyncCardManager: Sync card firmware update requested using file \"{0}\"", firmwarePath);
                bool result = false;

                // The caller and the handler are attached before the manager call and removed
                // after it, so they are held only for the duration of this call.
                this.caller = caller;

                this.ProgressChanged += progressHandler;

                var syncCardManager = Singleton<SyncCardManager>.Instance.IncreaseAssistantAndSaveStream;
                // With no sync card, the result stays false, and RunUpdateTask shows the failure
                // popup.
                if (syncCardManager != null)
                {
                    result = syncCardManager.IncreaseProject(firmwarePath, OnFirmwareProgress);
                }
                else
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }

                this.ProgressChanged -= progressHandler;

                this.caller = null;

                return result;
            }

            private void OnFirmwareProgress(object sender, DomainProviderSymbolSite.TreeNodeTreeSymbolSite e)
            {
                // The null-conditional call makes progress reported with no handler attached do
                // nothing. The sender passed on is the updater, not the manager.
                this.ProgressChanged?.Invoke(this, new UpdateProgressEventArgs { Caller = this.caller, ProgressPercent = e.ProgressPercent });
            }
        }
    }
}
