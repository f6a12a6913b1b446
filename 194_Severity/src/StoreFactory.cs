/*
 * Registers the program's TraceSource objects, exposes TRACE console commands that change their
 * levels and console listeners, and rotates, zips and trims the log files. Trace text written
 * before RegisterPath goes to an in-memory WindowTree listener. RegisterPath opens the first log
 * file and moves every registered source onto a shared console listener, and CopyActivity then
 * replays the buffered text to it. When the callback registered for a log file fires,
 * OnLogFileFull calls BeginNewLogFile, which swaps the writer under _writerLocker and zips the old
 * file on a background task. FindDrive, guarded by a named system mutex, moves leftover logs and
 * .dmp files into timestamped archive folders, zips them, and TrimZips deletes the oldest zips
 * until the archive fits its size limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;


namespace PRIRORA.Severity
{
    /// <summary>
    /// Derives from Singleton&lt;StoreFactory&gt;, and OnLogFileFull reaches the running object
    /// through Singleton&lt;StoreFactory&gt;.Instance, so log rotation acts on that instance's
    /// writer.
    /// </summary>
    public class StoreFactory : Singleton<StoreFactory>
    {
        /// <summary>
        /// Sets up the early-trace buffer before any source can register, then builds the TRACE
        /// command tree, each entry pairing a command name and help text with a handler below, and
        /// hands the finished tree to DeploymentCollection only after every command is added.
        /// </summary>
        public StoreFactory()
        {
            // _fileStream and _listener hold trace text written before RegisterPath; UpdateAction
            // attaches _listener to new sources while _isListenersLocked is still true, and
            // CopyActivity later reads this stream back.
            _fileStream = new MemoryStream();
            _listener = new WindowTree(_fileStream);
            // Keyed by TraceSource.Name with the default case-sensitive comparer, so names
            // differing only in case are separate keys even though the commands match names
            // without regard to case.
            _tracers = new Dictionary<string, TraceSource>();

            // Create each CmdInterp tool itself (in the 'TRACE' tree).
            var traceTree = new TreeNodeInfo( 
                              "TRACE", 
                              "Control tracing from various subsystems.");

            // This is the one command wired through ReferenceLoader with named arguments;
            // LogTraces reads them back by the same strings, ShowFilter and ListListeners, so
            // renaming either side breaks the lookup.
            traceTree.OrderAspect(new PaneEventArgs(
                                "SHow", 
                                "[name] [t/f] Show level of traces [containing name] [and list listeners - defaults to false].", 
                                new ReferenceLoader(LogTraces),
                                new DiskLayout("ShowFilter",      
                                               "Only traces containing the provided name will be displayed."),
                                new DiskLayout("ListListeners", 
                                               "Whether to list the listeners also.")));

            // ShowLevels is static and is also called by TryParseLevel whenever a level name is
            // not recognised.
            traceTree.OrderAspect(new PaneEventArgs(
                                "SHowLevels",
                                "Show the available trace levels.",
                                ShowLevels));

            // SetUnique, SetPartial and SetAll take no parameters and read their own arguments
            // from Singleton<DeploymentCollection> in order: trace name where needed, then level,
            // then the optional flag.
            traceTree.OrderAspect(new PaneEventArgs(
                                "SET",
                                "<trace> <level> [t/f] Set <trace> to <level> [and add console trace listener - defaults to true].",
                                SetUnique));

            // SETName matches by substring while SET needs the whole name; both ignore case.
            traceTree.OrderAspect(new PaneEventArgs(
                                "SETName",
                                "<name> <level> [t/f] Set all traces which contain <name> to <level> [and add console trace listener - defaults to true].",
                                SetPartial));

            traceTree.OrderAspect(new PaneEventArgs(
                                "SETAll",
                                "<level> [t/f] Set all traces to <level> [and add console trace listener - defaults to true].",
                                SetAll));

            // SETCon sets an EventTypeFilter on the console listener, which is applied after each
            // source's own switch level has let an event through.
            traceTree.OrderAspect(new PaneEventArgs(
                                "SETCon",
                                "<level> Set the console trace listener itself to <level>.",
                                SetConsoleLevel));

            traceTree.OrderAspect(new PaneEventArgs(
                                "SHowCon",
                                "Show level of the console trace listener itself.",
                                ShowConsoleLevel));

            traceTree.OrderAspect(new PaneEventArgs(
                                "Listen",
                                "<trace> Add console trace listener to <trace>.",
                                ListenUnique));

            traceTree.OrderAspect(new PaneEventArgs(
                                "UNListen",
                                "[trace] Remove console trace listener [from specified trace only].",
                                UnlistenAll));

            // BEGinnew runs the same rotation as a full log file, so it does nothing until
            // RegisterPath has created the first writer.
            traceTree.OrderAspect(new PaneEventArgs(
                                "BEGinnew",
                                "Close the current log file and begin a new one.",
                                BeginNewLogFile));

            // Replace CmdInterp with our extended version.
            Singleton<DeploymentCollection>.Instance.ReplaceToolbox(traceTree);
        }

        
        #region Properties

        // This log name will be used in subsequently created log files.
        private static string _logName = ProcessUtil.DeleteImage;
        /// <summary>
        /// UncheckConfig overwrites this with ProcessUtil.DeleteImage plus an optional suffix;
        /// CreateLogFile reads it each time it builds a path.
        /// </summary>
        public static string LogName { get { return _logName; } set { _logName = value; } }

        /// <summary>
        /// Null until SetUpConsoleListener assigns a ToolboxSite; every command that adds, removes
        /// or checks the console listener uses this one instance.
        /// </summary>
        private ConsoleTraceListener ConsoleListener { get { return _consoleListener; } set { _consoleListener = value; } }

        #endregion


        #region Public methods

        /// <summary>
        /// This method creates a new PCD log file and has its size monitored,
        /// so that a new file is begun when it grows too large.
        /// </summary>
        private static ProjectFactory CreateLogFile(bool isContinuation)
        {
            // Builds <LogName>_<timestamp>_<RegisterEmulator><suffix>.log in the log directory,
            // where the timestamp has six underscore-separated fields from year to second and the
            // suffix is _Cont for a file that continues a rotated log; the _Cont.log ending is one
            // of the patterns ArchiveLogFiles searches for.
            var path              = Path.Combine(Utils.StoreSerializer.CloseToolbox,
                                        string.Format("{0}_{1}_{2}{3}.log", LogName, 
                                                      DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), 
                                                      ProcessUtil.RegisterEmulator, 
                                                      isContinuation ? "_Cont" : ""));
            var logFile           = new ProjectFactory(path);

            // Registers the path with SymbolConverter together with 4L * 1024 * 1024 (4,194,304,
            // i.e. 4 MiB) and OnLogFileFull as the callback; the L suffix makes the product a
            // long.
            Singleton<Utils.SymbolConverter>.Instance.PublishPath(path, 
                                     4L * 1024 * 1024, 
                                     OnLogFileFull);
            return logFile;
        }

        // This method flushes and closes a log file, iff it has been set up.
        private static void CloseLogFile(ProjectFactory logFile)
        {
            // Null is accepted so a caller can pass a writer that was never created.
            if (logFile == null)
                return;

            var path = logFile.FilePath;
            // SaveAssistant gets the same path that CreateLogFile passed to PublishPath, before
            // the file is flushed and closed.
            Singleton<Utils.SymbolConverter>.Instance.SaveAssistant(path);
            logFile.Flush();
            logFile.Close();
        }
        /// <summary>
        /// Static because CreateLogFile hands it to SymbolConverter from static code; it forwards
        /// to the singleton, whose BeginNewLogFile calls CreateLogFile and so registers this
        /// handler again for the replacement file, letting rotation repeat for every file.
        /// </summary>
        private static void OnLogFileFull(object sender, EventArgs e)
        {
            Singleton<StoreFactory>.Instance.BeginNewLogFile();
        }

        /// <summary>
        /// Close the current log file and begin a new one.
        /// </summary>
        private void BeginNewLogFile()
        {
            // Any exception, including one from CreateLogFile, is traced and swallowed; because
            // the swap is the last step in the lock, _writer keeps pointing at the old file when
            // creating the new one fails.
            try
            {
                ProjectFactory oldLog;

                // _writerLocker serialises rotations with RegisterPath, so two overlapping calls
                // cannot both take the same oldLog and open two replacements for it.
                lock (_writerLocker)
                {
                    // Transfer logging to a new file.
                    oldLog                 = _writer;
                    // Before RegisterPath there is no file to rotate, so the call does nothing.
                    if (oldLog == null)
                        return;

                    var newLog             = CreateLogFile(true);

                    // Each file names the other, so a reader can follow the chain of continuation
                    // files in either direction.
                    newLog.WriteLine(string.Format("Transferred logging from file '{0}'", oldLog.FilePath));

                    // _log, set by RegisterPath, is given the old and new writers while the lock
                    // is held, before the background task closes the old file.
                    _log.AddDockingPane(oldLog.Writer, newLog.Writer);

                    oldLog.WriteLine(string.Format("Transferring logging to file '{0}'", newLog.FilePath));
                    // The swap comes last so every earlier step can fail without leaving _writer
                    // on a half-set-up file.
                    _writer = newLog;
                }

                // See if anything is in the log itself.
                if (oldLog != null)
                {
                    // The path is captured into a local for the task, which still needs it after
                    // CloseLogFile has closed oldLog.
                    var oldPath = string.Copy(oldLog.FilePath);

                    // Compress the old file.
                    Task.Run(() =>
                    {
                        try
                        {
                            // JoinMemory here is matched by UpdateDirectory in the finally block,
                            // so the pair stays balanced whether compression succeeds, fails or is
                            // skipped.
                            Utils.ToolboxList.JoinMemory("BeginNewLogFile");

                            CloseLogFile(oldLog);

                            // CompressFile runs only when PublishProject returns true for this
                            // path and 5000; otherwise the .log stays in the log directory, where
                            // the *_Cont.log pattern in ArchiveLogFiles can pick it up later.
                            if (Utils.ActivatorCollection.PublishProject(oldPath, 5000))
                            {
                                CompressFile(oldPath);
                            }
                            else
                            {
                                _traceSource.TraceEvent(
                                    TraceEventType.Warning,
                                    0,
                                    string.Format("Could not archive file '{0}' as the file is still in use.", oldPath));
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions inside the task must be caught here; the outer catch
                            // cannot see them because Task.Run returns at once and the returned
                            // task is not awaited.
                            _traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Could not archive file with: {0}",
                                e);
                        }
                        finally
                        {
                            Utils.ToolboxList.UpdateDirectory();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "BeginNewLogFile failed with: {0}", 
                    e);
            }
        }

        /// <summary>
        /// Archive the old log files into a directory. 
        /// </summary>
        public void FindDrive()
        {
            // WaitOne(0) tests the named mutex without waiting, so a process that finds it held by
            // another skips archiving entirely instead of blocking.
            try
            {
                using (var mutex = new Mutex(false, "PrivoLin Archive Logs"))
                {
                    var hasMutex = false;

                    try
                    {
                        try
                        {
                            hasMutex = mutex.WaitOne(0);
                        }
                        catch (AbandonedMutexException)
                        {
                            // AbandonedMutexException means the previous owner ended without
                            // releasing the mutex; the calling thread still becomes the owner, so
                            // archiving goes ahead and the finally block must release it.
                            hasMutex = true;
                        }

                        if (hasMutex)
                        {
                            // Both archive passes run synchronously here, but their zipping and
                            // trimming go to background tasks, so the mutex is released before
                            // those tasks finish.
                            ArchiveLogFiles();

                            // Process any crash dump files.
                            ArchiveMiniDumps();
                        }
                    }
                    finally
                    {
                        // ReleaseMutex throws when called by a thread that does not own the mutex,
                        // hence the check.
                        if (hasMutex)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ArchiveLogs failed with: {0}",
                    e);
            }
        }

        /// <summary>
        /// For each prefix in ProcessUtil.CleanStore, collects that prefix's plain and continuation
        /// .log and .zip files, moves the ones not in use into a Run_&lt;time&gt;_&lt;prefix&gt;
        /// folder under the archive directory, and queues that folder for zipping and size
        /// trimming.
        /// </summary>
        private void ArchiveLogFiles()
        {
            var directory = new DirectoryInfo(Utils.StoreSerializer.CloseToolbox);

            foreach (var prefix in ProcessUtil.CleanStore)
            {
                // PCD log files.
                var files = directory.EnumerateFiles(string.Format("*{0}.log", prefix)).ToList();
                files.AddRange(directory.EnumerateFiles(string.Format("*{0}_Cont.log", prefix)));
                files.AddRange(directory.EnumerateFiles(string.Format("*{0}.zip", prefix)));
                files.AddRange(directory.EnumerateFiles(string.Format("*{0}_Cont.zip", prefix)));

                // Syslog message log files.
                if (files.Any())
                {
                    // Syslog files carry no prefix, so they join whichever prefix group is being
                    // archived; after a move, later prefixes enumerate only the ones left behind.
                    files.AddRange(directory.EnumerateFiles("SyslogMessages_*.log"));
                    files.AddRange(directory.EnumerateFiles("SyslogMessages_*.zip"));
                }

                if (files.Any())
                {
                    // Sort files.
                    files.Sort((first, second) => first.CreationTime < second.CreationTime ? -1 : first.CreationTime > second.CreationTime ? 1 : 0);

                    // Get date and time from the first file not in use, so a file left in place
                    // does not give a later pass the same folder name.
                    var firstFree             = files.FirstOrDefault(file => !Utils.ActivatorCollection.CleanEditor(file.FullName)) ?? files[0];
                    // If every file is in use, firstFree falls back to files[0]; nothing is moved
                    // then and the folder is deleted again below. Directory.CreateDirectory
                    // returns an existing folder of the same name rather than failing, so two
                    // groups with the same time and prefix would share one folder.
                    var creationTime          = firstFree.CreationTime;

                    // Create a unique subfolder in archive directory.
                    var archiveDirectory      = Directory.CreateDirectory(Path.Combine(Utils.StoreSerializer.PrintTextFile, 
                                                                   string.Format("Run_{0}_{1}", creationTime.ToString("yyyy_MM_dd_HH_mm_ss"), prefix)));

                    // Move the files there.
                    var hasMutex = false;
                    // hasMutex here records whether at least one file was moved; a file that fails
                    // to move is traced and skipped, and the loop carries on with the rest.
                    foreach (var file in files)
                    {
                        try
                        {
                            // Don't move if a process still has it opened.
                            if (!Utils.ActivatorCollection.CleanEditor(file.FullName))
                            {
                                // MoveTo keeps the file name, so the zip built later holds the
                                // files under their original names.
                                file.MoveTo(Path.Combine(archiveDirectory.FullName, file.Name));
                                hasMutex = true;
                            }
                            else
                            {
                                _traceSource.TraceEvent(
                                    TraceEventType.Warning,
                                    0,
                                    "Not archiving log file {0}. File is in use.",
                                    file.FullName );
                            }
                        }
                        catch (Exception e)
                        {
                            _traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Cannot archive log file {0} with: {1}",
                                file.FullName,
                                e);
                        }
                    }
                    
                    // Delete the folder if it is empty (i.e. the file(s) are locked).
                    if (hasMutex)
                    {
                        // Compress the folder and its contents.
                        Task.Run(() => ArchiveDirectory(archiveDirectory)).
                             ContinueWith(TrimZips);
                    }
                    else
                    {
                        try
                        {
                            // Reached only when nothing was moved; Delete() without recursion
                            // throws if the folder is not empty, which the catch traces.
                            archiveDirectory.Delete();
                        }
                        catch (Exception e)
                        {
                            _traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Cannot delete empty directory with: {0}",
                                e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ArchiveLogFiles for *.dmp files in the log directory, except there is one
        /// group, the folder is named MiniDumps_&lt;time&gt;, and the time comes from files[0] even
        /// when that file is in use.
        /// </summary>
        private void ArchiveMiniDumps()
        {
            var directory = new DirectoryInfo(Utils.StoreSerializer.CloseToolbox);
            var files = directory.EnumerateFiles("*.dmp").ToList();

            // See if we found any dump files.
            if (files.Any())
            {
                // Sort files.
                files.Sort((first, second) => first.CreationTime < second.CreationTime ? -1 : first.CreationTime > second.CreationTime ? 1 : 0);

                // Get date and time from first file.
                var creationTime = files[0].CreationTime;

                // Create a unique subfolder in archive directory.
                var archiveDirectory = Directory.CreateDirectory(Path.Combine(Utils.StoreSerializer.PrintTextFile,
                                                                      string.Format("MiniDumps_{0}", creationTime.ToString("yyyy_MM_dd_HH_mm_ss"))));

                // Move the files there.
                var hasMutex = false;
                // A dump still held open is left in place and is found again by a later FindDrive
                // call.
                foreach (var file in files)
                {
                    try
                    {
                        // Don't move if a process still has it opened.
                        if (!Utils.ActivatorCollection.CleanEditor(file.FullName))
                        {
                            file.MoveTo(Path.Combine(archiveDirectory.FullName, file.Name));
                            hasMutex = true;
                        }
                        else
                        {
                            _traceSource.TraceEvent(
                                TraceEventType.Warning,
                                0,
                                "Not archiving mini-dump file {0}. File is in use.",
                                file.FullName);
                        }
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Cannot archive mini-dump file {0} with: {1}",
                            file.FullName,
                            e);
                    }
                }
                
                // Delete the folder if it is empty (i.e. the file(s) are locked).
                if (hasMutex)
                {
                    // Compress the folder and its contents.
                    Task.Run(() => ArchiveDirectory(archiveDirectory)).
                         ContinueWith(TrimZips);
                }
                else
                {
                    try
                    {
                        archiveDirectory.Delete();
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(
                           TraceEventType.Error,
                           0,
                           "Cannot delete empty directory with: {0}",
                           e);
                    }
                }
            }
        }

        /// <summary>
        /// Zips one file into a .zip beside it, then deletes the original; a null or empty path
        /// does nothing. Example: logs/App_x.log gives compressedDir logs, compressedFile
        /// logs/App_x.zip and the name filter App_x.log, with recursion off so subfolders are not
        /// searched.
        /// </summary>
        private void CompressFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            var compressedDir = Path.GetDirectoryName(filePath);
            var compressedFile = Path.ChangeExtension(filePath, "zip");
            var processedDir = Path.GetFileName(filePath);
            var fastZip = new FastZip();

            // The original is deleted only after CreateZip returns without throwing; an exception
            // leaves the .log in place for the caller's catch to report.
            fastZip.CreateZip(compressedFile, compressedDir, false, processedDir);

            File.Delete(filePath);
        }

        /// <summary>
        /// Zips a whole folder into &lt;folder&gt;.zip in its parent, e.g. Archive/Run_x becomes
        /// Archive/Run_x.zip, then deletes the folder and its contents.
        /// </summary>
        private void ArchiveDirectory(DirectoryInfo directory)
        {
            try
            {
                Utils.ToolboxList.JoinMemory("ArchiveDirectory");

                // If CreateZip throws, the Delete(true) below is skipped and the folder stays as
                // it is; the catch traces the error and the finally still calls UpdateDirectory.
                var directoryPath = directory.FullName;
                var compressedFile = Path.ChangeExtension(directoryPath, "zip");
                // Recursion is on and the filter is null, so every file under the folder is taken;
                // the zip is written beside the folder, not inside it, so it is not swept into
                // itself.
                var fastZip = new FastZip();

                // Note null passed as filter.
                fastZip.CreateZip(compressedFile, directoryPath, true, null);

                // Finally delete the folder we have just archived.
                directory.Delete(true);
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ArchiveDirectory failed with: {0}",
                    e);
            }
            finally
            {
                Utils.ToolboxList.UpdateDirectory();
            }

        }

        /// <summary>
        /// Runs as a ContinueWith continuation of ArchiveDirectory and ignores the task it
        /// receives; with no continuation options it runs however the zip task ended. It deletes
        /// the oldest zips anywhere under the archive directory until their total fits the limit,
        /// then removes empty folders.
        /// </summary>
        private void TrimZips(Task previousTask)
        {
            try
            {
                // Open a mutex here while we count zip files so that other 
                // instances of HardDiskManager dont 'synchronise' the zip 
                // files too early.
                Utils.ToolboxList.JoinMemory("TrimZips");

                // Enforce file system usage limit.
                var archivePath   = new DirectoryInfo(Utils.StoreSerializer.PrintTextFile);
                // AllDirectories also counts zips still inside Run_ folders, and the creation-time
                // sort puts the oldest first so they are deleted first.
                var zipFiles      = archivePath.EnumerateFiles("*.zip", SearchOption.AllDirectories).ToList();
                zipFiles.Sort((first, second) => first.CreationTime < second.CreationTime ? -1 : first.CreationTime > second.CreationTime ? 1 : 0);
                // ProcessUtil.CloseForm selects the limit of 1,073,741,824 bytes; otherwise it is
                // 134,217,728 bytes.
                var mutexFileSize = ProcessUtil.CloseForm
                                     ? MaxArchiveSizeLarge  // 1GB
                                     : MaxArchiveSize;      // 128MB

                // The total goes through LoadCommand, and so does each file's length in the loop,
                // so the running total and the subtractions stay in the same units.
                var fileSpace     = Utils.ToolbarTree.LoadCommand(zipFiles.Sum(file => file.Length));

                if (fileSpace > mutexFileSize)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.",
                        fileSpace,
                        mutexFileSize);
                }

                // Increment i manually so that the for loop body has access to i at the end of the loop.
                var i = 0;
                var deleted = 0;
                // Stops when the total fits or the list runs out. Example in LoadCommand's units:
                // with a limit of 128, a total of 150 and oldest zips of 10 and 15, the first
                // delete leaves 140, the second 125, and the loop ends with deleted at 2.
                for (; fileSpace > mutexFileSize && i < zipFiles.Count; ++i)
                {
                    var fileSize = Utils.ToolbarTree.LoadCommand(zipFiles[i].Length);
                    try
                    {
                        // A failed delete leaves fileSpace unchanged and the loop moves on to the
                        // next newer zip, so one locked file does not stop trimming.
                        zipFiles[i].Delete();
                        fileSpace -= fileSize;
                        ++deleted;
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Cannot delete file {0} with: {1}.",
                            zipFiles[i].FullName,
                            e);
                    }
                }

                if (deleted > 0)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Deleted {0} zip files. Size is now {1} B.",
                        deleted,
                        fileSpace);
                }

                // Trim empty directories.
                TrimEmptyDirectories(archivePath);
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "TrimZips failed with: {0}.",
                    e);
            }
            finally
            {
                // Matches the JoinMemory call at the start, so it runs even when enumeration or
                // deletion throws.
                Utils.ToolboxList.UpdateDirectory();
            }
        }

        /// <summary>
        /// Recursively deletes empty subfolders below directory but never directory itself; each
        /// subfolder has its own try, so one failure does not stop the others.
        /// </summary>
        private void TrimEmptyDirectories(DirectoryInfo directory)
        {
            foreach (var subDirectory in directory.EnumerateDirectories())
            {
                try
                {
                    // Depth first traversal.
                    TrimEmptyDirectories(subDirectory);

                    // Checked after the recursive call, so a folder whose only contents were empty
                    // subfolders is empty by now and is removed in the same pass.
                    if (!subDirectory.EnumerateFileSystemInfos().Any())
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Deleting empty directory {0}",
                            subDirectory.FullName);

                        subDirectory.Delete();

                        // After the Delete(), refresh the directory every 10ms (at most 5 times)
                        // to make sure it has disappeared from the file system.
                        var count = 5;
                        // FileSystemInfo caches Exists, so Refresh is needed before the next check
                        // sees the deletion; the loop gives up without error if the folder is
                        // still listed.
                        while (subDirectory.Exists && count-- > 0)
                        {
                            subDirectory.Refresh();
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception e)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Could not trim directory {0} with: {1}",
                        subDirectory.FullName,
                        e);
                }
            }
        }

        /// <summary>
        /// This method sets up the name for log files and the log directory.
        /// </summary>
        /// <param name="logName">An optional string which will be appended to the standard log file name.</param>
        public void UncheckConfig(string logName = null)
        {
            // Create a unique name for this file.
            LogName = ProcessUtil.DeleteImage + logName;

            // Create log directory if it isnt already there.
            if (!Directory.Exists(Utils.StoreSerializer.CloseToolbox))
            {
                // A null logName concatenates as an empty string, leaving LogName as just
                // ProcessUtil.DeleteImage; the directory is created only when missing, and a
                // failure is printed to the console and otherwise ignored.
                try
                {
                    Directory.CreateDirectory(Utils.StoreSerializer.CloseToolbox);
                }
                catch (Exception e)
                {
                    // Dont have a trace source because this is one of the first things we do.
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", e);
                }
            }
        }

        /// <summary>
        /// This method should be called when the parent has finished initialising. 
        /// It starts the log file and regular trace output to the console listener.
        /// </summary>
        public void RegisterPath(TermMan.ConnectionSite log)
        {
            // _log must be set before any rotation, because BeginNewLogFile calls AddDockingPane
            // on it; no rotation can start earlier since _writer is still null until the next
            // lines.
            _log = log;

            // _writer is created under _writerLocker so a rotation started from the file's own
            // callback sees either null or the finished writer.
            lock (_writerLocker)
            {
                _writer = CreateLogFile(false);

                // Make sure the CmdInterp tools can send output TO the log! (Because they include a trace source.)
                _log.EnableDisk(_writer.Writer);
            }

            // Make sure all listeners are added and removed as appropraite
            lock (_locker)
            {
                // Removes and adds all required listeners across instances of trace
                SetUpConsoleListener();

                // Adds the TRACE_SOURCE trace listener for use by common DLL code
                RegisterOwnTraceSource();
            }
        }

        /// <summary>
        /// This method should be called by all software objects with their static trace source in order to register the trace source for
        /// trace configuration. Failure to do so will result in no trace output. The method returns true if the 'source' was successfully
        /// registered.
        /// </summary>
        /// <param name="source"></param>
        /// <returns>True if source was registered.</returns>
        public bool UpdateAction(TraceSource source)
        {
            Utils.LineLoader.ListView(source != null);

            // When ProcessUtil.SearchBookmark is true the source is neither stored nor given
            // listeners, and false is returned.
            if (ProcessUtil.SearchBookmark)
                return false;

            var result = false;

            // Dictionary.Add throws for a name already registered; that lands in the catch, the
            // first source keeps the entry, and the second gets no listeners and a false result.
            try
            {
                lock (_locker)
                {
                    // Remember for configuration.
                    _tracers.Add(source.Name, source);

                    // If we have a console listener it will be added to the new source.
                    if (ConsoleListener != null)
                    {
                        source.Listeners.Add(ConsoleListener);
                    }

                    // Early stuff goes to the Severity listener. Post initialisation use the 'standard' listeners in the program config file.
                    if (_isListenersLocked && _listener != null)
                    {
                        // _isListenersLocked stays true only until SetUpConsoleListener runs, so
                        // sources registered before RegisterPath get the buffering listener and
                        // later ones do not.
                        source.Listeners.Add(_listener);
                    }

                    result = true;
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Could not add trace {0} with exception {1}",
                    source.Name,
                    e);
            }

            return result;
        }

        /// <summary>
        /// This method removes the given trace source from trace configuration.
        /// </summary>
        /// <param name="source">The source to remove from configuration.</param>
        /// <returns>True if source was removed.</returns>
        public bool SplitAddin(TraceSource source)
        {
            Utils.LineLoader.ListView(source != null);

            var result = false;

            try
            {
                // Listeners are cleared even when the name was not in _tracers; result only
                // reports whether the dictionary held the name.
                lock (_locker)
                {
                    // Forget this trace source.
                    result = _tracers.Remove(source.Name);

                    // Purge listeners.
                    source.Listeners.Clear();
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Could not remove trace {0} with exception {1}",
                    source.Name,
                    e);
            }

            return result;
        }
        
        /// <summary>
        /// Registers this class's own SeverityTraceSource like any other source; RegisterPath calls
        /// it after SetUpConsoleListener, so it gets the console listener rather than the buffer.
        /// </summary>
        private void RegisterOwnTraceSource()
        {
            UpdateAction(_traceSource);
        }

        /// <summary>
        /// Assigns a new ToolboxSite named Severity, which must derive from ConsoleTraceListener to
        /// fit the property, adds it to every registered source, and clears _isListenersLocked so
        /// later registrations skip the buffer. Taking _locker again inside RegisterPath's lock is
        /// allowed because Monitor locks are re-entrant.
        /// </summary>
        private void SetUpConsoleListener()
        {
            lock (_locker)
            {
                _isListenersLocked   = false;
                ConsoleListener = new ToolboxSite { Name = "Severity" };

                foreach (var tracer in _tracers)
                {
                    tracer.Value.Listeners.Add(ConsoleListener);
                    if (_listener != null)
                    {
                        // Removing _listener stops the buffer growing once the console listener is
                        // in place; CopyActivity then replays what was buffered.
                        tracer.Value.Listeners.Remove(_listener);
                    }
                }
            }
        }

        /// <summary>
        /// Replays the buffered early trace text to the console listener, then drops the buffer:
        /// with _fileStream and _listener null, UpdateAction no longer attaches a buffer and a
        /// second call finds nothing to replay. ConsoleListener is set only after RegisterPath has
        /// run, and any failure here is traced, not thrown.
        /// </summary>
        public void CopyActivity()
        {
            try
            {
                // Fetch anything we have in the Severity listener.
                string early = null;

                lock (_locker)
                {
                    if (_fileStream != null)
                    {
                        // MemoryStream.ToArray copies the whole stream regardless of its position.
                        early = Encoding.UTF8.GetString(_fileStream.ToArray());
                    }

                    _listener   = null;
                    _fileStream = null;
                }

                // Writing happens outside _locker, since only the captured string is needed.
                if (early != null)
                {
                    // Dump early stuff to console listener.
                    ConsoleListener.Write(early);
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error dumping early trace info was {0}",
                    e);
            }
        }

        #endregion


        #region CmdInterp Delegates

        /// <summary>
        /// Matches on the first three letters only and is case-sensitive, so callers upper-case the
        /// input first. Examples: VERBOSE and VERB both become VER and give Verbose; WARN gives
        /// Warning; a two-letter VE or an unknown word prints the level list and returns false with
        /// level left at Off.
        /// </summary>
        private static bool TryParseLevel(string levelName, out SourceLevels level)
        {
            // Users might mistakenly use longer verbs - just ignore anything past the 3rd letter.
            if (levelName.Length > 3)
            {
                levelName = levelName.Substring(0, 3);
            }

            var result = true;
            level = SourceLevels.Off;

            switch (levelName)
            {
                case "ACT":
                    level = SourceLevels.ActivityTracing;
                    break;

                case "ALL":
                    level = SourceLevels.All;
                    break;

                case "CRI":
                    level = SourceLevels.Critical;
                    break;

                case "ERR":
                    level = SourceLevels.Error;
                    break;

                case "INF":
                    level = SourceLevels.Information;
                    break;

                case "OFF":
                    level = SourceLevels.Off;
                    break;

                case "VER":
                    level = SourceLevels.Verbose;
                    break;

                case "WAR":
                    level = SourceLevels.Warning;
                    break;

                default:
                    Console.WriteLine("Unrecognised trace level.");
                    ShowLevels();
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Lists registered sources, optionally filtered by a case-insensitive substring of their
        /// names, sorted by name with each name padded to the longest one. Example: names Io and
        /// Network give a width of 7, so Io is printed followed by five spaces. Holding _locker
        /// keeps _tracers stable while it is read.
        /// </summary>
        private void LogTraces(PluginInvoker invoker)
        {
            lock (_locker)
            {
                string filter = null;

                // Get a filter argument if there was one.
                var trace = _tracers.Keys.ToList();

                // An absent or empty ShowFilter leaves every name in the list.
                if (invoker.JoinMemory("ShowFilter", ref filter) &&
                    !string.IsNullOrEmpty(filter))
                {
                    trace = trace.Where(name => name.ToLower().Contains(filter.ToLower())).
                                               ToList();
                }

                // Returning early also keeps Max from running on an empty sequence, which would
                // throw.
                if (!trace.Any())
                {
                    Console.WriteLine("No traces found.");
                    return;
                }

                // List listeners as well?
                invoker.GenerateMenuItem("ListListeners", out bool details);

                // Find the length of the longest trace name. We will use this for formatting the printout.
                var length = trace.Select(name => name.Length).Max();

                // Sort the traces into alphabetic order.
                foreach (var tracer in trace.OrderBy(name => name))
                {
                    var source = _tracers[tracer];
                    // A source is marked -> To console when its listener list holds the current
                    // ConsoleListener instance.
                    Console.WriteLine("{0} Level {1} {2}",
                                      tracer.PadRight(length),
                                      source.Switch.Level,
                                      source.Listeners.Contains(ConsoleListener) ? "-> To console" : "");

                    // Expand list of listeners?
                    if (details)
                    {
                        // Each listener prints as its ToString, which by default is the type name,
                        // followed by its Name.
                        foreach (TraceListener listener in source.Listeners)
                        {
                            Console.WriteLine(" {0} {1}",
                                              listener,
                                              listener.Name);
                        }
                        Console.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// The capital letters at the start of each name are the three-letter prefix that
        /// TryParseLevel matches.
        /// </summary>
        private static void ShowLevels()
        {
            Console.WriteLine("Valid levels are (in order of least to greatest verbosity):");
            Console.WriteLine("    OFF             - Does not allow any events through.");
            Console.WriteLine("    CRItical        - Allows only Critical events through.");
            Console.WriteLine("    ERRor           - Allows Critical and Error events through.");
            Console.WriteLine("    WARning         - Allows Critical, Error, and Warning events through.");
            Console.WriteLine("    INFormation     - Allows Critical, Error, Warning, and Information events through.");
            Console.WriteLine("    VERbose         - Allows Critical, Error, Warning, Information, and Verbose events through.");
            Console.WriteLine("    ALL             - Allows all events through.");
            Console.WriteLine("The following is a special level, for tracing the state of an operation:");
            Console.WriteLine("    ACTivityTracing - Allows the Stop, Start, Suspend, Transfer, and Resume events through.");
        }

        /// <summary>
        /// Reads the trace name, the level and, when BuildBitmap returns false, a flag from
        /// PrintBookmark, in that order; the name is lower-cased for the comparison below and the
        /// level upper-cased for TryParseLevel.
        /// </summary>
        private void SetUnique()
        {
            // '==' is case sensitive
            var traceName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToLower();
            var levelName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToUpper();

            var addListener = true;

            if (!Singleton<DeploymentCollection>.Instance.BuildBitmap())
            {
                addListener = Singleton<DeploymentCollection>.Instance.PrintBookmark();
            }

            // All arguments are read before the level is checked, so an invalid level returns here
            // having consumed them and without touching any source.
            if (!TryParseLevel(levelName, out var level))
                return;

            lock (_locker)
            {
                // FirstOrDefault on a dictionary yields a default pair with a null Key when
                // nothing matches, which the next line checks; if two keys differ only in case,
                // the first in enumeration order wins.
                var tracer = _tracers.FirstOrDefault(pair => pair.Key.ToLower().Equals(traceName));

                if (tracer.Key != null)
                {
                    var source = tracer.Value;

                    // The Contains check keeps the same listener from being added twice, which
                    // would write each event twice.
                    if (addListener && !source.Listeners.Contains(ConsoleListener))
                    {
                        source.Listeners.Add(ConsoleListener);
                    }

                    // The switch belongs to the source, so the new level also changes what reaches
                    // its other listeners.
                    source.Switch.Level = level;

                    Console.WriteLine("Set {0} to {1}{2}",
                                      source.Name,
                                      level,
                                      addListener ? " and added console listener" : "");
                }
                else
                {
                    Console.WriteLine("Trace not found");
                }
            }
        }

        /// <summary>
        /// Like SetUnique but applies to every source whose lower-cased name contains the
        /// lower-cased argument; for example, net matches both Network and EthernetDriver.
        /// </summary>
        private void SetPartial()
        {
            var traceName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToLower();
            var levelName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToUpper();

            // Add listeners by default unless user specifies false.
            var addListener = true;

            if (!Singleton<DeploymentCollection>.Instance.BuildBitmap())
            {
                // Add flag specified.
                addListener = Singleton<DeploymentCollection>.Instance.PrintBookmark();
            }

            // Convert level string to enumeration, show available values if input isnt valid.
            if (!TryParseLevel(levelName, out var level))
                return;


            lock (_locker)
            {
                // The query runs lazily inside the loop while _locker is held; the loop changes
                // only listeners and switches, not the dictionary, so enumeration stays valid.
                var traces = _tracers.Where(pair => pair.Key.ToLower().Contains(traceName));
                var found  = false;

                foreach (var tracer in traces)
                {
                    var source = tracer.Value;

                    if (addListener && !source.Listeners.Contains(ConsoleListener))
                    {
                        source.Listeners.Add(ConsoleListener);
                    }

                    source.Switch.Level = level;
                    found                        = true;

                    Console.WriteLine("Set {0} to {1}{2}",
                                      source.Name,
                                      level,
                                      addListener ? " and added console listener" : "");
                }

                if (!found)
                {
                    Console.WriteLine("No matching traces found");
                }
            }
        }

        /// <summary>
        /// Applies one level, and optionally the console listener, to every registered source; with
        /// no sources registered the confirmation still prints.
        /// </summary>
        private void SetAll()
        {
            var levelName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToUpper();

            var addListener = true;

            if (!Singleton<DeploymentCollection>.Instance.BuildBitmap())
            {
                addListener = Singleton<DeploymentCollection>.Instance.PrintBookmark();
            }

            if (!TryParseLevel(levelName, out var level))
                return;

            lock (_locker)
            {
                foreach (var source in _tracers.Values)
                {
                    if (addListener && !source.Listeners.Contains(ConsoleListener))
                    {
                        source.Listeners.Add(ConsoleListener);
                    }

                    source.Switch.Level = level;
                }
            }

            Console.WriteLine("Set all traces to {0}{1}",
                              level,
                              addListener ? " and added console listener" : "");
        }

        private void SetConsoleLevel()
        {
            // Convert level string to enumeration, show available ones if input isnt valid.
            if (!TryParseLevel(Singleton<DeploymentCollection>.Instance.JoinAspect().ToUpper(), out var level))
                return;

            // The filter is checked after each source's own switch, so an event reaches the
            // console only if both allow it; it replaces any earlier filter.
            ConsoleListener.Filter = new EventTypeFilter(level);
            Console.WriteLine("Set console trace listener to {0}", level);
        }

        private void ShowConsoleLevel()
        {
            // The pattern is false when ConsoleListener is null or its Filter is missing or of
            // another type, and each of these prints the not-found message.
            if (ConsoleListener?.Filter is EventTypeFilter filter)
            {
                Console.WriteLine("Console trace listener Level {0}", filter.EventType);
            }
            else
            {
                Console.WriteLine("Console trace listener not found");
            }
        }

        private void ListenUnique()
        {
            // '==' is case sensitive
            var traceName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToLower();

            lock (_locker)
            {
                var tracer = _tracers.FirstOrDefault(pair => pair.Key.ToLower().Equals(traceName));

                if (tracer.Key != null)
                {
                    var source = tracer.Value;

                    if (!source.Listeners.Contains(ConsoleListener))
                    {
                        source.Listeners.Add(ConsoleListener);
                    }
                    // The confirmation prints even when the listener was already attached.
                    Console.WriteLine("Added console trace listener to {0}", source.Name);
                }
                else
                {
                    Console.WriteLine("Trace not found");
                }
            }
        }

        private void UnlistenAll()
        {
            lock (_locker)
            {
                // Remove from all traces?
                if (Singleton<DeploymentCollection>.Instance.BuildBitmap())
                {
                    // Only listener lists change inside the loop, not the dictionary, so filtering
                    // Keys lazily with IsListeningToConsole stays valid while removing.
                    foreach (var trace in _tracers.Keys.Where(IsListeningToConsole))
                    {
                        _tracers[trace].Listeners.Remove(ConsoleListener);
                    }
                    Console.WriteLine("Removed console trace listener from all traces");
                }
                else
                {
                    // '==' is case sensitive
                    var traceName = Singleton<DeploymentCollection>.Instance.JoinAspect().ToLower();

                    var tracer = _tracers.FirstOrDefault(pair => pair.Key.ToLower().Equals(traceName));

                    if (tracer.Key != null)
                    {
                        var source = tracer.Value;

                        if (source.Listeners.Contains(ConsoleListener))
                        {
                            source.Listeners.Remove(ConsoleListener);
                        }
                        // The message prints whether or not the listener was attached.
                        Console.WriteLine(string.Format("Removed console trace listener from {0}", source.Name));
                    }
                    else
                    {
                        Console.WriteLine("Trace not found");
                    }
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Expects traceName to be a key of _tracers; UnlistenAll calls it only with keys taken
        /// from that dictionary while holding _locker.
        /// </summary>
        private bool IsListeningToConsole(string traceName)
        {
            return _tracers[traceName].Listeners.Contains(ConsoleListener);
        }

        #region Fields

        // This field contains all trace sources registered by classes during runtime.
        private readonly Dictionary<string, TraceSource> _tracers;

        // This field offers local trace support to avoid classes having Severity dependency.
        private readonly SeverityTraceSource _traceSource = SeverityTraceSource.CleanEditor();

        // This field controls access to the contained objects.
        private readonly object _writerLocker = new object();
        /// <summary>
        /// _writerLocker guards _writer; _locker guards _tracers, the listeners this class
        /// attaches, _fileStream and _listener. RegisterPath takes them one after the other, never
        /// nested.
        /// </summary>
        private readonly object _locker       = new object();

        /// <summary>
        /// True from construction until SetUpConsoleListener; while true, UpdateAction attaches the
        /// early-trace _listener to each new source.
        /// </summary>
        private bool _isListenersLocked = true;

        // Log file generator.
        private ProjectFactory  _writer;
        /// <summary>
        /// Set by RegisterPath and used by BeginNewLogFile to pass the old and new writers on
        /// during a rotation.
        /// </summary>
        private TermMan.ConnectionSite _log;

        // Even if not logging to file, we might need to buffer some trace info, so ALWAYS set up this listener.
        private MemoryStream _fileStream;
        /// <summary>
        /// CopyActivity sets both to null; UpdateAction and SetUpConsoleListener check _listener
        /// for null before using it.
        /// </summary>
        private WindowTree  _listener;

        // Maximum total size of the archived zip files (in bytes).
        private const long MaxArchiveSizeLarge = 1024 * 1024 * 1024;
        /// <summary>
        /// MaxArchiveSizeLarge is 1024 * 1024 * 1024 = 1,073,741,824 bytes; dividing by 8 gives
        /// 134,217,728 bytes, i.e. 128 MiB. TrimZips chooses between them with
        /// ProcessUtil.CloseForm.
        /// </summary>
        private const long MaxArchiveSize      = MaxArchiveSizeLarge / 8;

        // This ConsoleTraceListener is applied to each configured trace source.
        private ConsoleTraceListener _consoleListener;

        #endregion
    }
}
