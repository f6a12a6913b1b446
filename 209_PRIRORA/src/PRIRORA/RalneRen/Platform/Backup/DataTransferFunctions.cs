/*
 * Copies application data, event logs and a few identifying text files from this machine into a
 * backup folder, and checks such a folder for what a restore needs. PerformDataBackup runs the
 * steps in a fixed order. Each step has its own try/catch, so one failure is logged and the rest
 * still run. Progress goes through one reporter handle as a fraction, and each step is given a
 * start and finish value. Init must run before the BackupData command is used, because it creates
 * the static assigner that the command hands off to.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.RalneRen.Platform;

namespace PRIRORA.RalneRen.Platform.Backup
{
    [SuppressMessage("ReSharper", "CommentTypo")]
    public class DataTransferFunctions : Singleton<DataTransferFunctions>
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DataTransferFunctions");

        /// <summary>
        /// Name of the copied folder inside the backup directory; ValidateData looks for a
        /// subdirectory whose path contains this text.
        /// </summary>
        private const string ApplicationDataDirectoryName = "ApplicationData";
        /// <summary>
        /// One name serves three uses: the source on D:, the copy in the backup folder, and the
        /// existence check in ValidateData.
        /// </summary>
        private const string SerialNumberFileName = "SerialNumber.txt";
        /// <summary>
        /// Set by Init and shared through this static field; BackupDataCmd dereferences it, so
        /// running the command before Init throws NullReferenceException.
        /// </summary>
        private static BackupDataAssignerFunction _logger;

        /// <summary>
        /// Callers get neither a return value nor an exception; failures show only in trace output
        /// and through ReportStatus.
        /// </summary>
        internal static void PerformDataBackup( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            IPerformsStackDumps dumper )
        {
            Trace.TraceEvent( TraceEventType.Information, 0, "Backing up data to " + dataBackupDir );

            // Comparing with true treats a null dumper the same as one that reports no dump is
            // needed.
            if (dumper?.StackDumpIsRequired() == true)
            {
                dumper.PerformStackDump();
            }

            object progressReporterHandle = null;
            try
            {
                // The handle is null when no reporter is given; every step still receives it and
                // uses the reporter only through null-conditional calls.
                progressReporterHandle = progressReporter?.ObtainProgressReporter( "Beginning backup" );
                // Steps split the bar: application data moves it from 0.1 to 0.7 by bytes copied,
                // event logs from 0.7 to 0.9, and each small file after that reports 1.0. If
                // creating the folder throws, the outer catch skips every step.
                Directory.CreateDirectory( dataBackupDir );

                //# 'ApplicationData' - all subdirectories and files from C:\PRIRORA\ApplicationData
                BackupApplicationData( dataBackupDir, progressReporter, progressReporterHandle, 0.1f, 0.7f );

                //# 'Events' - Windows event-logs (Application, System)
                BackupEventLogData( dataBackupDir, progressReporter, progressReporterHandle, 0.7f, 0.9f );

                //# 'SerialNumber.txt' - contents of 'D:\SerialNumber.txt'
                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    // Runs only on a console, and reads the fixed path D:\SerialNumber.txt.
                    BackupSerialNumberFile( dataBackupDir, progressReporter, progressReporterHandle, 1.0f, 1.0f );
                }

                //# 'SoftwareVersion.txt' - File version of the running executable
                WriteSoftwareVersionFile( dataBackupDir, progressReporter, progressReporterHandle, 1.0f, 1.0f );


                //# 'MachineName.txt' - Machine name
                WriteMachineNameFile( dataBackupDir, progressReporter, progressReporterHandle, 1.0f, 1.0f );

                //# 'Product.txt' - From C:\PRIRORA\
                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    CopyProductFile( dataBackupDir, progressReporter, progressReporterHandle, 1.0f, 1.0f );
                }

                // The handle is released here on success; the catch below releases it on the
                // failure path.
                progressReporter?.ReleaseProgressReporter( progressReporterHandle );
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"BackupData failed with {x}" );
                // The null check skips the release when ObtainProgressReporter failed or returned
                // null.
                if (progressReporterHandle != null)
                {
                    progressReporter?.ReleaseProgressReporter( progressReporterHandle );
                }
                progressReporter?.ReportStatus( "Failed to back up all data" );
            }
        }

        /// <summary>
        /// Returns true when some subdirectory path contains ApplicationData; a missing
        /// SerialNumber.txt only logs a warning. Enumeration throws if dataBackupDir does not
        /// exist, and this method does not catch that.
        /// </summary>
        internal static bool ValidateData( string dataBackupDir )
        {
            Trace.TraceEvent( TraceEventType.Information, 0, "Verifying restore data in " + dataBackupDir );

            // Contains matches any substring of the full path, so a folder named
            // ApplicationDataOld also passes.
            if (!Directory.EnumerateDirectories( dataBackupDir ).Any(
                directory => directory.Contains( ApplicationDataDirectoryName ) ))
            {
                Trace.TraceEvent( TraceEventType.Warning, 0,
                    "Restore data in " + dataBackupDir + " is invalid: no ApplicationData directory" );
                return false;
            }

            if (!File.Exists( Path.Combine( dataBackupDir, SerialNumberFileName ) ))
            {
                Trace.TraceEvent( TraceEventType.Warning, 0,
                    "Restore data in " + dataBackupDir + " is missing the SerialNumber.txt file" );
            }

            Trace.TraceEvent( TraceEventType.Information, 0, "Restore data in " + dataBackupDir + " is valid" );
            return true;
        }

        /// <summary>
        /// Copies the product application data tree into ApplicationData inside the backup folder
        /// and advances progress in proportion to bytes copied.
        /// </summary>
        private static void BackupApplicationData( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            object progressReporterHandle, float progressStart, float progressFinish )
        {
            try
            {
                // The host name restore file is created before the copy so it lands in the backup,
                // then deleted afterwards, even if the copy throws.
                Singleton<HostNameUtils>.Instance.CreateHostNameRestoreFile();
                try
                {
                    var sourceDir = new DirectoryInfo( SystemFilePaths.ProductApplicationDataDir );
                    long copySize = GetApplicationDataSize( sourceDir );
                    var targetDir = Directory.CreateDirectory( Path.Combine( dataBackupDir, ApplicationDataDirectoryName ) );
                    // Progress per byte: for 0.1 to 0.7 and 600,000 bytes, each byte adds
                    // 0.000001, so the copy ends at 0.7. An empty or unreadable tree gives a size
                    // of 0 and a step of 0, which avoids dividing by zero.
                    var progress = copySize > 0 ? (progressFinish - progressStart) / copySize : 0;
                    // progressStart is passed by ref and advanced in place across the whole
                    // recursive copy.
                    RecursiveCopy( sourceDir, targetDir, progressReporter, progressReporterHandle, ref progressStart,
                        progress );
                }
                finally
                {
                    Singleton<HostNameUtils>.Instance.DeleteHostNameRestoreFile();
                }
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"BackupApplicationData failed with {x}" );
            }
        }

        private static void BackupEventLogData( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            object progressReporterHandle, float progressStart, float progressFinish )
        {
            try
            {
                progressReporter?.ReportProgress( progressReporterHandle, progressStart, "Copying Event Log data" );
                var eventsDir = Path.Combine( dataBackupDir, "Events" );
                Directory.CreateDirectory( eventsDir );

                // Each export catches its own errors, so a failed Application export still lets
                // the System export run.
                BackupWindowsEventLogs( "Application", eventsDir );
                // Midpoint of the range: with 0.7 and 0.9 this reports 0.8 after the first log.
                var half = progressStart + (progressFinish - progressStart) / 2;
                progressReporter?.ReportProgress( progressReporterHandle, half, "Copying Event Log data" );

                BackupWindowsEventLogs( "System", eventsDir );
                progressReporter?.ReportProgress( progressReporterHandle, progressFinish, "Copying Event Log data" );
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"BackupEventLogData failed with {x}" );
            }
        }

        private static void BackupWindowsEventLogs( string logName, string eventsDir )
        {
            try
            {
                var nameToLog = "EventLog_" + logName;
                // The timestamp in the file name separates exports of the same log made at
                // different times.
                var curTime = DateTime.Now.ToString( "yyyy_MM_dd_hh_mm_ss" );
                var fileName = $"{nameToLog}_{curTime}.evtx";
                var fullPath = Path.Combine( eventsDir, fileName );
                using (var msg = new EventLogSession())
                {
                    // Exports every event (query "*") of the named log, together with its message
                    // text, to an .evtx file; the session is disposed afterwards.
                    msg.ExportLogAndMessages( logName, PathType.LogName, "*", fullPath );
                }
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, "BackupWindowsEventLog {0} failed with {1}", logName, x );
            }
        }

        private static void BackupSerialNumberFile( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            object progressReporterHandle, float progressStart, float progressFinish )
        {
            try
            {
                progressReporter?.ReportProgress( progressReporterHandle, progressStart,
                    "Copying serial number file" );
                var source = new FileInfo( Path.Combine( "D:\\", SerialNumberFileName ) );
                // CopyTo without overwrite throws if the file already exists in the backup; the
                // catch logs that and the backup continues.
                source.CopyTo( Path.Combine( dataBackupDir, SerialNumberFileName ) );
                progressReporter?.ReportProgress( progressReporterHandle, progressFinish,
                    "Copying serial number file" );
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"BackupSerialNumberFile failed with {x}" );
            }
        }

        private static void WriteSoftwareVersionFile( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            object progressReporterHandle, float progressStart, float progressFinish )
        {
            try
            {
                progressReporter?.ReportProgress( progressReporterHandle, progressStart,
                    "Writing software version file" );
                // CreateText replaces any existing file; the using block closes it before progress
                // is set to the finish value.
                using (var w = File.CreateText( Path.Combine( dataBackupDir, "SoftwareVersion.txt" ) ))
                {
                    w.WriteLine( PRIRORA.UtilsLib.ProcessUtil.ExecutableVersionInfo.FileVersion );
                }
                progressReporter?.ReportProgress( progressReporterHandle, progressFinish,
                    "Writing software version file" );
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"WriteSoftwareVersionFile failed with {x}" );
            }
        }

        private static void WriteMachineNameFile( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            object progressReporterHandle, float progressStart, float progressFinish )
        {
            try
            {
                progressReporter?.ReportProgress( progressReporterHandle, progressStart, "Writing machine name file" );
                using (var w = File.CreateText( Path.Combine( dataBackupDir, "MachineName.txt" ) ))
                {
                    w.WriteLine( PRIRORA.UtilsLib.ProcessUtil.MachineName );
                }
                progressReporter?.ReportProgress( progressReporterHandle, progressFinish, "Writing machine name file" );
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"WriteMachineNameFile failed with {x}" );
            }
        }

        private static void CopyProductFile( string dataBackupDir, IReportsDataTransferProgress progressReporter,
            object progressReporterHandle, float progressStart, float progressFinish )
        {
            try
            {
                progressReporter?.ReportProgress( progressReporterHandle, progressStart, "Copying product file" );
                // Copies without overwrite; a missing source or an existing target is logged, not
                // rethrown.
                File.Copy( @"C:\PRIRORA\Product.txt", Path.Combine( dataBackupDir, "Product.txt" ) );
                progressReporter?.ReportProgress( progressReporterHandle, progressFinish, "Copying product file" );
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, $"CopyProductFile failed with {x}" );
            }
        }

        /// <summary>
        /// Relative path that callers combine with a drive root; each backup is a timestamped
        /// subfolder of it.
        /// </summary>
        internal static string SearchPath => Path.Combine( SystemFilePaths.ProductExportRootDirName, "DataBackup" );

        /// <summary>
        /// Must run before the commands are used; calling it again replaces the shared assigner and
        /// registers the commands a second time.
        /// </summary>
        public void Init( IReportsDataTransferProgress progressReporter = null,
            IPerformsStackDumps stackDumper = null )
        {
            _logger = new BackupDataAssignerFunction( progressReporter, stackDumper );
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            // Both commands are added to the level named DataTransfer.
            var level = Singleton<Interp>.Instance.FindOrAddLevel( "DataTransfer" );
            level.AddCmd( new Cmd( "BackupData", "Backs up data from this machine to the first removable drive",
                BackupDataCmd ) );
            level.AddCmd( new Cmd( "VerifyData", "Verifies backup data on the first removable drive",
                VerifyDataCmd ) );
        }

        private void BackupDataCmd()
        {
            Console.WriteLine( "Running backup task." );
            // Returns right away because the backup runs on a background task, so the console
            // never shows its completion.
            _logger.BackupData();
        }

        private void VerifyDataCmd()
        {
            // Takes the first removable drive without an IsReady check; on a drive with no media,
            // Directory.Exists returns false and the command reports that no backup directory was
            // found.
            var removableDrive = DriveInfo.GetDrives().FirstOrDefault( drive =>
                drive.DriveType == DriveType.Removable );
            if (removableDrive == null)
            {
                Console.WriteLine( "No removable drives found." );
                return;
            }

            var backupDataRootDir = Path.Combine( removableDrive.Name, SearchPath );
            // A drive without the DataBackup folder is reported as having no backup.
            if (!Directory.Exists( backupDataRootDir ))
            {
                Console.WriteLine( "No backup directory found." );
                return;
            }
            var dataBackupDirs = Directory.GetDirectories( backupDataRootDir );
            if (dataBackupDirs.Length == 0)
            {
                Console.WriteLine( "No backup directory found." );
                return;
            }

            // Sorts in descending ordinal order; folder names are zero-padded timestamps, so the
            // newest backup comes first.
            Array.Sort( dataBackupDirs, ( x, y ) => string.Compare( y, x, StringComparison.Ordinal ) );
            // GetDirectories returns full paths, and Path.Combine returns its second argument when
            // that argument is rooted, so this is simply the newest folder's path.
            var dataBackupDir = Path.Combine( backupDataRootDir, dataBackupDirs[0] );
            Console.WriteLine( "Found backup directory " + dataBackupDir );
            // The result goes only to the trace log; the console shows just the folder that was
            // found.
            ValidateData( dataBackupDir );
        }

        /// <summary>
        /// Sums file sizes recursively. An error at one level is logged and that level returns what
        /// it had summed so far, so the total can come out low.
        /// </summary>
        private static long GetApplicationDataSize( DirectoryInfo sourceDir )
        {
            long copySize = 0;
            try
            {
                copySize = sourceDir.GetFiles().Sum( fileInfo => fileInfo.Length );
                foreach (var subDirectory in sourceDir.GetDirectories())
                {
                    copySize += GetApplicationDataSize( subDirectory );
                }
            }
            catch (Exception x)
            {
                Trace.TraceEvent( TraceEventType.Error, 0,
                    $"Cannot get file count for {sourceDir.FullName} with {x}" );
            }
            return copySize;
        }

        private static void RecursiveCopy( DirectoryInfo sourceDir, DirectoryInfo targetDir,
            IReportsDataTransferProgress progressReporter, object progressReporterHandle,
            ref float currentProgress, float progressStepPerUnit )
        {
            string targetDirFullname = targetDir.FullName;

            // GetFiles sits outside any try here, so an unreadable directory throws to the caller,
            // which logs it and moves on to the next sibling.
            foreach (FileInfo file in sourceDir.GetFiles())
            {
                try
                {
                    string targetFilePath = Path.Combine( targetDirFullname, file.Name );
                    // Replaces any file already present in the target.
                    file.CopyTo( targetFilePath, true );
                }
                catch (Exception x)
                {
                    Trace.TraceEvent( TraceEventType.Error, 0,
                        $"Cannot copy file {file.FullName} with {x}" );
                }

                // Progress advances by the file's size even when the copy failed, so the running
                // total still matches GetApplicationDataSize.
                currentProgress = ValidateProgressFraction( currentProgress + progressStepPerUnit * file.Length );

                progressReporter?.ReportProgress( progressReporterHandle, currentProgress, "Copying data" );
            }

            foreach (DirectoryInfo subDir in sourceDir.GetDirectories())
            {
                try
                {
                    string newTargetDirFullname = Path.Combine( targetDirFullname, subDir.Name );
                    var newTargetDir = new DirectoryInfo( newTargetDirFullname );
                    if (!Directory.Exists( newTargetDirFullname ))
                    {
                        newTargetDir.Create();
                    }
                    // The same ref progress value flows down, so files in nested folders keep
                    // adding to one running total.
                    RecursiveCopy( subDir, newTargetDir, progressReporter, progressReporterHandle,
                        ref currentProgress, progressStepPerUnit );
                }
                catch (Exception x)
                {
                    Trace.TraceEvent( TraceEventType.Error, 0,
                        $"Cannot copy sub-directory {subDir.FullName} with {x}" );
                }
            }
        }

        /// <summary>
        /// Clamps to the range 0 to 100: -0.5 gives 0, 0.75 stays 0.75, and 150 gives 100.
        /// </summary>
        private static float ValidateProgressFraction( float progressFraction )
        {
            return Math.Min( Math.Max( 0, progressFraction ), 100 );
        }
    }
}
