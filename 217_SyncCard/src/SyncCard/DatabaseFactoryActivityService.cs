/*
 * Shows the sync card's firmware version against a required version and runs a user-started
 * firmware update. The constructor reads the required version from a text file next to the
 * executable. It then creates one assigner function that sends version status to displays and a
 * second that handles the update request. Setting QuoteOptions records the current version and
 * pushes "Up to date" or an update prompt. An update runs along this path: Input, then Task.Run,
 * then RunUpdateTask under a static lock, then FirmwareUpdater.UpdateFirmware, then the card's
 * NavigatePane. Progress comes back through OnCardProgress and OnProgress as popup updates. On
 * success, the version read back from the card is assigned to QuoteOptions so the displayed status
 * refreshes.
 */
using System;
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
    internal sealed class DatabaseFactoryActivityService
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", System.Diagnostics.SourceLevels.Information);
        private const string RequiredVersionFile = @"SyncCardFirmware\Firmware022Version.txt";
        private const string FirmwareFile = @"SyncCardFirmware\Firmware022.bin";
        /// <summary>
        /// Stays 0 when the version file is missing, too short or does not parse.
        /// </summary>
        private readonly ushort requiredVersion;
        private readonly FirmwareVersionFunction versionFunction;
        /// <summary>
        /// Stays 0 until QuoteOptions is first set.
        /// </summary>
        private ushort currentVersion;

        public DatabaseFactoryActivityService()
        {
            requiredVersion = ReadRequiredVersion(RequiredVersionFile);

            versionFunction = new FirmwareVersionFunction();
            // The update function is not stored in a field. It receives this instance as owner so
            // it can read requiredVersion for logging and set QuoteOptions after an update.
            new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFile), this);
        }

        public ushort QuoteOptions
        {
            get => currentVersion;
            set
            {
                currentVersion = value;

                // Exact equality is used, so any other version, newer or older, offers an update.
                // If the file could not be read and no version has been reported, both values are
                // 0 and "Up to date" is shown.
                if (currentVersion == requiredVersion)
                {
                    versionFunction.SetVersion(currentVersion, requiredVersion, "Up to date",
                        false);
                }
                else
                {
                    versionFunction.SetVersion(currentVersion, requiredVersion,
                        "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }

        /// <summary>
        /// The first line of the file is skipped and only the second line is parsed. A file whose
        /// second line is "5" yields 5. A non-numeric value, or one above 65535, makes ushort.Parse
        /// throw; that is logged and the method returns 0.
        /// </summary>
        private static ushort ReadRequiredVersion(string relativePath)
        {
            ushort version = 0;
            string path = Path.Combine(ProcessUtil.ExecutableDirectory, relativePath);

            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    reader.ReadLine();

                    string line = reader.ReadLine();
                    if (line != null)
                    {
                        // ushort.Parse uses the current culture here, unlike the invariant-culture
                        // formatting in SetVersion.
                        version = ushort.Parse(line);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ReadRequiredVersion: file '{0}' failed with '{1}'", path, ex.Message);
            }

            return version;
        }

        private sealed class FirmwareVersionFunction : AssignerFunction
        {
            public FirmwareVersionFunction()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.InputKeyboardOnlyAssigner, 0, 0, DisplayAs.SyncCardFirmware, null, InputValidity.VersionData, OutputValidity.NoOutputs, DisplayUnits.Unitless, LedColourType.NoLeds, true)
            {
            }

            public void SetVersion(ushort current, ushort required, string status, bool updateAvailable)
            {
                // A version of 0 is treated as unknown and shown as blank text rather than "0".
                string currentText = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
                string requiredText = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);

                VersionListValueEventArgs args = new VersionListValueEventArgs(new[] { new VersionData("Sync Card Main", currentText, requiredText, status, updateAvailable, 0, 0, 0) });
                SendToDisplays(args);
            }

            /// <summary>
            /// Input is ignored because this function only displays version data.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Caller travels with each progress report so the static OnProgress handler can route it
        /// back to the function that started the update.
        /// </summary>
        private class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs()
            {
            }

            public int ProgressPercent { get; set; }

            public object Caller { get; set; }
        }

        private sealed class FirmwareUpdater
        {
            public FirmwareUpdater()
            {
            }

            private event EventHandler<ProgressEventArgs> ProgressChanged;

            /// <summary>
            /// Runs synchronously and returns false when no card is present. The handler is
            /// subscribed, and caller is stored, only for the length of the NavigatePane call.
            /// Progress callbacks that arrive while NavigatePane runs therefore carry this caller.
            /// If NavigatePane throws, the exception goes to the caller of this method.
            /// </summary>
            public bool UpdateFirmware(object caller, EventHandler<ProgressEventArgs> handler, string firmwarePath)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "SyncCardManager: Sync card firmware update requested using file \"{0}\"", firmwarePath);

                bool success = false;
                this.caller = caller;
                ProgressChanged += handler;
                // The card is looked up from the manager on each request, not held across updates.
                WindowTreeActivityService card = Singleton<SyncCardManager>.Instance.GenerateIconAndClonePane;
                if (card != null)
                {
                    success = card.NavigatePane(firmwarePath, OnCardProgress);
                }
                else
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "UpdateFirmware: No sync card to update");
                }

                ProgressChanged -= handler;
                this.caller = null;
                return success;
            }

            private void OnCardProgress(object sender, WindowTreeActivityService.TreeNodeResolverActivityService e)
            {
                // Progress with no subscriber is dropped. Only the percent is copied from the
                // card's event.
                ProgressChanged?.Invoke(this, new ProgressEventArgs { Caller = caller, ProgressPercent = e.ProgressPercent });
            }

            private object caller;
        }

        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            /// <summary>
            /// The lock is static, so it is shared by every instance. Only one update runs at a
            /// time, and repeated requests wait their turn on their own tasks.
            /// </summary>
            private static readonly object updateLock = new object();

            private readonly string firmwarePath;
            private readonly DatabaseFactoryActivityService owner;

            public FirmwareUpdateFunction(string firmwarePath, DatabaseFactoryActivityService owner)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.InputKeyboardOnlyAssigner, 0, 0, DisplayAs.SyncCardFirmwareUpdate, null, InputValidity.Input, OutputValidity.NoOutputs, DisplayUnits.Unitless, LedColourType.NoLeds, true)
            {
                this.firmwarePath = firmwarePath;
                this.owner = owner;
            }

            private void ShowProgress(bool show, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
            }

            private static void OnProgress(object sender, ProgressEventArgs e)
            {
                ((FirmwareUpdateFunction)e.Caller).ShowProgress(true, "Updating...", e.ProgressPercent);
            }

            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "User requested update of Sync Card firmware. Current version {0} Required version {1}",
                    owner.QuoteOptions, owner.requiredVersion);
                // Input returns at once. Each request queues a new thread-pool task, and
                // updateLock serializes those tasks.
                Task.Run(RunUpdate);
            }

            private static void RunUpdateTask(FirmwareUpdateFunction function)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");

                    lock (updateLock)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "Beginning update of Sync Card firmware.");
                        // The popup opens at 0 percent before the card is contacted.
                        function.ShowProgress(true, "Update Sync Card firmware...", 0);
                        FirmwareUpdater updater = new FirmwareUpdater();

                        if (updater.UpdateFirmware(function, OnProgress, function.firmwarePath))
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                "Update of Sync Card firmware successful.");
                            // show is false, so the popup is closed with the final message at 100
                            // percent.
                            function.ShowProgress(false, "Update of Sync Card firmware successful", 100);
                            try
                            {
                                // The version is read back from the card to refresh the displayed
                                // status. This has its own try, so a failure here, including a
                                // missing card, is only logged and does not count as a failed
                                // update.
                                function.owner.QuoteOptions =
                                    Singleton<SyncCardManager>.Instance.GenerateIconAndClonePane.RegisterNetwork();
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    string.Format("RunUpdateTask: Failed to request firmware version after update: {0}", ex));
                            }
                        }
                        else
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "Update of Sync Card firmware failed.");
                            // On failure the popup is closed at 0 percent.
                            function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", ex);
                    function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                    // The exception is swallowed after logging unless the process is set to end on
                    // unhandled exceptions. In that case it is rethrown into the task.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Clears the debug name set at the start on every path, including a rethrow.
                    ThreadManager.ClearDebugName();
                }
            }

            private void RunUpdate()
            {
                // Wrapper that gives Task.Run a parameterless delegate bound to this instance.
                RunUpdateTask(this);
            }
        }
    }
}
