/*
 * Shows the Sync Card firmware version and runs firmware updates. The constructor reads the
 * required version from a text file beside the executable and creates two assigner functions: one
 * that sends current and required versions to a version panel, and one that accepts a push-button
 * request to update. Assigning NavigateLine sends the versions to the displays, with either "Up to
 * date" or a prompt to start the update. A button press starts a background task that, under a
 * process-wide lock, registers the firmware file with the SyncCardManager's activity manager. It
 * relays progress to a popup and, on success, reads the new version back into NavigateLine.
 */
namespace SyncCard
{
    using System;
    using PRIRORA.Severity;
    using System.IO;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Threading.Tasks;

    internal sealed class RegistryResolverConditionInfo
    {
        #region Member Variables
        /// <summary>
        /// Trace source shared by the outer class and the nested update classes, logging at
        /// Information level and above.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Used in preprocessed files only")]
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

        /// <summary>
        /// Relative to the executable directory; CheckSelection reads the required version from the
        /// second line of this file.
        /// </summary>
        private const string RequiredVersion = "SyncCardFirmware\\Firmware022Version.txt"; //This should be updated when the required firmware version changes 

        /// <summary>
        /// Combined with the executable directory in the constructor and handed to the update
        /// function as the file to register.
        /// </summary>
        private const string FirmwareFileName = "SyncCardFirmware\\Firmware022.bin"; //This should be updated when the required firmware version changes 

        private readonly DeviceSetConditionInfo m_removePrimaryData;

        /// <summary>
        /// Set once in the constructor; it is 0 when the version file is missing, unreadable or has
        /// no second line.
        /// </summary>
        private readonly /*UInt16*/ushort m_Required;

        /// <summary>
        /// Stays 0 until NavigateLine is first assigned.
        /// </summary>
        private /*UInt16*/ushort m_Version;

        #endregion Member Variables

        #region Properties
        /// <summary>
        /// Gets or sets the current version.
        /// </summary>
        /// <value>The current version.</value>
        public /*UInt16*/ushort NavigateLine
        {
            get
            {
                return this.m_Version;
            }

            // Every assignment sends a display update, even if the value is unchanged. For
            // example, 5 with required 5 sends "Up to date" with the flag false, and 4 with
            // required 5 sends the button prompt with the flag true.
            set
            {
                this.m_Version = value;
                if (this.m_Version == this.m_Required)
                {
                    this.m_removePrimaryData.ConnectStubAndDisconnectNetwork(this.m_Version, this.m_Required, "Up to date", false);
                }
                else
                {
                    this.m_removePrimaryData.ConnectStubAndDisconnectNetwork(this.m_Version, this.m_Required, "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// m_removePrimaryData must exist before NavigateLine is ever assigned, since the setter
        /// uses it. The update function gets this instance so it can read both versions and assign
        /// the new one later.
        /// </summary>
        public RegistryResolverConditionInfo()
        {
            // Get the version this version of the application is expecting
            this.m_Required = CheckSelection(RequiredVersion);
            m_removePrimaryData = new DeviceSetConditionInfo();
            new ProjectStackConditionInfo(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName), this);
        }
        #endregion Constructors



        #region Static Methods
        /// <summary>
        /// Reads the second line as a ushort. A missing file, a non-numeric line or a value above
        /// 65535 throws inside the try, is logged, and yields 0. A file with fewer than two lines
        /// yields 0 without any log.
        /// </summary>
        private static /*UInt16*/ushort CheckSelection(string path)
        {
            ushort required = 0;

            // Read the file
            string fn = Path.Combine(ProcessUtil.ExecutableDirectory, path);

            try
            {
                using (StreamReader sr = new StreamReader(fn))
                {
                    // The first line is discarded; only the second carries the version.
                    sr.ReadLine();
                    string v = sr.ReadLine();
                    if (v != null)
                    {
                        required = ushort.Parse(v);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fn, ex.Message);
            }
            return required;
        }
        #endregion Static Methods


        #region Private Classes
        // An assigner class to inform the AssignerProcessor that something has been updated
        private sealed class DeviceSetConditionInfo : AssignerFunction
        {
            #region Constructors
            /// <summary>
            /// Output-only function: no input validity and string output shown on the firmware
            /// version panel.
            /// </summary>
            public DeviceSetConditionInfo() : base("SyncCardFirmwareVersionData", AssignerRegularity.Background, 0, 0, DisplayAs.FirmwareVersionPanel, null,
                InputValidity.None, OutputValidity.String, DisplayUnits.None, LedColourType.None, true)
            {
            }
            #endregion Constructors

            #region Methods
            /// <summary>
            /// A version of 0 is sent as an empty string, so an unknown version shows blank. For
            /// example, current 0 with required 5 sends "" and "5". The message and flag are passed
            /// through unchanged in a single VersionData entry.
            /// </summary>
            public void ConnectStubAndDisconnectNetwork(/*UInt16*/ushort registerNames, /*UInt16*/ushort bin, string normalizeGraphics, bool gotoFunction)
            {
                string current = (registerNames == 0) ? string.Empty : registerNames.ToString(CultureInfo.InvariantCulture);
                string required = (bin == 0) ? string.Empty : bin.ToString(CultureInfo.InvariantCulture);

                // Put together the value we need to send
                VersionListValueEventArgs value = new VersionListValueEventArgs(
                    new VersionData[] { new VersionData("Sync Card Main", current, required, normalizeGraphics, gotoFunction, 0, 0, 0) }
                    );

                // Send it to the displays
                base.SendToDisplays(value);
            }
            #endregion Methods

            #region Overrides of Overrideable Methods
            /// <summary>
            /// Handle a request for a new value
            /// </summary>
            /// <param name="e">The event args.</param>
            /// <remarks>We don't need to do anything in here</remarks>
            protected override void Input(ValueEventArgs e)
            { /* Intentionally left blank. */ }
            #endregion Overrides of Overrideable Methods
        }

        private sealed class ProjectStackConditionInfo : AssignerFunction
        {
            #region Member Variables
            /// <summary>
            /// Static, so at most one update runs at a time across all instances in the process.
            /// </summary>
            private static readonly object m_RunForm = new object();

            private readonly string rootWrapperAndoptionsCollection;
            private readonly RegistryResolverConditionInfo timerSetAndoptionsCollection;

            #endregion

            #region Constructors
            /// <summary>
            /// Push-button input shown as a firmware update popup; the file name and owning
            /// resolver are kept for the update task.
            /// </summary>
            public ProjectStackConditionInfo(string FileName, RegistryResolverConditionInfo manager) : base("SyncCardFirmwareUpdate", AssignerRegularity.Background, 0, 0,
                DisplayAs.FirmwareUpdatePopup, null, InputValidity.PushButton, OutputValidity.String, DisplayUnits.None, LedColourType.None, true)
            {
                this.rootWrapperAndoptionsCollection = FileName;
                this.timerSetAndoptionsCollection = manager;
            }

            #endregion Constructors

            #region Methods
            private void DisconnectTeltanexAndDisconnectNetwork(bool call, string args, int Line)
            {
                // Create a new value event args to send to the events
                ProgressPopupValueEventArgs value = new ProgressPopupValueEventArgs(call, args, Line);

                base.SendToDisplays(value);
            }

            /// <summary>
            /// Static progress handler; it finds its instance through e.Caller, which
            /// FunctionHelperConditionInfo fills with the object passed to ReplaceControl, and
            /// forwards the percentage with the "Updating..." text.
            /// </summary>
            private static void ShowFileAndDisconnectNetwork(object _, AddinQueueConditionInfo e)
            {
                ProjectStackConditionInfo manager = e.Caller as ProjectStackConditionInfo;
                manager.DisconnectTeltanexAndDisconnectNetwork(true, "Updating...", e.ProgressPercent);
            }
            #endregion Methods

            #region Overrides of Overrideable Methods

            /// <summary>
            /// Logs both versions, then hands the update to the thread pool, so the button input
            /// returns at once.
            /// </summary>
            protected override void Input(ValueEventArgs signalNetwork)
            {
                RegistryResolverConditionInfo.Trace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", timerSetAndoptionsCollection.NavigateLine, timerSetAndoptionsCollection.m_Required);
                Task.Run(new Action(this.ProcessVectorAndDisconnectNetwork));
            }

            #endregion Overrides of Overrideable Methods

            #region Private Methods
            /// <summary>
            /// Do the update of the firmware.
            /// </summary>
            /// <param name="activeManager">The function that runs the update.</param>
            private static void DisableLineAndDisconnectNetwork(ProjectStackConditionInfo activeManager)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");
                    // A second press during an update waits here and then runs a full update after
                    // the first finishes.
                    lock (m_RunForm)
                    {
                        Trace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
                        activeManager.DisconnectTeltanexAndDisconnectNetwork(true, "Update Sync Card firmware...", 0);

                        // Setup the update process
                        FunctionHelperConditionInfo h = new FunctionHelperConditionInfo();
                        // Blocks until registration with the activity manager returns; true means
                        // the update succeeded.
                        if (h.ReplaceControl(activeManager, ShowFileAndDisconnectNetwork, activeManager.rootWrapperAndoptionsCollection) == true)
                        {
                            Trace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
                            activeManager.DisconnectTeltanexAndDisconnectNetwork(false, "Update of Sync Card firmware successful", 100);
                            try
                            {
                                // Reading the version back and assigning it refreshes the version
                                // panel. A failure here is only logged, and the popup already
                                // shows success.
                                activeManager.timerSetAndoptionsCollection.NavigateLine = Singleton<PRIRORA.SyncCard.SyncCardManager>.Instance.SortActivityAndDisconnectNetwork.OpenDatabase();
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0, $"RunUpdateTask: Failed to request firmware version after update: {ex}");
                            }
                        }
                        else
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            activeManager.DisconnectTeltanexAndDisconnectNetwork(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the update is logged and the popup is closed with a
                    // failure message before the rethrow decision.
                    Trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", exception);
                    activeManager.DisconnectTeltanexAndDisconnectNetwork(false, "Update of Sync Card firmware failed", 0);
                    // Rethrows only when the process is set to terminate on unhandled exceptions;
                    // otherwise the exception ends here.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every path, so the thread's debug name set at the start of the task
                    // is always cleared.
                    ThreadManager.ClearDebugName();
                }
            }

            private void ProcessVectorAndDisconnectNetwork()
            {
                ProjectStackConditionInfo.DisableLineAndDisconnectNetwork(this);
            }
            #endregion Private Methods
        }
        #endregion Private Classes/Structs/Enums

        #region Private Classes/Structs/Enums
        /// <summary>
        /// Event data carrying the object that requested the update and the current progress
        /// percentage.
        /// </summary>
        private class AddinQueueConditionInfo : EventArgs
        {
            #region Member Variables
            private object caller;
            private int progressPercent;
            #endregion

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

        private sealed class FunctionHelperConditionInfo
        {
            private object caller;

            /// <summary>
            /// Subscribes the progress handler only for this call and clears the caller afterwards,
            /// so progress raised after registration returns is not forwarded. If the
            /// SyncCardManager has no activity manager, it logs an error and returns false.
            /// </summary>
            public bool ReplaceControl(object activeManager, EventHandler<AddinQueueConditionInfo> wrapperSet, string outputDisposed)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", outputDisposed);
                bool result = false;

                this.caller = activeManager;
                this.FirmwareUpdateProgress += wrapperSet;
                ActivityManagerConditionInfo assigner = Singleton<PRIRORA.SyncCard.SyncCardManager>.Instance.SortActivityAndDisconnectNetwork; ;
                if (assigner != null)
                {
                    result = assigner.RegisterAddin(outputDisposed, this.LoadCondition);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }

                this.FirmwareUpdateProgress -= wrapperSet;

                this.caller = null;

                return result;
            }

            private event EventHandler<AddinQueueConditionInfo> FirmwareUpdateProgress;

            /// <summary>
            /// Re-raises the activity manager's progress with the stored caller attached, so the
            /// static handler can reach the right update function.
            /// </summary>
            private void LoadCondition(object manager, ActivityManagerConditionInfo.ProcessAttributeConditionInfo e)
            {
                this.FirmwareUpdateProgress?.Invoke(this, new AddinQueueConditionInfo
                {
                    Caller = this.caller,
                    ProgressPercent = e.ProgressPercent
                });
            }
        }
        #endregion Private Classes/Structs/Enums
    }
}
