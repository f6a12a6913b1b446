using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ICSharpCode.SharpZipLib.Zip;
using TimeSpan = System.TimeSpan;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// LogFileArchiver.
    /// </summary>
    public static class LogFileArchiver
    {
        #region Private Fields

        /// <summary>
        /// Trace source for the archiving steps below; messages below Information level are not
        /// emitted.
        /// </summary>
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource(
            "LogFileArchiver", SourceLevels.Information);

        #endregion


        /// <summary>
        /// Hooks single-file archiving to the severity setter's event. Each call adds another
        /// handler, so calling it twice zips every released file twice.
        /// </summary>
        public static void Init()
        {
            SeveritySetter.Instance.FileAvailableForArchiving += (sender, args) => ArchiveFile(args);
        }


        /// <summary>
        /// Archives log files
        /// </summary>
        /// <param name="maxArchivedLogFileSizeBytes">maximum size of archived log files in bytes</param>
        /// <param name="logfilesToIgnore">List of log file names to ignore</param>
        public static void ArchiveLogs(long maxArchivedLogFileSizeBytes, List<string> logfilesToIgnore = null)
        {
            // Any failure, including creating the named mutex, is only traced, so callers never
            // see an exception from archiving.
            try
            {
                // A named system mutex makes only one archiving pass run at a time across all
                // processes on the machine.
                using (Mutex theBroadMutex = new Mutex(false, "PrivoLin Archive Logs"))
                {
                    bool got = false;
                    try
                    {
                        try
                        {
                            // Zero timeout: if another pass holds the mutex this call skips
                            // archiving rather than waiting.
                            got = theBroadMutex.WaitOne(0);

                        }
                        catch (AbandonedMutexException)
                        {
                            // An abandoned mutex is still granted to this thread, so it is treated
                            // as acquired and must be released below.
                            got = true;
                        }

                        if (got)
                        {
                            // Incomplete archives are rebuilt first, so their run folders are
                            // zipped again before new files are moved into new run folders.
                            RezipIncompleteArchives(maxArchivedLogFileSizeBytes, logfilesToIgnore);
                            ArchiveLogDirectory(new DirectoryInfo(SystemFilePaths.CurrentLogFileDir), maxArchivedLogFileSizeBytes, logfilesToIgnore);
                        }
                    }
                    finally
                    {
                        if (got)
                        {
                            // Release only when acquired; releasing a mutex this thread does not
                            // own throws.
                            theBroadMutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", ex);
            }
        }


        /// <summary>
        /// Re-archives directories for which an incomplete zip file exists
        /// </summary>
        /// <param name="maxDiskSpace">Maximum amount of bytes of disk space for logfiles in bytes.</param>
        private static void RezipIncompleteArchives(long maxDiskSpace, List<string> exceptForFiles)
        {
            DirectoryInfo diBaseLogFiles = new DirectoryInfo(SystemFilePaths.BaseLogFileDir);
            // A run folder counts as incomplete when a zip with the same name sits beside it. The
            // zip step deletes the folder only after writing the zip, so a leftover folder means
            // zipping did not finish.
            var archiveDirectories = diBaseLogFiles.EnumerateDirectories().Where((dir) =>
                {
                    // The file list is enumerated again for every directory, so the cost grows
                    // with folders times files.
                    var files = diBaseLogFiles.EnumerateFiles();
                    return files.Any( (file) =>
                        {
                            return file.Extension == ".zip" && Path.GetFileNameWithoutExtension(file.Name) == dir.Name;
                        });
                });

            foreach (DirectoryInfo directory in archiveDirectories)
            {
                // Delete matching zip (if it exists)
                FileInfo fiExistingZip = new FileInfo(Path.Combine(diBaseLogFiles.FullName, directory.Name + ".zip"));
                SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Incomplete zip found: {0}, rezipping now", fiExistingZip.Name);
                // The partial zip is deleted before rezipping so the new zip does not collide with
                // the old one.
                fiExistingZip.Delete();

                // Archive the Directory into a Zip file
                Task.Run(() => ArchiveDirectory(directory)).Wait();
            }

        }


        /// <summary>
        /// Moves all inactive log files to a subfolder, zips them, then 
        /// removes them. Subfolders are prefixed with ``Run_''. This 
        /// procedure retains a useful amount of history.
        /// </summary>
        /// <param name="maxArchivedLogFileSizeBytes"></param>
        /// <param name="dirIOperate">Directory on which to operate</param>
        /// <param name="exceptForFiles">Exception list of files which should not be zipped</param>
        private static void ArchiveLogDirectory(DirectoryInfo dirIOperate, long maxArchivedLogFileSizeBytes, List<string> exceptForFiles)
        {
            // Runs once per build type. Syslog and .dmp files match every build type, so the first
            // pass moves them and later passes do not find them.
            foreach (string processBuildType in PRIRORA.UtilsLib.ProcessUtil.BuildTypes)
            {
                // Get list of FileOfTypeExcludingCurrent.log files
                List<FileInfo> aFiles = new List<FileInfo>(dirIOperate.EnumerateFiles("*" + processBuildType + ".log"));

                // Get list of FileOfTypeExcludingCurrent_Cont.log files
                aFiles.AddRange(dirIOperate.EnumerateFiles("*" + processBuildType + "_Cont.log"));

                // Get list of .zip FileOfTypeExcludingCurrent files
                aFiles.AddRange(dirIOperate.EnumerateFiles("*" + processBuildType + ".zip"));

                // Get list of .zip FileOfTypeExcludingCurrent_Cont.log files
                aFiles.AddRange(dirIOperate.EnumerateFiles("*" + processBuildType + "_Cont.zip"));

                // Get list of syslog message files
                aFiles.AddRange(dirIOperate.EnumerateFiles("SyslogMessages_*.log"));
                // SyslogMessages files decide the run timestamp even though they carry no build
                // type.
                aFiles.AddRange(dirIOperate.EnumerateFiles("SyslogMessages_*.zip"));

                // With no matching files, no run folder is created and the loop moves on to the
                // next build type.
                if (aFiles.Count > 0)   // We'll only create a run directory if we have files to put in it
                {
                    // Get the creation datetime of the oldest file
                    aFiles.Sort(delegate (FileInfo fi1, FileInfo fi2) { if (fi1.CreationTime < fi2.CreationTime) { return -1; } if (fi1.CreationTime > fi2.CreationTime) { return 1; } return 0; });
                    // The creation time of the oldest file not in use names the run folder, e.g.
                    // 2020-03-04 05:06:07 gives "Run_2020_03_04_05_06_07_<type>", so a file left in
                    // place does not give a later pass the same name. Dump files are added after
                    // this, so they never affect the name.
                    FileInfo fiOldestFree = aFiles.FirstOrDefault(fi => !IsFileLocked(fi.FullName)) ?? aFiles[0];
                    DateTime dtOldest = fiOldestFree.CreationTime;

                    // Get a list of all DMP files
                    IEnumerable<FileInfo> dmpFiles = dirIOperate.EnumerateFiles("*.dmp");

                    // Append the list of .dmp files to the current item list
                    aFiles.AddRange(dmpFiles);

                    // Create a run directory
                    string sTimestampedTodaysDir = dtOldest.ToString("yyyy_MM_dd_HH_mm_ss", System.Globalization.CultureInfo.InvariantCulture);
                    // The "_DMP" suffix is added whenever any .dmp file exists, even if that file
                    // is later skipped or locked. Two passes with the same oldest time and type
                    // reuse the same folder.
                    string sRunDir = Path.Combine(SystemFilePaths.BaseLogFileDir, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Run_{0}_{1}{2}", sTimestampedTodaysDir, processBuildType, dmpFiles.Any() ? "_DMP" : ""));
                    DirectoryInfo diArchiveDirectory = Directory.CreateDirectory(sRunDir);

                    // Move all the log files into the run directory
                    bool fMovedFiles = false;
                    // Each file fails on its own: an error is traced and the remaining files are
                    // still moved.
                    foreach (FileInfo fiT in aFiles)
                    {
                        try
                        {
                            // Skip some files
                            if (exceptForFiles != null && exceptForFiles.Contains(fiT.Name))
                            {
                                SeverityTraceSource.TraceEvent(TraceEventType.Information, 0, "Asked not to archive log file \"{0}\"", fiT.Name);
                                continue;
                            }

                            // Only zip inactive logfiles
                            if (!IsFileLocked(fiT.FullName))
                            {
                                // MoveTo throws if a file with that name is already in the run
                                // folder; the catch below traces it.
                                fiT.MoveTo(Path.Combine(diArchiveDirectory.FullName, fiT.Name));
                                fMovedFiles = true;
                            }
                            else
                            {
                                SeverityTraceSource.TraceEvent(TraceEventType.Information, 0, "Not archiving log file \"{0}\". File is in use.", fiT.FullName);
                            }
                        }
                        catch (Exception e)
                        {
                            SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot archive log file \"{0}\" with: {1}", fiT.FullName, e);
                        }
                    }

                    // Zipping and trimming run in the background after the move, so ArchiveLogs
                    // returns, and the mutex is released, before the zip exists.
                    if (fMovedFiles)
                    {
                        // Start a task to create the archive
                        Task.Run(() => ArchiveDirectory(diArchiveDirectory)).ContinueWith(t => TrimZips(maxArchivedLogFileSizeBytes), TaskScheduler.Default);
                    }
                    else
                    {
                        // Remove the directory
                        try
                        {
                            // Delete without recursion only succeeds on an empty folder; if
                            // anything is in it, it throws and the error is traced.
                            diArchiveDirectory.Delete();
                        }
                        catch (Exception e)
                        {
                            SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot delete empty directory with: {0}", e);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Zips a single log file in the background once it is no longer in use,
        /// then deletes the original.
        /// </summary>
        /// <param name="file"></param>
        public static void ArchiveFile(FileCanBeArchivedEventArgs file)
        {
            // Fire-and-forget: callers are not told whether the file was zipped; failures are only
            // traced.
            Task.Run(() =>
                     {
                         try
                         {
                             ThreadManager.AddAndSetDebugName("LogFileArchiver.ArchiveFile");

                             // Waits up to 5 s for the writer to release the file. A missing file
                             // counts as unlocked and then fails at zip time; that failure is
                             // traced.
                             if (WaitForFileUnlocked(file.Path, 5000))
                             {
                                 // The path is checked only after the wait, but a null or empty
                                 // path counts as unlocked there, so this still stops before
                                 // zipping.
                                 if (string.IsNullOrEmpty(file.Path))
                                     return;
                                 
                                 string path = Path.GetDirectoryName(file.Path);
                                 string outputPathName = Path.ChangeExtension(file.Path, "zip");
                                 string fileName = Path.GetFileName(file.Path);

                                 FastZip fz = new FastZip();
                                 // No recursion; the file name is the filter, so only that file
                                 // goes into the zip, e.g. a.log in dir becomes dir\a.zip.
                                 fz.CreateZip(outputPathName, path, false, fileName);
                                 // The original is deleted only after CreateZip returns without
                                 // throwing.
                                 File.Delete(file.Path);
                             }
                             else
                             {
                                 SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Could not archive file '" + file.Path + "' as the file is still in use.");
                             }
                         }
                         catch (Exception e)
                         {
                             SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Could not archive file with: {0}", e);
                         }
                         finally
                         {
                             ThreadManager.ClearDebugName();
                         }
                     });
        }


        /// <summary>
        /// Creates a zip file of a directory, and deletes the original directory
        /// </summary>
        /// <param name="directoryInfo">Directory containing the logfiles.</param>
        private static void ArchiveDirectory(DirectoryInfo directoryInfo)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ArchiveDirectory");

                string sDirectorySource = directoryInfo.FullName;
                // The zip goes beside the folder with the same name, e.g. Run_X becomes Run_X.zip.
                // RezipIncompleteArchives relies on this naming.
                string sZipTarget = Path.ChangeExtension(sDirectorySource, "zip");

                FastZip fz = new FastZip();
                bool recurse = true;
                string filter = null;
                // A null filter includes every file, and recursion takes subfolders too.
                fz.CreateZip(sZipTarget, sDirectorySource, recurse, filter);

                // Delete the directory
                directoryInfo.Delete(true);
            }
            catch (Exception e)
            {
                SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Deletes the oldest zip files below the base log directory until their
        /// total size is within the given maximum, then removes empty directories.
        /// </summary>
        /// <param name="maxArchivedLogFileSizeBytes"></param>
        private static void TrimZips(long maxArchivedLogFileSizeBytes)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TrimZips");

                DirectoryInfo di = new DirectoryInfo(SystemFilePaths.BaseLogFileDir);

                // All zips under the base log folder count toward the budget, including
                // single-file zips in the current log folder.
                List<FileInfo> aFiles = new List<FileInfo>(di.EnumerateFiles("*.zip", SearchOption.AllDirectories));
                aFiles.Sort(delegate (FileInfo fi1, FileInfo fi2)
                            { if (fi1.CreationTime < fi2.CreationTime) { return -1; } if (fi1.CreationTime > fi2.CreationTime) { return 1; } return 0; });


                // Sizes are turned into on-disk sizes by FileLengthToDiskSize, so the budget
                // compares disk usage, not byte counts.
                long totalLengthBytes = aFiles.Sum(f => f.Length).FileLengthToDiskSize();
                if (totalLengthBytes > maxArchivedLogFileSizeBytes)
                {
                    SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.", totalLengthBytes, maxArchivedLogFileSizeBytes);
                }

                // If the use of space says we should delete some zip files, then go with a delete.
                int i = 0;
                int deleted = 0;
                // Deletes oldest first until the total fits. E.g. zips of 40, 30, 50 MB with a 70
                // MB budget: 120 > 70, delete 40, leaving 80; 80 > 70, delete 30, leaving 50.
                for (; totalLengthBytes > maxArchivedLogFileSizeBytes && i < aFiles.Count; i++)
                {
                    long length = aFiles[i].Length.FileLengthToDiskSize();
                    try
                    {
                        SeverityTraceSource.TraceEvent(TraceEventType.Information, 0, "Deleting file {0}", aFiles[i].FullName);
                        aFiles[i].Delete();
                        // The size is subtracted only when the delete succeeded; a file that could
                        // not be deleted is skipped and the next one tried.
                        totalLengthBytes -= length;
                        deleted++;
                    }
                    catch (Exception e)
                    {
                        SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.", aFiles[i].FullName, e);
                    }
                }

                if (deleted > 0)
                {
                    SeverityTraceSource.TraceEvent(TraceEventType.Information, 0, "Deleted {0} files. Size is now {1} B.", deleted, totalLengthBytes);
                }

                // Run folders emptied by the zip step or the deletes are cleaned up here.
                RemoveEmptyDirectories(di);
            }
            catch (Exception e)
            {
                SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "TrimZips failed with: {0}.", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        
        /// <summary>
        /// Checks the specified base directory for empty directories and
        /// removes them. This will also remove any nested directory structures.
        /// </summary>
        /// <param name="baseDir"></param>
        private static void RemoveEmptyDirectories(DirectoryInfo baseDir)
        {
            // Depth-first, so folders made empty by removing their children are deleted in the
            // same pass.
            foreach (DirectoryInfo expandedDirectory in baseDir.EnumerateDirectories())
            {
                try
                {
                    // Check child directories first
                    RemoveEmptyDirectories(expandedDirectory);

                    // Delete empty directories
                    if (!expandedDirectory.EnumerateFileSystemInfos().Any() &&
                        !String.Equals(expandedDirectory.FullName, SystemFilePaths.CurrentLogFileDir, StringComparison.Ordinal))
                    {
                        SeverityTraceSource.TraceEvent(TraceEventType.Information, 0, "Deleting empty directory {0}", expandedDirectory.FullName);
                        expandedDirectory.Delete();

                        //  The directory may not have been deleted right away after invoking delete.
                        //	So, we wait some time for the directory to be deleted.
                        int tryCount = 5;
                        // Waits at most about 5 × 10 ms for the directory to disappear. Exists is
                        // cached, so Refresh updates it.
                        while (expandedDirectory.Exists && tryCount-- > 0)
                        {
                            expandedDirectory.Refresh();
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception e)
                {
                    SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Could not delete directory {0} with: {1}", expandedDirectory.FullName, e);
                }
            }
        }


        /// <summary>
        /// Returns true if the file is no longer in use within the specified number
        /// of milliseconds
        /// </summary>
        /// <param name="path"></param>
        /// <param name="waitMilliseconds"></param>
        private static bool WaitForFileUnlocked(string path, int waitMilliseconds)
        {
            // A deadline in TickCount milliseconds. TickCount wraps after about 24.9 days of
            // uptime, which can end the wait early.
            int start = Environment.TickCount + waitMilliseconds;
            bool locked; // ensure we get at least one attempt
            // The lock is checked before the time, so at least one check always happens, even with
            // a zero wait.
            while ((locked = IsFileLocked(path)) && (Environment.TickCount < start))
            {
                // Polls every 100 ms, so a 5000 ms wait makes about 50 checks.
                Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }
            return !locked;
        }


        /// <summary>
        /// True only if the file exists and cannot be opened exclusively. A missing file or an
        /// access error other than IOException does not count as locked;
        /// UnauthorizedAccessException escapes to the caller.
        /// </summary>
        private static bool IsFileLocked(string path)
        {
            if (!File.Exists(path))
                return false;

            try
            {
                using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }
            }
            catch (IOException)
            {
                return true;
            }

            // File is not locked
            return false;
        }
    }
}
