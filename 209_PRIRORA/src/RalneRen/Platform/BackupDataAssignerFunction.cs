/*
 * Runs a data backup to the first ready removable drive on a background task, started by a
 * switch-on input or by a direct BackupData call. A static mutex, tried without waiting, keeps a
 * second backup from overlapping one already running. The timestamped target folder is built under
 * DataTransferFunctions.SearchPath and filled by PerformDataBackup. On a console the folder is
 * then checked with ValidateData, and a failed check is reported as a backup that is not enough
 * for a restore.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;

namespace PRIRORA.RalneRen.Platform
{
    internal class BackupDataAssignerFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource( "BackupDataAssignerFunction" );
        /// <summary>
        /// Unnamed, so it only excludes other backups in this process; a Mutex must be released by
        /// the thread that acquired it, which is why the wait and the release both happen inside
        /// BackupDetached.
        /// </summary>
        private static readonly Mutex AccessMutex = new Mutex();
        private readonly IReportsDataTransferProgress _progressReporter;
        private readonly IPerformsStackDumps _stackDumper;

        public BackupDataAssignerFunction( IReportsDataTransferProgress progressReporter,
            IPerformsStackDumps dumper ) : base(
                "BackupLogs",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsSwitch,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true
                )
        {
            _progressReporter = progressReporter;
            _stackDumper = dumper;
        }

        /// <summary>
        /// Acts only on a switch turning On; every other input value is ignored.
        /// </summary>
        protected override void Input( ValueEventArgs valueEventArgs )
        {
            if (valueEventArgs is SwitchValueEventArgs switchValue &&
                switchValue.SwitchValue == SwitchEventType.On)
            {
                BackupData();
            }
        }

        internal void BackupData()
        {
            // Returns at once without awaiting the task; BackupDetached catches its own
            // exceptions.
            Task.Run(()=>BackupDetached());
        }

        [SuppressMessage( "ReSharper", "EmptyGeneralCatchClause" )]
        private void BackupDetached()
        {
            bool locked = false;
            try
            {
                ThreadManager.AddAndSetDebugName( "Data Backup" );
                Trace.TraceEvent( TraceEventType.Information, 0, "User requested backup data." );


                try
                {
                    // A zero timeout tests the mutex without blocking, so a request made while a
                    // backup is running returns straight away.
                    locked = AccessMutex.WaitOne( 0 );
                }
                catch (AbandonedMutexException)
                {
                    // An abandoned mutex is still acquired by this wait, so it counts as locked
                    // and must be released in the finally block.
                    locked = true;
                }

                if (!locked)
                {
                    Trace.TraceEvent( TraceEventType.Error, 0,
                        "Cannot backup. Another restore or backup is already in progress." );
                    return;
                }

                var removableDrive = DriveInfo.GetDrives().FirstOrDefault( drive =>
                    drive.DriveType == DriveType.Removable && drive.IsReady );
                if (removableDrive == null)
                {
                    Trace.TraceEvent( TraceEventType.Error, 0, "No removable drives found." );
                    _progressReporter?.ReportStatus( "No removable drives found" );
                    return;
                }

                // HH is the zero-padded 24-hour clock, so names sort in time order for
                // VerifyDataCmd; two backups started in the same second would share a folder.
                var currTime = DateTime.Now.ToString( "yyyy_MM_dd_HH_mm_ss" );
                var dataBackupDir = Path.Combine( removableDrive.Name, DataTransferFunctions.SearchPath, currTime );
                DataTransferFunctions.PerformDataBackup( dataBackupDir, _progressReporter, _stackDumper );

                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    // A false result here only reports the backup as finished but not enough for a
                    // system restore; the backup itself is kept.
                    if (!DataTransferFunctions.ValidateData( dataBackupDir ))
                    {
                        Trace.TraceEvent( TraceEventType.Error, 0, "Failed to verify data in directory " + dataBackupDir );
                        _progressReporter?.ReportStatus( "Backup has completed, but the backup data is not "
                                                         + "sufficient for a system restore" );
                    }
                }
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"Data backup failed with {x}" );
            }
            finally
            {
                // Releases only when acquired, because releasing a mutex this thread does not own
                // throws.
                if (locked)
                {
                    AccessMutex.ReleaseMutex();
                }
                ThreadManager.ClearDebugName();
            }
        }
    }
}
