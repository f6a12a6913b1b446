/*
 * Compares the card's firmware version with a required version read from a text file beside the
 * executable, and runs the update on a background task when asked. The constructor reads the
 * required version, creates the display function, and creates an UpdateProgressFunction holding
 * the firmware file path and a reference back to this updater. Each assignment to FirmwareVersion
 * pushes one row to the displays, either up to date or asking the user to hold the button. Input
 * to the progress function starts a task that, under a static lock, has the card manager's
 * CopyToolbar apply the file through SearchBookmark, forwards card progress to a popup, then reads
 * the new version back into FirmwareVersion.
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

#pragma warning disable SA1600 // Elements should be documented
namespace SyncCard
{
    sealed class SyncCardFirmwareUpdater
    {
        #region constants

        private const string Firmware022VersionFile = "SyncCardFirmware\\Firmware022Version.txt";

        private const string Firmware022File = "SyncCardFirmware\\Firmware022.bin";

        private static readonly SeverityTraceSource Sauce = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

        #endregion constants

        private readonly VersionDisplay displayer;

        /// <summary>
        /// Stays 0 when the version file is missing, too short or unparsable, and 0 is shown as a
        /// blank on the display.
        /// </summary>
        private readonly ushort requiredVersion;

        private ushort firmwareVersion;

        #region Constructors

        public SyncCardFirmwareUpdater()
        {
            // Must be set before FirmwareVersion is first assigned, because the setter compares
            // against it.
            requiredVersion = ReadRequiredVersion(Firmware022VersionFile);

            displayer = new VersionDisplay();
            new UpdateProgressFunction(Path.Combine(ProcessUtil.ExecutableDirectory, Firmware022File), this);
        }

        #endregion Constructors

        #region Properties

        public ushort FirmwareVersion
        {
            get { return firmwareVersion; }
            set
            {
                firmwareVersion = value;
                // Exact match only: with a current version of 5 and a required version of 7, or
                // the reverse, the row is shown in error mode with the press-and-hold message.
                if (firmwareVersion == requiredVersion)
                {
                    displayer.ShowVersions(firmwareVersion, requiredVersion, "Up to date", false);
                }
                else
                {
                    displayer.ShowVersions(firmwareVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }

        #endregion Properties

        #region Helpers

        /// <summary>
        /// Read a version string from a text file
        /// </summary>
        /// <param name="versionFilePath">path to text file</param>
        /// <returns>numeric version number inside given file</returns>
        static ushort ReadRequiredVersion(string versionFilePath)
        {
            // Returned unchanged if the file has fewer than two lines or any step below throws.
            ushort result = 0;

            string absoluteFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, versionFilePath);

            try
            {
                using (StreamReader reader = new StreamReader(absoluteFilePath))
                {
                    // The first line is skipped; only the second line is read as the version
                    // number.
                    reader.ReadLine();
                    string versionLine2 = reader.ReadLine();

                    if (versionLine2 != null)
                    {
                        // Throws on non-numeric text or a value above 65535; the catch below turns
                        // that into a logged error and a result of 0.
                        result = ushort.Parse(versionLine2, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Sauce.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", absoluteFilePath, ex.Message);
            }
            return result;
        }

        #endregion Helpers

        #region Nested types

        /// <summary>
        /// Shows a static summary of the update status
        /// </summary>
        sealed class VersionDisplay : AssignerFunction
        {
            public VersionDisplay() : base(
                "SyncCardFirmwareVersionData",
                AssignerRegularity.Log | AssignerRegularity.Log,
                0,
                0,
                DisplayAs.VersionList,
                null,
                InputValidity.Unexpected,
                OutputValidity.Defined,
                DisplayUnits.Mask,
                LedColourType.Off,
                true)
            {
            }

            public void ShowVersions(ushort firmwareVersion, ushort requiredVersion, string status, bool errorMode)
            {
                // Zero is rendered as an empty string so an unknown version appears blank rather
                // than as 0.
                string firmwareString = firmwareVersion == 0 ? string.Empty : firmwareVersion.ToString(CultureInfo.InvariantCulture);
                string requiredString = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);

                // A single row whose label depends on Options.Options.IsBroadcastFamily.
                VersionListValueEventArgs versions = new VersionListValueEventArgs(new[]
                {
                    new VersionData((Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main"),
                                    firmwareString, requiredString, status, errorMode, "Update")
                });

                SendToDisplays(versions);
            }

            /// <summary>
            /// Display-only function, so any input it receives is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Provides progress updating for showing popup progress bar
        /// </summary>
        sealed class UpdateProgressFunction : AssignerFunction
        {
            private readonly string firmwareFile;

            private readonly SyncCardFirmwareUpdater updater;

            public UpdateProgressFunction(string firmwareFile, SyncCardFirmwareUpdater updater) :
                base(
                "SyncCardFirmwareUpdate",
                AssignerRegularity.Log | AssignerRegularity.Log,
                0,
                0,
          DisplayAs.VersionUpdateProgress,
                null,
          InputValidity.ResultOnly,
          OutputValidity.Defined,
          DisplayUnits.Mask,
          LedColourType.Off,
                true)
            {
                this.firmwareFile = firmwareFile;
                this.updater = updater;
            }

            /// <summary>
            /// Static, so update requests from any instance run one at a time; a second request
            /// waits for the first to finish and then runs its own update.
            /// </summary>
            private static readonly object updateLock = new object();

            void ShowProgress(bool visible, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            /// <summary>
            /// Static handler that recovers the instance from e.Caller, which FirmwareUpdateRunner
            /// fills with the caller object passed to UpdateFirmware, here the function itself.
            /// </summary>
            private static void OnProgress(object sender, ProgressEventArgs e)
            {
                ((UpdateProgressFunction)e.Caller).ShowProgress(true, "Updating...", e.ProgressPercent);
            }

            protected override void Input(ValueEventArgs e)
            {
                Sauce.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}",
                          updater.FirmwareVersion, updater.requiredVersion);

                // Runs the update on a thread-pool task so the caller of Input returns immediately
                // instead of blocking for the whole update.
                Task.Run(RunUpdate);
            }

            private static void RunUpdateTask(UpdateProgressFunction function)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");
                    lock (updateLock)
                    {
                        Sauce.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
                        function.ShowProgress(true, "Update Sync Card firmware...", 0);
                        FirmwareUpdateRunner updateFirmware = new FirmwareUpdateRunner();

                        // Passing the function as the caller is what lets OnProgress route each
                        // progress percentage back to this function's popup.
                        if (updateFirmware.UpdateFirmware(function, OnProgress, function.firmwareFile))
                        {
                            Sauce.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
                            function.ShowProgress(false, "Update of Sync Card firmware successful", 100);

                            // Set current firmware version on display manager
                            try
                            {
                                // Assigning through the setter also refreshes the version row on
                                // the displays; a failure here is logged without marking the
                                // update itself as failed.
                                function.updater.FirmwareVersion = Singleton<SyncCardManager>.Instance.CopyToolbar.FreeOutline();
                            }
                            catch (Exception ex)
                            {
                                Sauce.TraceEvent(TraceEventType.Error, 0, $"RunUpdateTask: Failed to request firmware version after update: {ex}");
                            }
                        }
                        else
                        {
                            Sauce.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Sauce.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", ex);
                    function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                    // After the failure is shown, the exception is rethrown only when the process
                    // is set to terminate on unhandled exceptions; otherwise it ends here.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every exit path, including the rethrow, so the thread's debug name
                    // never outlives the task.
                    ThreadManager.ClearDebugName();
                }
            }

            private void RunUpdate()
            {
                RunUpdateTask(this);
            }
        }

        class ProgressEventArgs : EventArgs
        {
            private object caller;
            private int progressPercent;
            public object Caller { get => caller; set => caller = value; }
            public int ProgressPercent { get => progressPercent; set => progressPercent = value; }
        }

        sealed class FirmwareUpdateRunner
        {
            /// <summary>
            /// Set only for the duration of UpdateFirmware, so every progress event raised during
            /// that call carries the same caller.
            /// </summary>
            private object caller;

            private event EventHandler<ProgressEventArgs> ProgressChanged;

            public bool UpdateFirmware(object caller, EventHandler<ProgressEventArgs> progressHandler, string firmwareFile)
            {
                Sauce.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", firmwareFile);
                bool result = false;

                this.caller = caller;
                // The handler is attached for this call and detached before returning, so progress
                // from a later call is not delivered to an earlier handler.
                this.ProgressChanged += progressHandler;

                IconOptionsEditorSerializer cache = Singleton<SyncCardManager>.Instance.CopyToolbar;

                // When there is no CopyToolbar, the update is logged as impossible and false is
                // returned.
                if (cache != null)
                {
                    result = cache.SearchBookmark(firmwareFile, OnCardProgress);
                }
                else
                {
                    Sauce.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }

                this.ProgressChanged -= progressHandler;
                this.caller = null;

                return result;
            }

            private void OnCardProgress(object sender, IconOptionsEditorSerializer.GroupSerializerEditorSerializer e)
            {
                // Converts the card's progress arguments into ProgressEventArgs stamped with the
                // stored caller, so the static handler can find its target.
                this.ProgressChanged?.Invoke(this,
                    new ProgressEventArgs() { Caller = this.caller, ProgressPercent = e.ProgressPercent });
            }
        }

        #endregion Nested types
    }
}
