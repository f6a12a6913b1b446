/*
 * Ties the sync card firmware version and its update to two assigner functions: one shows current
 * against required version, and one, on user input, flashes the bundled binary into the primary
 * sync card. The required version is read once at construction from a text file beside the
 * executable. An update runs on a background task, serialized by a static lock, and device
 * progress percentages are forwarded through a short-lived request object to a progress popup.
 * After a successful flash the card is asked for its version, and setting CurrentVersion refreshes
 * the version display.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Updates Sync Card firmware.
    /// </summary>
    internal sealed class SyncCardFirmwareUpdater
    {
        /// <summary>
        /// Both paths are relative to the executable directory and are combined with it before use.
        /// </summary>
        private const string c_versionFilename = @"SyncCardFirmware\Firmware022Version.txt";
        private const string c_binaryFilename = @"SyncCardFirmware\Firmware022.bin";
        private readonly VersionFunction m_syncCardFirmwareVersion;
        private readonly UInt16 m_requiredVersion;
        /// <summary>
        /// Starts at 0 and changes only through the CurrentVersion setter, which also pushes the
        /// new value to the displays.
        /// </summary>
        private UInt16 m_currentVersion;

        /// <summary>
        /// Constructor; reads required version and creates the update mechanism.
        /// </summary>
        public SyncCardFirmwareUpdater()
        {
            m_requiredVersion = ReadRequiredVersion(c_versionFilename);
            m_syncCardFirmwareVersion = new VersionFunction();
            // The new function is not stored here; it keeps a reference back to this updater,
            // which it uses to log both versions and to set CurrentVersion after a successful
            // update.
            new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, c_binaryFilename), this);
        }

        /// <summary>
        /// Set the current version and update the assigned display function appropriately.
        /// </summary>
        public UInt16 CurrentVersion
        {
            set
            {
                m_currentVersion = value;
                // Any mismatch, higher or lower, is shown as needing an update: current 21 against
                // required 22 marks the update pending, while 0 against 0 counts as up to date.
                if  (m_currentVersion == m_requiredVersion)
                {
                    m_syncCardFirmwareVersion.SetVersionInfo(m_currentVersion, m_requiredVersion, "Up to date");
                }
                else
                {
                    m_syncCardFirmwareVersion.SetVersionInfo(m_currentVersion, m_requiredVersion, "Press and hold button to start update (refer to install notes)", updatePending: true);
                }
            }

            get
            {
                return m_currentVersion;
            }
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

        // Read version from version file.
        private static UInt16 ReadRequiredVersion(string fileName)
        {
            // 0 is the fallback result, and SetVersionInfo displays it as an empty string.
            UInt16 requiredVersion = 0;
            string path = Path.Combine(ProcessUtil.ExecutableDirectory, fileName);
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    // The first line is skipped and only the second line holds the number, so a
                    // file whose second line is "22" yields 22.
                    reader.ReadLine();
                    string verToken = reader.ReadLine();
                    if (verToken != null)
                    {
                        requiredVersion = UInt16.Parse(verToken);
                    }
                }
            }
            catch (Exception e)
            {
                // A missing file, a non-numeric second line or a value outside 0 to 65535 all end
                // here, and the method returns 0 instead of throwing.
                s_trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, e.Message);
            }

            return requiredVersion;
        }

        // Function to display firmware version on AL.
        private sealed class VersionFunction : AssignerFunction
        {
            /// <summary>
            /// Construct the version assigned function.
            /// </summary>
            public VersionFunction()
                : base("SyncCardFirmwareVersionData",
                       AssignerRegularity.Continuous,
                       0,
                       0,
                       DisplayAs.FirmwareVersion,
                       null,
                       InputValidity.NotInput,
                       OutputValidity.Output,
                       DisplayUnits.NotApplicable,
                       LedColourType.Green,
                       true) { }

            public void SetVersionInfo(UInt16 currentVersion, UInt16 requiredVersion, string status, bool updatePending=false)
            {
                // Update displays.
                string version = currentVersion == 0 ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                // As with the current version on the line above, a required version of 0 is sent
                // as an empty string, so an unread version file shows a blank required field.
                string required = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
                // The display name depends on the product family option; the remaining fields of
                // the single VersionData entry come from the arguments or are left at 0.
                string displayName = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";
                VersionListValueEventArgs e2 = new VersionListValueEventArgs(new[] { new VersionData(displayName, version, required, status, updatePending, 0, 0, 0) });
                SendToDisplays(e2);
            }

            protected override void Input(ValueEventArgs e)
            {
                // Should not receive user input.
            }
        }

        // Function to trigger fw update on AL.
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly string m_defaultFilenameForUpdate;
            private readonly SyncCardFirmwareUpdater m_wrapper;

            /// <summary>
            /// Construct the firmware update assigned function.
            /// </summary>
            /// <param name="defaultFilename">Default filename for update.</param>
            /// <param name="wrapper">Firmware updater running this.</param>
            public FirmwareUpdateFunction(string defaultFilename, SyncCardFirmwareUpdater wrapper)
                : base("SyncCardFirmwareUpdate",
                       AssignerRegularity.Continuous,
                       0,
                       0,
                       DisplayAs.FirmwareUpdate,
                       null,
                       InputValidity.Input,
                       OutputValidity.Output,
                       DisplayUnits.NotApplicable,
                       LedColourType.Green,
                       true)
            {
                m_defaultFilenameForUpdate = defaultFilename;
                m_wrapper = wrapper;
            }

            private void ShowProgressPopup(bool show, string message, int progressPercent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, progressPercent));
            }

            /// <summary>
            /// Static, so it serializes updates across every FirmwareUpdateFunction instance: a
            /// second request blocks its task until the running update completes or fails.
            /// </summary>
            private static readonly object s_lockEverythingUntilCompleteOrAbort = new object();

            // Progress handler for the sync card firmware update.
            private static void OnUpdateProgress(object sender, FirmwareUpdateProgressEventArgs e)
            {
                ((FirmwareUpdateFunction)e.Caller).ShowProgressPopup(true, "Updating...", e.ProgressPercent);
            }

            protected override void Input(ValueEventArgs e)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", m_wrapper.CurrentVersion, m_wrapper.m_requiredVersion);
                // The work is handed to a thread-pool task so Input returns at once; the update
                // itself and all its popups run from RunUpdateTask.
                System.Threading.Tasks.Task.Run(() => RunUpdate());
            }

            // Performs the update in new task.
            private static void RunUpdateTask(FirmwareUpdateFunction function)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");
                    // Everything from the first popup to the final result sits inside the lock, so
                    // the popups and progress of concurrent requests do not interleave.
                    lock (s_lockEverythingUntilCompleteOrAbort)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");

                        function.ShowProgressPopup(true, "Update Sync Card firmware...", 0);
                        FirmwareUpdateRequest request = new FirmwareUpdateRequest();
                        // The function itself is passed as the forward caller so that
                        // OnUpdateProgress can cast Caller back to it and show the percentage in
                        // this function's popup.
                        if (request.UpdateFirmware(function, (o, p) => OnUpdateProgress(o, p), function.m_defaultFilenameForUpdate))
                        {
                            s_trace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
                            function.ShowProgressPopup(false, "Update of Sync Card firmware successful", 100);
                            // Failure to read the version back is only logged; the update is still
                            // reported as successful, and CurrentVersion keeps its old value and
                            // display.
                            try
                            {
                                // See if sync card sends back its firmware version.
                                function.m_wrapper.CurrentVersion = Singleton<SyncCardManager>.Instance.PrimarySyncCard.RequestFirmwareVersion();
                            }
                            catch (Exception e)
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, $"RunUpdateTask: Failed to request firmware version after update: {e}");
                            }
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
                            function.ShowProgressPopup(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", e);
                    function.ShowProgressPopup(false, "Update of Sync Card firmware failed", 0);
                    // When configured to terminate on unhandled exceptions, the exception is
                    // rethrown out of the task after the popup is closed; otherwise it ends here.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every exit path, including the rethrow, to undo the debug name set
                    // at the start.
                    ThreadManager.ClearDebugName();
                }
            }

            private void RunUpdate()
            {
                RunUpdateTask(this);
            }
        }

        /// <summary>
        /// Carries the percentage together with the object that started the update, so a static
        /// handler can find the function to notify.
        /// </summary>
        private class FirmwareUpdateProgressEventArgs : EventArgs
        {
            private object m_caller;
            private int m_percent;

            public object Caller
            {
                get
                {
                    return m_caller;
                }
                set
                {
                    m_caller = value;
                }
            }

            public int ProgressPercent
            {
                get
                {
                    return m_percent;
                }
                set
                {
                    m_percent = value;
                }
            }
        }

        private sealed class FirmwareUpdateRequest
        {
            /// <summary>
            /// Set only for the duration of UpdateFirmware and read by OnSyncCardProgress to stamp
            /// each forwarded event.
            /// </summary>
            private object m_forwardCaller;

            public bool UpdateFirmware(object forwardCaller, EventHandler<FirmwareUpdateProgressEventArgs> progressHandler, string filename)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", filename);
                bool result = false;
                // The caller and handler are attached before the device call and removed after it,
                // so progress is forwarded only while this request is running.
                m_forwardCaller = forwardCaller;
                m_progress += progressHandler;
                SyncCardDevice sc = Singleton<SyncCardManager>.Instance.PrimarySyncCard;
                // With no primary sync card the result stays false and no progress is ever raised.
                if (sc != null)
                {
                    result = sc.UpdateFirmware(filename, (o, p) => OnSyncCardProgress(o, p));
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
                }
                m_progress -= progressHandler;
                m_forwardCaller = null;

                return result;
            }

            private event EventHandler<FirmwareUpdateProgressEventArgs> m_progress;

            private void OnSyncCardProgress(object o, SyncCardDevice.EventArgsFirmwareUpdateProgress e)
            {
                // Converts each device progress event into this class's own event args, copying
                // the percentage; with no subscriber the null-conditional call does nothing.
                m_progress?.Invoke(this, new FirmwareUpdateProgressEventArgs() { Caller = m_forwardCaller, ProgressPercent = e.ProgressPercent });
            }
        }
    }
}
