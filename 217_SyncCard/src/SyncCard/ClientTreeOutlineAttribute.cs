namespace SyncCard
{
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

    /// <summary>
    /// Accessable on user interface for firmware update
    /// </summary>
    internal sealed class ClientTreeOutlineAttribute
    {
        #region Constants

        /// <summary>
        /// Trace source to log messages 
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

        /// <summary>
        /// File name containing firmware required version 
        /// </summary>
        private const string VersionFileName = @"SyncCardFirmware\Firmware022Version.txt";

        /// <summary>
        /// File name and path of Sync Card firmware image file.
        /// </summary>
        private const string FirmwareFileName = @"SyncCardFirmware\Firmware022.bin";

        #endregion

        #region Fields

        /// <summary>
        /// Sends card firmware versions to the displays
        /// </summary>
        private readonly VersionDataFunction versionFunction;

        /// <summary>
        /// Required Firmware version
        /// </summary>
        private readonly ushort requiredVersion;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientTreeOutlineAttribute"/> class.
        /// </summary>
        public ClientTreeOutlineAttribute()
        {
            // Get required firmware version
            this.requiredVersion = ReadRequiredVersion(VersionFileName);

            // Create assigner function for card version Request
            this.versionFunction = new VersionDataFunction();

            // Create assigner function for update firmware
            new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName), this);
        }

        public ushort OpenCondition
        {
            // Holds the last version assigned; it stays 0 until a version has been set.
            get => currentVersion;
            // Every assignment sends versions to the displays, even when the value has not
            // changed.
            set
            {
                currentVersion = value;

                // Send new card version to Displays
                if (currentVersion == requiredVersion)
                {
                    versionFunction.SendVersions(currentVersion, this.requiredVersion, "Up to date", false);
                }
                else
                {
                    versionFunction.SendVersions(currentVersion, this.requiredVersion, "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }

        private ushort currentVersion;

        /// <summary>
        /// Reads firmware update version from version file
        /// </summary>
        private static ushort ReadRequiredVersion(string fileName)
        {
            // Stays 0 when the file is missing, unreadable, has no second line, or its second line
            // is not a whole number from 0 to 65535; 0 is shown as blank on the displays.
            ushort version = 0;
            var filePath = Path.Combine(ProcessUtil.ExecutableDirectory, fileName);
            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    // The first line is a header and is skipped; only the second line holds the
                    // version, e.g. a second line of "22" gives 22.
                    reader.ReadLine();  // Header line
                    var line = reader.ReadLine();

                    if (line != null)
                    {
                        version = ushort.Parse(line, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filePath, exception.Message);
            }

            return version;
        }

        #region Assigner Functions

        /// <summary>
        /// Assigner function to request sync card version. Uses a asynchronous refresh rate so it updates automatically.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            public VersionDataFunction()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.Batched, 0, 0, DisplayAs.FirmwareUpdateVersionDisplay, null, InputValidity.EnsureExists, OutputValidity.EnsureExists, DisplayUnits.ExpandConditionally, LedColourType.DefaultTypeLed, true)
            {
            }

            /// <summary>
            /// Method to send version information to Displays
            /// </summary>
            /// <param name="mainVersion">
            /// Current Main card firmware version to display
            /// </param>
            /// <param name="requiredVersion">
            /// Required Firmware version to get from version file
            /// </param>
            /// <param name="status">
            /// Status text to display
            /// </param>
            /// <param name="updateAvailable">
            /// Whether an update can be started
            /// </param>
            public void SendVersions(
                ushort mainVersion, 
                ushort requiredVersion, 
                string status, 
                bool updateAvailable)
            {
                // A version of 0 is sent as an empty string, so an unknown or unread version shows
                // blank instead of "0".
                var mainFirmwareStr = mainVersion == 0 ? string.Empty : mainVersion.ToString(CultureInfo.InvariantCulture);
                var previousFirmwareStr = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
                // The row label depends on the product family; both versions share a single row.
                var mainProcessor = global::Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";

                // Concatenate (update) both sets of card versions into one list
                var versionEventArgs = new VersionListValueEventArgs(
                    new[]
                    {
                        new VersionData(mainProcessor, mainFirmwareStr, previousFirmwareStr, status, updateAvailable, "Update")
                    });
                // The list holds one entry, so each send replaces what the displays show for this
                // function.
                this.SendToDisplays(versionEventArgs);
            }

            /// <summary>
            /// Method to receive card version update request from Displays.
            /// </summary>
            /// <param name="e">
            /// Null arguments as this is an async type assigner function
            /// </param>
            protected override void Input(ValueEventArgs e)
            {
                // Not handled because we are Async type
            }
        }

        /// <summary>
        /// Assigner function to request Sync Card firmware update.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly string firmwareFileName;
            private readonly ClientTreeOutlineAttribute owner;

            /// <summary>
            /// Initializes a new instance of the <see cref="FirmwareUpdateFunction"/> class.
            /// </summary>
            /// <param name="firmwareFileName">
            /// File name and path of Sync Card firmware image file.
            /// </param>
            /// <param name="owner">
            /// Class that the Sync Card firmware assigner functions are attached to.
            /// </param>
            public FirmwareUpdateFunction(string firmwareFileName, ClientTreeOutlineAttribute owner)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.Batched, 0, 0, DisplayAs.FirmwareUpdate, null, InputValidity.EnsureExistsAndCheckValue, OutputValidity.EnsureExists, DisplayUnits.ExpandConditionally, LedColourType.DefaultTypeLed, true)
            {
                // The path is fixed when the function is created; the file is not checked until an
                // update runs.
                this.firmwareFileName = firmwareFileName;
                this.owner = owner;
            }

            /// <summary>
            /// Object lock used to protect RunUpdateTask method from fighting with itself
            /// </summary>
            private static readonly object updateLock = new object();

            /// <summary>
            /// Method to send progress bar information to displays
            /// </summary>
            private void SendProgress(bool show, string message, int percent)
            {
                var progressEventArgs = new ProgressPopupValueEventArgs(
                    show,
                    message,
                    percent);

                this.SendToDisplays(progressEventArgs);
            }

            /// <summary>
            /// Callback to receive updates on progress of firmware update
            /// </summary>
            private static void OnProgress(object sender, UpdateProgressEventArgs e)
            {
                // The caller is the instance
                ((FirmwareUpdateFunction)e.Caller).SendProgress(true, "Updating...", e.ProgressPercent);
            }

            /// <summary>
            /// Call this method when users presses this assigner function's "input"
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", this.owner.OpenCondition, this.owner.requiredVersion);

                // The update runs on a pool thread so the display input handler returns at once;
                // requests are queued behind updateLock, not rejected.
                Task.Run(this.StartUpdate);
            }

            /// <summary>
            /// Method to launch Sync Card firmware update
            /// </summary>
            private static void RunUpdateTask(FirmwareUpdateFunction function)
            {
                try
                {
                    // The debug name is set before taking the lock, so a queued request carries
                    // its name while it waits.
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");
                    lock (updateLock)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
                        // Shows the progress popup at 0% before the card is contacted, so the user
                        // sees the update has started.
                        function.SendProgress(true, "Update Sync Card firmware...", 0);

                        var updater = new FirmwareUpdater();
                        if (updater.UpdateFirmware(function, OnProgress, function.firmwareFileName))
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
                            // Hiding the popup at 100% closes the progress display before the new
                            // version is read back.
                            function.SendProgress(false, "Update of Sync Card firmware successful", 100);

                            // Reading back the version gets its own handler so a failed read after
                            // a good update is logged without being reported as an update failure.
                            try
                            {
                                // Assigning the version pushes it to the displays, so they show
                                // "Up to date" when it matches the required version.
                                function.owner.OpenCondition = Singleton<SyncCardManager>.Instance.CloneTemplateAndReplacePage.SelectAssistant();
                            }
                            catch (Exception exception)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, string.Format("RunUpdateTask: Failed to request firmware version after update: {0}", exception));
                            }
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            // A failed update hides the popup and leaves the displayed versions as
                            // they were.
                            function.SendProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception exception)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", exception);
                    function.SendProgress(false, "Update of Sync Card firmware failed", 0);
                    // The exception is rethrown only when the process is set to end on unhandled
                    // exceptions; otherwise it is logged and the task ends quietly.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every exit path, including the rethrow, so the debug name never
                    // outlives the task.
                    ThreadManager.ClearDebugName();
                }
            }

            /// <summary>
            /// Method to start new task to perform firmware update
            /// </summary>
            private void StartUpdate()
            {
                // Start firmware update in new task
                RunUpdateTask(this);
            }

        }
        #endregion Assigner Functions
        #region Event Handling

        /// <summary>
        /// Class contains firmware update progress information
        /// </summary>
        private class UpdateProgressEventArgs : EventArgs
        {
            #region Fields

            /// <summary>
            /// Object informs of progress
            /// </summary>
            private object caller;

            /// <summary>
            /// Progress percentage
            /// </summary>
            private int progressPercent;

            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="UpdateProgressEventArgs"/> class.
            /// </summary>
            public UpdateProgressEventArgs()
            {
            }

            #region Properties

            /// <summary>
            /// Gets or sets the object reporting progress level.
            /// </summary>
            public object Caller
            {
                get => caller;
                set => caller = value;
            }

            /// <summary>
            /// Gets or sets the progress percentage.
            /// </summary>
            public int ProgressPercent
            {
                get => progressPercent;
                set => progressPercent = value;
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Provides status on Sync card firmware update
        /// </summary>
        private sealed class FirmwareUpdater
        {
            /// <summary>
            /// Object informs of progress
            /// </summary>
            private object caller;

            /// <summary>
            /// Initializes a new instance of the <see cref="FirmwareUpdater"/> class.
            /// </summary>
            public FirmwareUpdater()
            {
            }

            /// <summary>
            /// Updates the Sync Card firmware.
            /// </summary>
            /// <param name="caller">
            /// The object reporting progress level.
            /// </param>
            /// <param name="progressHandler">
            /// The callback for progress events.
            /// </param>
            /// <param name="firmwareFileName">
            /// File name and path of the firmware image file.
            /// </param>
            /// <returns>
            /// True if successful, false if not
            /// </returns>
            public bool UpdateFirmware(object caller, EventHandler<UpdateProgressEventArgs> progressHandler, string firmwareFileName)
            {
                bool success = false;

                trace.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", firmwareFileName);
                // Stored in a field so OnCardProgress can tag each event with the object that
                // asked for the update.
                this.caller = caller;
                // The handler is attached only for this one call and removed afterwards, so a
                // later update never reports to an earlier caller.
                this.ProgressChanged += progressHandler;

                // Update the Main card firmware
                var card = Singleton<SyncCardManager>.Instance.CloneTemplateAndReplacePage;
                if (card != null)
                {
                    // Blocks until the card finishes; progress comes back through OnCardProgress
                    // during the call.
                    success = card.AttachComponent(firmwareFileName, this.OnCardProgress);
                }
                else
                {
                    // With no card present the result stays false and no progress events are
                    // raised.
                    trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }

                // Not in a finally block: if the card call throws, the handler and caller stay
                // attached to this updater, which is not reused.
                this.ProgressChanged -= progressHandler;
                this.caller = null;

                return success;
            }

            /// <summary>
            /// Event enabling cards to report progress
            /// </summary>
            private event EventHandler<UpdateProgressEventArgs> ProgressChanged;

            /// <summary>
            /// Passes on progress information from the card to subscribers
            /// </summary>
            private void OnCardProgress(object sender, DeviceTreeOutlineAttribute.DiskStreamOutlineAttribute e)
            {
                // The percentage is passed on unchanged from the card event.
                this.ProgressChanged?.Invoke(this, new UpdateProgressEventArgs() { Caller = this.caller, ProgressPercent = e.ProgressPercent });
            }
        }
    }
}
