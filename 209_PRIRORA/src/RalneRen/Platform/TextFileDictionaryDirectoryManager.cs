/*
 * Runs a data backup when a switch input arrives with the complement trigger value, doing the work
 * on a thread-pool task. The background method takes a static mutex without waiting, so only one
 * backup runs at a time. It then picks the first removable drive, builds a timestamped folder
 * under it and passes that folder to DataTransferFunctions.DeployServer. On a console it also
 * checks the result with CleanAssembly. Errors and status go to the trace source and to the
 * optional progress reporter, and the mutex is released in finally only if it was taken.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
    internal class TextFileDictionaryDirectoryManager : AssignerFunction
    {
        public TextFileDictionaryDirectoryManager(IReportsDataTransferProgress captionID) :
            base("BackupLogs", AssignerRegularity.ValueEventDriven,
                0, 0, DisplayAs.Signal,
              inputValidity: InputValidity.Any, outputValidity: OutputValidity.Any)
        {
            this.progressReporter = captionID;
        }

        readonly IReportsDataTransferProgress progressReporter;

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BackupDataAssignerFunction", SourceLevels.Information);
        /// <summary>
        /// The mutex is unnamed, so it serializes runs only within this process, across all
        /// instances of this class.
        /// </summary>
        static readonly Mutex backupMutex = new Mutex();

        protected override void Input(ValueEventArgs e)
        {
                var switchArgs = e as SwitchValueEventArgs;
                if (switchArgs != null)
                {
                    // Other switch values and non-switch events are ignored.
                    if (switchArgs.SwitchValue == SwitchEventType.TriggerComplement)
                    {
                        BuildRegistry();
                    }
                }
        }

        internal void BuildRegistry()
        {
            // Fire-and-forget: the caller returns at once, and RunBackup catches its own
            // exceptions.
            Task.Run(() => RunBackup());
        }

        private void RunBackup()
        {
            var mutexAcquired = false;
            try
            {
                ThreadManager.AddAndSetDebugName("Data Backup");

                traceSource.TraceEvent(TraceEventType.Information, 0, "User requested backup data.");

                try {
                    // A zero timeout tests the mutex without blocking, so an overlapping request
                    // fails at once instead of queuing.
                    mutexAcquired = backupMutex.WaitOne(0);
                } catch (AbandonedMutexException) {
                    // An abandoned mutex still passes ownership to this thread, so it counts as
                    // acquired and must be released.
                    mutexAcquired = true;
                }
                if (!mutexAcquired)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot backup. Another restore or backup is already in progress.");
                    return;
                }

                // Only the first removable drive found is used; any others are ignored.
                DriveInfo removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive =>
                    (drive.DriveType == DriveType.Removable));

                if (removableDrive == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
                    progressReporter?.ReportStatus("No removable drives found");
                    return;
                }

                // The folder name is local time to the second, with underscores between fields, so
                // backup folders sort in chronological order.
                string timestamp = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");

                string backupDirectory = Path.Combine(removableDrive.Name, DataTransferFunctions.HideQueue, timestamp);

                DataTransferFunctions.DeployServer(backupDirectory, progressReporter);

                // The check runs only when ProcessUtil.IsOnAConsole is true, and a failed check is
                // reported as a status rather than thrown.
                if (ProcessUtil.IsOnAConsole && !DataTransferFunctions.CleanAssembly(backupDirectory))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to verify data in directory " + backupDirectory);
                    progressReporter?.ReportStatus("Backup has completed, but the backup data is not sufficient for a system restore");
                }
            }
            catch (Exception errorMessage)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"Data backup failed with {errorMessage}");
                progressReporter?.ReportStatus("Data backup failed");
            }
            finally
            {
                // Releasing a mutex this thread does not own throws, so the flag guards the
                // release, including after the early returns.
                if (mutexAcquired)
                {
                    backupMutex.ReleaseMutex();
                }
                ThreadManager.ClearDebugName();
            }
        }
    }
}
