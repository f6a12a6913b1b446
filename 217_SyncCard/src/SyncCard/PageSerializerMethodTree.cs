/*
 * Compares the sync card's firmware version with a required version read from a text file beside
 * the executable, and publishes both to the displays. It also registers a display command that
 * updates the firmware. Assigning DisconnectBitmap sends the versions together with either "Up to
 * date" or a prompt to update. Input on the update command starts a background task. That task
 * takes a static lock and runs FirmwareUpdater against the card from the SyncCardManager
 * singleton, relaying card progress to the displays as a popup. On success it reads the card's
 * version back into DisconnectBitmap.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    sealed class PageSerializerMethodTree
    {
        /// <summary>
        /// Both paths are relative and are combined with ProcessUtil.ExecutableDirectory before
        /// use.
        /// </summary>
        const string VersionFileName = "SyncCardFirmware\\Firmware022Version.txt";
        const string FirmwareFileName = "SyncCardFirmware\\Firmware022.bin";

        static readonly PRIRORA.Severity.SeverityTraceSource trace =
            new PRIRORA.Severity.SeverityTraceSource(
                "SyncCardFirmwareUpdater", System.Diagnostics.SourceLevels.Information);

        readonly FirmwareVersionFunction versionFunction;
        /// <summary>
        /// This is 0 when the version file is missing or unreadable, or has no second line, and
        /// SendVersions then shows an empty required version.
        /// </summary>
        readonly ushort requiredVersion;
        ushort currentVersion;

        public PageSerializerMethodTree()
        {
            this.requiredVersion = ReadRequiredVersion(VersionFileName);
            this.versionFunction = new FirmwareVersionFunction();

            // Register for command to update firmware
            new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName), this);
        }

        public ushort DisconnectBitmap
        {
            get { return currentVersion; }
            set
            {
                // Every assignment resends to the displays, even one with an unchanged value. For
                // example, with required 5, a current of 4 gives the update prompt with
                // updateAvailable true, while a current of 5 gives "Up to date". If both are 0,
                // the status is also "Up to date".
                currentVersion = value;

                if (currentVersion == requiredVersion)
                {
                    versionFunction.SendVersions(currentVersion, requiredVersion, "Up to date", false);
                }
                else
                {
                    versionFunction.SendVersions(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }

        /// <summary>
        /// Reads the required firmware version from the version file
        /// </summary>
        /// <returns>Firmware version</returns>
        static ushort ReadRequiredVersion(string fileName)
        {
            // The result stays 0 on any failure, because the exception is logged and swallowed
            // below.
            var result = (ushort)0;
            var path = Path.Combine(ProcessUtil.ExecutableDirectory, fileName);
            try
            {
                using (var r = new StreamReader(path))
                {
                    // The first line is discarded and only the second is parsed, as an
                    // invariant-culture ushort. So "300" gives 300, while "70000" or "abc" throws,
                    // is caught, and leaves 0.
                    r.ReadLine();
                    var line = r.ReadLine();
                    if (line != null)
                    {
                        result = ushort.Parse(line, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersion: file '{0}' failed with '{1}'", path, e.Message);
            }
            return result;
        }

        /// <summary>
        /// Function that sends firmware versions to the displays
        /// </summary>
        sealed class FirmwareVersionFunction : AssignerFunction
        {
            public FirmwareVersionFunction()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.Anytime, 0, 0, DisplayAs.SyncCardFirmwareVersionData, null, InputValidity.Ignored,
                       OutputValidity.Ignored, DisplayUnits.None, LedColourType.None, true)
            { }

            public void SendVersions(ushort currentVersion, ushort requiredVersion, string status, bool updateAvailable)
            {
                // A value of 0 counts as unknown and is sent as an empty string rather than "0".
                string current = currentVersion == 0 ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                string required = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
                // The equipment label depends only on Options.Options.IsBroadcastFamily.
                string equip = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";
                var vle = new VersionListValueEventArgs(new[] {
                    new VersionData(equip, current, required, status, updateAvailable, 0, 0, 0) }
                );
                SendToDisplays(vle);
            }

            /// <summary>
            /// Input is ignored, because this function only pushes values out to the displays.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Function that requests firmware update
        /// </summary>
        sealed class FirmwareUpdateFunction : AssignerFunction
        {
            readonly string firmwarePath;
            readonly PageSerializerMethodTree owner;

            public FirmwareUpdateFunction(string firmwarePath, PageSerializerMethodTree owner)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.Anytime, 0, 0, DisplayAs.SyncCardFirmwareUpdate, null, InputValidity.RequiredString,
                       OutputValidity.Ignored, DisplayUnits.None, LedColourType.None, true)
            {
                this.firmwarePath = firmwarePath;
                this.owner = owner;
            }

            void SendProgress(bool show, string message, int percent)
            {
                SendToDisplays(
                    new ProgressPopupValueEventArgs(show, message, percent));
            }

            /// <summary>
            /// The lock is static, so update requests from any instance run one after another
            /// rather than at the same time.
            /// </summary>
            static readonly object updateLock = new object();

            /// <summary>
            /// The handler is static and is passed to FirmwareUpdater, so it recovers the target
            /// function from e.Caller, which UpdateFirmware sets to the caller it was given.
            /// </summary>
            static void OnUpdateProgress(object sender, UpdateProgressEventArgs e)
            {
                ((FirmwareUpdateFunction)e.Caller).SendProgress(true, "Updating...", e.ProgressPercent);
            }

            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "User requested update of Sync Card firmware. Current version {0} Required version {1}",
                    this.owner.DisconnectBitmap, this.owner.requiredVersion);

                // The update runs on a thread-pool task, so Input returns without waiting and the
                // task's outcome is not awaited here.
                System.Threading.Tasks.Task.Run(() => RunUpdate());
            }

            static void RunUpdateTask(FirmwareUpdateFunction function)
            {
                try
                {
                    // The debug name set here is removed in the finally block whatever the
                    // outcome.
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");

                    lock (updateLock)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "Beginning update of Sync Card firmware.");

                        // Indicate update to start
                        function.SendProgress(true, "Update Sync Card firmware...", 0);

                        var updater = new FirmwareUpdater();

                        // UpdateFirmware returns false when there is no card, and otherwise
                        // returns what FormatSolution returns.
                        if (updater.UpdateFirmware(
                                 function, OnUpdateProgress, function.firmwarePath))
                        {
                            trace.TraceEvent(TraceEventType.Information, 0,
                                "Update of Sync Card firmware successful.");

                            function.SendProgress(false, "Update of Sync Card firmware successful", 100);

                            try
                            {
                                // The setter resends the versions to the displays with the version
                                // just read. A failure here is only logged, and the success popup
                                // has already been sent.
                                function.owner.DisconnectBitmap = Singleton<PRIRORA.SyncCard.SyncCardManager>.Instance.CheckDomain.ResolveStub();
                            }
                            catch (Exception e)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0,
                                     string.Format("RunUpdateTask: Failed to request firmware version after update: {0}", e));
                            }
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Update of Sync Card firmware failed.");

                            function.SendProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the update path ends here, including one thrown while the
                    // lock is held. The displays get the failure popup, and the exception is
                    // rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
                    trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", e);
                    function.SendProgress(false, "Update of Sync Card firmware failed", 0);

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

            void RunUpdate()
            {
                RunUpdateTask(this);
            }
        }

        /// <summary>
        /// Carries the caller object with the percent, so the static OnUpdateProgress knows which
        /// function to notify.
        /// </summary>
        class UpdateProgressEventArgs : EventArgs
        {
            object caller;
            int progressPercent;

            public UpdateProgressEventArgs()
            { }

            public object Caller
            {
                get { return caller; }
                set { caller = value; }
            }
            public int ProgressPercent
            {
                get { return progressPercent; }
                set { progressPercent = value; }
            }
        }

        sealed class FirmwareUpdater
        {
            public FirmwareUpdater()
            { }

            /// <summary>
            /// The caller and the handler are attached only for the duration of this call and are
            /// detached again before the result is returned.
            /// </summary>
            public bool UpdateFirmware(object caller, EventHandler<UpdateProgressEventArgs> progressHandler,
                                                   string firmwarePath)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "SyncCardManager: Sync card firmware update requested using file \"{0}\"",
                    firmwarePath);
                bool result = false;
                this.caller = caller;
                this.ProgressChanged += progressHandler;
                // CheckDomain is null when no card is present, and the result then stays false.
                var syncCard = Singleton<PRIRORA.SyncCard.SyncCardManager>.Instance.CheckDomain;
                if (syncCard != null)
                {
                    result = syncCard.FormatSolution(firmwarePath, OnCardProgress);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }
                this.ProgressChanged -= progressHandler;
                this.caller = null;
                return result;
            }

            object caller;
            event EventHandler<UpdateProgressEventArgs> ProgressChanged;

            /// <summary>
            /// Each card progress report is turned into UpdateProgressEventArgs carrying the stored
            /// caller. When nothing is subscribed, the null-conditional call drops the report.
            /// </summary>
            void OnCardProgress(object sender, BookmarkStackMethodTree.FileResolverMethodTree e)
            {
                ProgressChanged?.Invoke(this,
                                        new UpdateProgressEventArgs
                                        {
                                            Caller = this.caller,
                                            ProgressPercent = e.ProgressPercent
                                        });
            }
        }
    }
}
