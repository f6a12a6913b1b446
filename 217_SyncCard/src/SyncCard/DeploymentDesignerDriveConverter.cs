/*
 * Shows the sync card main firmware version on the console displays and runs a firmware update
 * when the user asks for one. SyncCardFirmwareUpdater reads the required version from a text file
 * at construction and creates two assigner functions: one only displays versions, and the other
 * takes the update request. Setting QuoteActivity stores the card's current version and refreshes
 * the display, offering an update only when that version differs from the required one. An update
 * request starts a background task that, under a static lock, asks the SyncCardManager singleton
 * to load the firmware file, relays its percentage progress to a popup, and on success reads the
 * version back into QuoteActivity.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace SyncCard
{
    internal sealed class SyncCardFirmwareUpdater
    {
        #region constructors / destructors

        /// <summary>
        /// The required version is read once here, and a file that cannot be read leaves it 0. The
        /// update function is given this instance so it can log both versions and set QuoteActivity
        /// after a successful update.
        /// </summary>
        public SyncCardFirmwareUpdater()
        {
            m_requiredFirmwareVersion = ReadRequiredVersion(FirmwareVersionRelativePath);
            m_versionDisplay = new FirmwareVersionFunction();
            new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareRelativePath), this);
        }

        #endregion

        #region public properties

        /// <summary>
        /// Holds the current firmware version reported by the card, and every set re-sends the
        /// display. A value equal to the required version shows "Up to date" with no update.
        /// Anything else, for example 21 against 22, offers an update. If the version file could
        /// not be read, the required version is 0, so any non-zero current version offers an
        /// update.
        /// </summary>
        public ushort QuoteActivity 
        {
            get 
            { 
                return m_currentFirmwareVersion;
            }
            set 
            {
                m_currentFirmwareVersion = value;
                if (m_currentFirmwareVersion == m_requiredFirmwareVersion)
                {
                    m_versionDisplay.ShowVersion(m_currentFirmwareVersion, m_requiredFirmwareVersion, "Up to date", false);
                }
                else
                {
                    m_versionDisplay.ShowVersion(m_currentFirmwareVersion, m_requiredFirmwareVersion,
                        "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }
        #endregion

        #region private data

        /// <summary>
        /// Both paths are combined with the executable directory before use.
        /// </summary>
        private const string FirmwareVersionRelativePath = @"SyncCardFirmware\Firmware022Version.txt";
        private const string FirmwareRelativePath = @"SyncCardFirmware\Firmware022.bin";
        private readonly FirmwareVersionFunction m_versionDisplay;
        private readonly ushort m_requiredFirmwareVersion;
        private ushort m_currentFirmwareVersion;
        private static readonly SeverityTraceSource sourceLog = 
            new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

        #region private methods

        /// <summary>
        /// Skips the first line and parses the second as a decimal ushort. A missing second line
        /// gives 0. A missing file, non-numeric text or a value above 65535 throws inside the try,
        /// is logged and also gives 0, so callers cannot tell a failure from version 0.
        /// </summary>
        private static ushort ReadRequiredVersion(string relativePath)
        {
            ushort result = 0;
            var fileName = Path.Combine(ProcessUtil.ExecutableDirectory, relativePath);

            try
            {
                using (var reader = new StreamReader(fileName))
                {
                    reader.ReadLine();
                    var version = reader.ReadLine();
                    if (version != null)
                    {
                        result = ushort.Parse(version, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch(Exception ex)
            {
                sourceLog.TraceEvent(TraceEventType.Error, 0,
                                     "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);
            }
            return result;
        }
        #endregion
        #endregion

        #region nested classes

        /// <summary>
        /// Display-only assigner function that publishes a single version row; it is marked
        /// InputInvalid, and its Input ignores anything sent.
        /// </summary>
        private sealed class FirmwareVersionFunction : AssignerFunction
        {
            #region Construction
            public FirmwareVersionFunction() : base(
                "SyncCardFirmwareVersionData",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsVersionData,
                null,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Orange,
                true)
            {
            }
            #endregion

            #region Public methods
            /// <summary>
            /// A version of 0 is shown as empty text, so an unknown current or required version
            /// leaves its column blank. The row name follows Options.IsBroadcastFamily, and the
            /// one-row list goes out through SendToDisplays.
            /// </summary>
            public void ShowVersion(ushort currentVersion, ushort requiredVersion, string status, bool canUpdate)
            {
                var currentText = currentVersion == 0 ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                var requiredText = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
                string updatename = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";
                var versions = new VersionListValueEventArgs(new[]
                {
                    new VersionData(updatename,
                        currentText,
                        requiredText,
                        status, canUpdate, "Update", 0, 0, 0, null)
                });
                SendToDisplays(versions);
            }
            #endregion

            #region Protected methods
            protected override void Input(ValueEventArgs e)
            {
            }
            #endregion
        }

        /// <summary>
        /// Assigner function that accepts input. Any input starts an update of the firmware file at
        /// m_firmwarePath, and progress is shown in a popup.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            #region construction
            public FirmwareUpdateFunction(string firmwarePath, SyncCardFirmwareUpdater owner) : base(
                "SyncCardFirmwareUpdate",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsUpdateProgress,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Orange,
                true)
            {
                m_firmwarePath = firmwarePath;
                m_owner = owner;
            }
            #endregion

            #region public methods

            #endregion

            #region public properties

            #endregion

            #region private data
            /// <summary>
            /// Static, so updates from every instance are serialised: a second request blocks its
            /// task until the running update finishes, and then it runs its own update.
            /// </summary>
            private static readonly object UpdateLock = new object();

            private readonly string m_firmwarePath;
            private readonly SyncCardFirmwareUpdater m_owner;

            #endregion

            #region protected methods

            #endregion

            #region private methods

            #region Event handlers
            
            private void ShowProgress(bool show, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
            }

            /// <summary>
            /// Static handler passed to FirmwareUpdater; it finds the function to update through
            /// e.Caller, which must be the FirmwareUpdateFunction given as caller to
            /// UpdateFirmware, or the cast throws.
            /// </summary>
            private static void OnProgress(object sender, UpdateProgressEventArgs e)
            {
                ((FirmwareUpdateFunction)e.Caller).ShowProgress(
                                                         true, "Updating...", e.ProgressPercent);
            }
            #endregion
            #region Thread methods

            /// <summary>
            /// Logs both versions and hands the work to the thread pool, so Input returns at once;
            /// the value in e is never examined.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                sourceLog.TraceEvent(
                    TraceEventType.Information, 0,
                    "User requested update of Sync Card firmware. Current version {0} Required version {1}",
                    m_owner.QuoteActivity, m_owner.m_requiredFirmwareVersion);
                Task.Run(new Action(RunUpdate));
            }

            private static void RunUpdateTask(FirmwareUpdateFunction function)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");
                    lock (UpdateLock)
                    {
                        sourceLog.TraceEvent(TraceEventType.Information, 0,
                                             "Beginning update of Sync Card firmware.");
                        // The popup opens at 0% before the load starts, and OnProgress then moves
                        // it as the manager reports progress.
                        function.ShowProgress(true, "Update Sync Card firmware...", 0);

                        var loader = new FirmwareUpdater(); 
                        if (loader.UpdateFirmware(function, OnProgress, function.m_firmwarePath))
                        {
                            sourceLog.TraceEvent(TraceEventType.Information, 0,
                                                 "Update of Sync Card firmware successful.");
                            function.ShowProgress(false, "Update of Sync Card firmware successful", 100);
                            // request updated version to be sure it worked.
                            try
                            {
                                // Reads the version back from the card; the QuoteActivity setter
                                // refreshes the display, so a mismatch here shows the update
                                // prompt again. A failure in this step is only logged, and the
                                // update still counts as successful.
                                function.m_owner.QuoteActivity = Singleton<SyncCardManager>.Instance.IncreaseMenuItemAndAddCommand.CloseReference();
                            }
                            catch (Exception err)
                            {
                                sourceLog.TraceEvent(TraceEventType.Error, 0,
                                                     string.Format(
                                                         "RunUpdateTask: Failed to request firmware version after update: {0}",
                                                         err));
                            }
                        }
                        else
                        {
                            sourceLog.TraceEvent(TraceEventType.Error, 0,
                                                 "Update of Sync Card firmware failed.");
                            // Closes the popup with the failure message and leaves the version
                            // display as it was.
                            function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    sourceLog.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", ex);
                    function.ShowProgress(false, "Update of Sync Card firmware failed", 0);

                    // After logging and closing the popup, the exception is rethrown only when the
                    // process is set to terminate on unhandled exceptions; otherwise it stops
                    // here.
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
            #endregion

        
            private void RunUpdate()
            {
                RunUpdateTask(this);
            }
            #endregion
        }

        /// <summary>
        /// Carries the progress percentage together with the caller object given to UpdateFirmware,
        /// so that a static handler can tell which function to update.
        /// </summary>
        private class UpdateProgressEventArgs : EventArgs
        {
            public object Caller { get; set; }
            public int ProgressPercent { get; set; }
        }


        #region Nested classes

        private sealed class FirmwareUpdater
        {
            #region Public methods

            private object m_caller;
            /// <summary>
            /// Stores the caller and subscribes progressHandler only for the length of this call,
            /// then detaches both, so progress from this load reaches only this caller. Returns
            /// false without trying when the SyncCardManager singleton yields no manager.
            /// </summary>
            public bool UpdateFirmware(object caller, EventHandler<UpdateProgressEventArgs> progressHandler, string fileName)
            {
                sourceLog.TraceEvent(TraceEventType.Information, 0,
                    "SyncCardManager: Sync card firmware update requested using file \"{0}\"",
                    fileName);

                var updateSucceeded = false;

                m_caller = caller;
                ProgressChanged += progressHandler;
                var syncCardManager = Singleton<SyncCardManager>.Instance.IncreaseMenuItemAndAddCommand;
                if (syncCardManager != null)
                {
                    // ExtractSolution performs the load and reports progress through
                    // OnComponentProgress; its return value becomes the result of the update.
                    updateSucceeded = syncCardManager.ExtractSolution(fileName, OnComponentProgress);
                }
                else
                {
                    sourceLog.TraceEvent(TraceEventType.Error,
                        0, "UpdateFirmware: No sync card to update");
                }
                ProgressChanged -= progressHandler;
                m_caller = null;

                return updateSucceeded;
            }
            #endregion

            #region Private methods

            private event EventHandler<UpdateProgressEventArgs> ProgressChanged;
            /// <summary>
            /// Repackages the manager's progress as UpdateProgressEventArgs carrying the stored
            /// caller; with no subscriber it does nothing.
            /// </summary>
            private void OnComponentProgress(object caller, FileTableDriveConverter.SyncCardFirmwareUpdateProgressEventArgs e)
            {
                if (ProgressChanged != null)
                    ProgressChanged(this, new UpdateProgressEventArgs
                                        { Caller = m_caller, ProgressPercent = e.ProgressPercent });
            }
            #endregion
        }
        #endregion

        #endregion
    }
}
