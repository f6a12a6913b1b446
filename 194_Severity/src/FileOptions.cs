namespace PRIRORA.Severity
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIRORA.CmdInterp;
    using ICSharpCode.SharpZipLib.Zip;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using TermMan;
    using Utils;

    /// <summary> Supports trace file listeners. </summary>
    public class FileOptions : Singleton<FileOptions>
    {
        /// <summary> Contains names and references to all trace sources registered through FreeToolbox. </summary>
        private readonly Dictionary<string, TraceSource> handlerToken;

        /// <summary> Emulator log file stream.</summary>
        private EmulatorStream outputList;

        /// <summary> Console tracing is logged to? </summary>
        private MenuSettings activeKeywords;

        /// <summary> Memory stream to hold tracing generated before LogDirectory is set. </summary>
        private MemoryStream nextUri;

        /// <summary> Early trace listener upon startup. </summary>
        private TreeNodeDictionary versionID;

        /// <summary>
        /// Limit on total size of archived zip files. 128MB.
        /// </summary>
        private const long colorPosition = 128L * 1024 * 1024;

        /// <summary>
        /// Larger limit on total size of archived zip files. 1024MB. 1G.
        /// </summary>
        private const long lockCache = 1024L * 1024 * 1024;

        /// <summary> Console trace listener added to the trace sources. </summary>
        private ConsoleTraceListener variableCache;

        /// <summary> Trace source for this class. </summary>
        private readonly SeverityTraceSource firstUri = SeverityTraceSource.SelectPartition();

        /// <summary> Lock for the trace source list and listeners. </summary>
        private readonly object containerHeader = new object();

        /// <summary> Lock for the log file stream. </summary>
        private readonly object log = new object();

        /// <summary> Indicates the early trace listener is still added to newly registered sources.
        /// Intially this is true and will be set to false when the console listener
        /// is first added. </summary>
        private bool lineID = true;

        /// <summary> Indicates amount of tracing displayed when STOP/START is used. </summary>
        private SourceLevels dataLength = SourceLevels.Information;

        /// <summary> Class constructor that initializes common member variables and registers
        /// TRACE commands with the command interpreter. </summary>
        public FileOptions()
        {
            // Early trace listener writes to memory until the log file is set up.
            this.versionID = new TreeNodeDictionary(this.nextUri = new MemoryStream());

            // Create list of trace sources
            this.handlerToken = new Dictionary<string, TraceSource>();

            // Command interpreter commands for trace logging
            var profilingControl = new ToolbarScope("TRACE", "Control tracing from various subsystems.");

            profilingControl.UnregisterNode(new XmlFileTree("SHOW", "[t/f] Show level of TraceSources [and list listeners].", this.CleanEditor, new PaneStack("ShowFilter", "Only TraceSources containing the provided string will be displayed.")));
            profilingControl.UnregisterNode(new XmlFileTree("SET", "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].", this.EditProcess));
            profilingControl.UnregisterNode(new XmlFileTree("SETName", "<name> <level> Set level of all traces which contain <name>", this.DisposeStream));
            profilingControl.UnregisterNode(new XmlFileTree("SETALL", "<level> Set level for all the traces (and add console trace listener).", this.EditOutline));
            profilingControl.UnregisterNode(new XmlFileTree("CONSET", "<level> Set the level of the console trace listener itself.", this.PrintTreeNode));
            profilingControl.UnregisterNode(new XmlFileTree("LISTEN", "<trace> Add console trace listener to specified trace.", this.AddDisk));
            profilingControl.UnregisterNode(new XmlFileTree("UNLISTEN", "[trace] Remove console trace listener [from specified trace only].", this.ReplaceToolbar));

            if (ProcessUtil.AddLine)
            {
                profilingControl.UnregisterNode(new XmlFileTree("STOP", "Stop all verbose TraceAlways traces.", this.BatchBuildTreeNode));
                profilingControl.UnregisterNode(new XmlFileTree("START", "Start all verbose TraceAlways traces.", this.CopyDeployment));
            }

            profilingControl.UnregisterNode(new XmlFileTree("BEGINNew", "Closes the current log file and begins a new one.", this.UpdateFunction));

            Singleton<StoreProvider>.Instance.LoadToolbar(profilingControl);
        }

        /// <summary> The application specific log file name.</summary>
        private static string activeOutput = ProcessUtil.DisposeVector;

        /// <summary>
        /// Gets or sets the application specificed log file name.
        /// </summary>
        /// <value>The log name.</value>
        public static string LogName
        {
            get { return FileOptions.activeOutput; }
            set { FileOptions.activeOutput = value; }
        }

        /// <summary>
        /// Gets or sets the console trace listener.
        /// </summary>
        /// <value>The console listener.</value>
        private ConsoleTraceListener ConsoleListener
        {
            get { return this.variableCache; }
            set { this.variableCache = value; }
        }

        /// <summary>
        /// Gets or sets the level of TraceEventAlways whilst in development modes.
        /// </summary>
        /// <value>The trace event always development source level.</value>
        public SourceLevels TraceEventAlwaysDevelopmentSourceLevel
        {
            get { return this.dataLength; }
            private set { this.dataLength = value; }
        }

        /// <summary>
        /// Creates an emulator log file stream.
        /// </summary>
        /// <returns>Instance of <see cref="EmulatorStream"/>.</returns>
        private static EmulatorStream InsertMemory(bool currentFilter)
        {
            // Example file name: LogName "App", a start at 14:05:09 on 3 March and InsertServer
            // "_1234" with currentFilter true give "App_<yyyy>_03_03_14_05_09_1234_Cont.log" when
            // InsertServer already starts with an underscore; otherwise the two parts run
            // together. The second-resolution timestamp keeps names unique unless two files start
            // in the same second.
            var fileName = Path.Combine(NetworkTable.SelectSymbol, string.Format("{0}_{1}_{2}{3}.log", FileOptions.LogName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.InsertServer, currentFilter ? "_Cont" : string.Empty));

            var fileStream = new EmulatorStream(fileName);

            // Watch the current log file so a new one can be started when required.
            Singleton<StoreManager>.Instance.GenerateStore(fileName, 4L * 1024 * 1024, new EventHandler(RebuildCommand));

            return fileStream;
        }

        /// <summary> Closes the previous log file. </summary>
        /// <param name="currentFilter">Previous log file.</param>
        private static void AllocateTemplate(EmulatorStream currentFilter)
        {
            if (currentFilter == null)
            {
                return;
            }

            // Stop watching old file.
            var fileName = currentFilter.FileName;

            // The watch is removed before closing, so the size handler cannot fire for a stream
            // that is already closed.
            Singleton<StoreManager>.Instance.ViewMemory(fileName);

            // Close log file.
            currentFilter.Flush();
            currentFilter.Close();
        }

        private static void RebuildCommand(object currentFilter, EventArgs wrapperList)
        {
            Singleton<FileOptions>.Instance.UpdateFunction();
        }

        /// <summary>
        /// Starts to output debug to a new log file.
        /// </summary>
        private void UpdateFunction()
        {
            try
            {
                var alt = new DatabaseList();

                alt.wrapperList = this;

                // The old stream is captured and the new one installed under the same lock, so
                // writers holding the log lock never see a closed or half-swapped stream.
                lock (this.log)
                {
                    alt.currentFilter = this.outputList;

                    if (alt.currentFilter == null)
                    {
                        return;
                    }

                    var currentLog = InsertMemory(true);

                    // Logs start of next log in new file
                    currentLog.WriteLine(string.Format("Transferred logging from file '{0}'", alt.currentFilter.FileName));

                    // The writer is swapped before the hand-over lines are written, so output
                    // after the switch goes to the new file; the old file's last line names its
                    // successor.
                    this.activeKeywords.SelectDomain(alt.currentFilter.Writer, currentLog.Writer);

                    alt.currentFilter.WriteLine(string.Format("Transferring logging to file '{0}'", currentLog.FileName));

                    this.outputList = currentLog;
                }

                // Closing, waiting for release and zipping can be slow, so they run off the log
                // lock on a background task; the file name is copied first so the task does not
                // depend on the stream object.
                if (alt.currentFilter != null)
                {
                    var tube = new ActivityQueue();

                    tube.wrapperList = alt;
                    tube.currentFilter = string.Copy(tube.wrapperList.currentFilter.FileName);

                    // Close and archive the previous file in the background.
                    Task.Run(tube.SelectPartition);
                }
            }
            catch (Exception poorderedList)
            {
                this.firstUri.CopyComponent(TraceEventType.Error, 0, "BeginNewLogFile failed with: {0}", poorderedList);
            }
        }

        /// <summary>
        /// Archives old log files into a date and name coded archive directory.
        /// </summary>
        public void AllocateBuilder()
        {
            try
            {
                using (var mutex = new Mutex(false, "Solid State Logic Archive Logs"))
                {
                    // Has control been acquired?
                    var evt = false;
                    try
                    {
                        // Try and wait to get control for only 0 ms in case another process or thread is archiving.
                        try
                        {
                            // WaitOne(0) never blocks: if another process or thread holds the
                            // named mutex, evt stays false and this run skips archiving entirely
                            // rather than queueing behind it.
                            evt = mutex.WaitOne(0);
                        }
                        catch (AbandonedMutexException)
                        {
                            // Reset evt if an abandoned mutex exception is thrown,
                            // as we have manually acquired the mutex at this point.
                            evt = true;
                        }

                        // Did acquire the Mutex.
                        if (evt)
                        {
                            /* To further reduce contention (especially as many logging processes start at similar times)
                             * just archive files that relate to this program. */
                            this.EditAssembly();

                            /* Also archive mini-dump files (and directory), if they exist. */
                            this.CopyMenu();
                        }
                    }
                    finally
                    {
                        // ReleaseMutex is only legal for the owning thread, so it is called only
                        // when WaitOne succeeded or the mutex was taken over as abandoned.
                        if (evt)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                } // Using block.
            }
            catch (Exception multibeheadr)
            {
                this.firstUri.CopyComponent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", multibeheadr);
            }
        }

        /// <summary>
        /// Move all log files from a specific run into one directory.
        /// </summary>
        private void EditAssembly()
        {
            var sourceSymbol = new DirectoryInfo(NetworkTable.SelectSymbol);
            foreach (var previousFilter in ProcessUtil.DetachContext)
            {
                // Both plain and "_Cont" logs and zips for this name are collected, so every file
                // of one run, including rollovers, lands in the same Run_ directory.
                var plugin = sourceSymbol.EnumerateFiles(string.Format("*{0}.log", previousFilter)).ToList();
                plugin.AddRange(sourceSymbol.EnumerateFiles(string.Format("*{0}_Cont.log", previousFilter)));
                plugin.AddRange(sourceSymbol.EnumerateFiles(string.Format("*{0}.zip", previousFilter)));
                plugin.AddRange(sourceSymbol.EnumerateFiles(string.Format("*{0}_Cont.zip", previousFilter)));

                // Also archive the syslog.
                if (plugin.Any())
                {
                    plugin.AddRange(sourceSymbol.EnumerateFiles("SyslogMessages_*.log"));
                    plugin.AddRange(sourceSymbol.EnumerateFiles("SyslogMessages_*.zip"));
                }

                if (plugin.Any())
                {
                    var alt = new ControlManager();

                    alt.wrapperList = this;

                    // Sorting oldest first puts the earliest file first, and the creation time of
                    // the earliest file not in use stamps the directory name, so a file left in
                    // place does not give a later pass the same name. CreateDirectory returns the
                    // existing directory if it is already there.
                    plugin.Sort((currentFilter, wrapperList) => CompareCreationTime(currentFilter, wrapperList));

                    // There is at least one file to archive.
                    // Create a directory for these files if it does not already exist.
                    var firstFree = plugin.FirstOrDefault(e => !ConnectionDictionary.CloneDevice(e.FullName)) ?? plugin[0];
                    var firstSymbol = firstFree.CreationTime;

                    alt.currentFilter = Directory.CreateDirectory(Path.Combine(NetworkTable.EditDockingPane, string.Format("Run_{0}_{1}", firstSymbol.ToString("yyyy_MM_dd_HH_mm_ss"), previousFilter)));

                    // Move log files to the new directory, if they are not in use by other processes.
                    var amTiming = false;
                    foreach (var logFile in plugin)
                    {
                        try
                        {
                            // Check if file being read is owned by another process, or by itself.
                            if (!ConnectionDictionary.CloneDevice(logFile.FullName))
                            {
                                // No other process owns log file, move file to sub directory.
                                logFile.MoveTo(Path.Combine(alt.currentFilter.FullName, logFile.Name));
                                amTiming = true;
                            }
                            else
                            {
                                this.firstUri.CopyComponent(TraceEventType.Warning, 0, "Not archiving log file {0}. File is in use.", logFile.FullName);
                            }
                        }
                        catch (Exception elseSafe)
                        {
                            this.firstUri.CopyComponent(TraceEventType.Error, 0, "Cannot archive log file {0} with: {1}", logFile.FullName, elseSafe);
                        }
                    }

                    // Zip up and delete the directory if any files were moved, else just delete the empty directory.
                    if (amTiming)
                    {
                        /* Archive log files in the background (thread), as this can take a few seconds and
                     * we need to get back to the command line for the next run arguments. */
                        Task.Run(alt.SelectPartition).ContinueWith(this.AllocateLine);
                    }
                    else
                    {
                        // Remove empty directory.
                        try
                        {
                            alt.currentFilter.Delete();
                        }
                        catch (Exception processedMonth)
                        {
                            this.firstUri.CopyComponent(TraceEventType.Error, 0, "Cannot delete empty directory with: {0}", processedMonth);
                        }
                    }
                }
            } // ForEach processName in specified name list.
        }

        /// <summary>
        /// Archives mini-dump files.
        /// </summary>
        private void CopyMenu()
        {
            var sourceSymbol = new DirectoryInfo(NetworkTable.SelectSymbol);
            var list = sourceSymbol.EnumerateFiles("*.dmp").ToList();

            if (list.Any())
            {
                var alt = new AspectToken();

                alt.wrapperList = this;

                list.Sort((currentFilter, wrapperList) => CompareCreationTime(currentFilter, wrapperList));

                // There is at least one file to archive.
                // Create a directory for these files if it does not already exist.
                var firstSymbol = list[0].CreationTime;

                alt.currentFilter = Directory.CreateDirectory(Path.Combine(NetworkTable.EditDockingPane, string.Format("MiniDumps_{0}", firstSymbol.ToString("yyyy_MM_dd_HH_mm_ss"))));

                // Move dump files to the new directory, if they are not in use by other processes.
                var amTiming = false;
                foreach (var dumpFile in list)
                {
                    try
                    {
                        // Check if file being read is owned by another process, or by itself.
                        if (!ConnectionDictionary.CloneDevice(dumpFile.FullName))
                        {
                            // No other process owns file, move file to sub directory.
                            dumpFile.MoveTo(Path.Combine(alt.currentFilter.FullName, dumpFile.Name));
                            amTiming = true;
                        }
                        else
                        {
                            this.firstUri.CopyComponent(TraceEventType.Warning, 0, "Not archiving mini-dump file {0}. File is in use.", dumpFile.FullName);
                        }
                    }
                    catch (Exception elseSafe)
                    {
                        this.firstUri.CopyComponent(TraceEventType.Error, 0, "Cannot archive mini-dump file {0} with: {1}", dumpFile.FullName, elseSafe);
                    }
                }

                // Zip up and delete the directory if any files were moved, else just delete the empty directory.
                if (amTiming)
                {
                    /* Archive log files in the background (thread), as this can take a few seconds and
                 * we need to get back to the command line for the next run arguments. */
                    Task.Run(alt.SelectPartition).ContinueWith(this.AllocateLine);
                }
                else
                {
                    // Remove dump directory.
                    try
                    {
                        alt.currentFilter.Delete();
                    }
                    catch (Exception processedMonth)
                    {
                        this.firstUri.CopyComponent(TraceEventType.Error, 0, "Cannot delete empty directory with: {0}", processedMonth);
                    }
                }
            }
        }

        /// <summary>
        /// Compares two files by creation time.
        /// </summary>
        /// <param name="first">The first file.</param>
        /// <param name="second">The second file.</param>
        /// <returns>-1, 0 or 1 depending on which file was created first.</returns>
        private static int CompareCreationTime(FileInfo first, FileInfo second)
        {
            if (first.CreationTime < second.CreationTime)
            {
                return -1;
            }
            else if (first.CreationTime > second.CreationTime)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Zips the file and deletes the original.
        /// </summary>
        /// <param name="currentFilter">The target file.</param>
        private void ShowToolbar(string currentFilter)
        {
            if (string.IsNullOrEmpty(currentFilter))
            {
                return;
            }

            // Split up FileName.
            var fileDirectory = Path.GetDirectoryName(currentFilter);
            var addFilename = Path.ChangeExtension(currentFilter, "zip");
            var alteredContext = Path.GetFileName(currentFilter);

            // Zipping with a file filter of the bare file name and no recursion puts only this one
            // file into a zip beside it. The original is deleted only after CreateZip returns
            // without throwing.
            new FastZip().CreateZip(addFilename, fileDirectory, false, alteredContext);
            File.Delete(currentFilter);
        }

        /// <summary>
        /// Archives directory.
        /// </summary>
        /// <param name="currentFilter">The target directory.</param>
        private void ResolveMenuItem(DirectoryInfo currentFilter)
        {
            try
            {
                ProjectStream.CloneOptions("ArchiveDirectory");

                var fileDirectory = currentFilter.FullName;
                var addFilename = Path.ChangeExtension(fileDirectory, "zip");

                // The zip takes the directory's path with a .zip extension, so it sits beside the
                // directory; the directory is deleted recursively only if zipping succeeded.
                new FastZip().CreateZip(addFilename, fileDirectory, true, null);
                currentFilter.Delete(true);
            }
            catch (Exception newColumn)
            {
                this.firstUri.CopyComponent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}", newColumn);
            }
            finally
            {
                ProjectStream.CopyComponent();
            }
        }

        /// <summary>
        /// Deletes pre existing archive zip files if the total size of all zip files is too large.
        /// </summary>
        /// <param name="currentFilter">Task that invoked this. Ignored, but needed by continuewith call being passed to this method, as we need to specify next method to call with returned value of Task.</param>
        private void AllocateLine(Task currentFilter)
        {
            try
            {
                ProjectStream.CloneOptions("TrimZips");

                var sourceSymbol = new DirectoryInfo(NetworkTable.EditDockingPane);

                // Collect zip file information.
                var linkWizard = sourceSymbol.EnumerateFiles("*.zip", SearchOption.AllDirectories).ToList();

                linkWizard.Sort((currentFilter1, wrapperList) => CompareCreationTime(currentFilter1, wrapperList));

                // The limit is 1 GB (1,073,741,824 bytes) when ReplaceResource is set, otherwise
                // 128 MB (134,217,728 bytes).
                var smallestMapping = ProcessUtil.ReplaceResource ? lockCache : colorPosition;
                var addShape = VectorProvider.RemoveImage(linkWizard.Sum(e => e.Length));

                // Check total size of zip files against definition.
                if (addShape > smallestMapping)
                {
                    this.firstUri.CopyComponent(TraceEventType.Warning, 0, "Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.", addShape, smallestMapping);
                }

                // Delete oldest zip files until the total size is within the limit or there are no zip files left.
                var chargeTarget = 0;
                var deletedCount = 0;
                // Deletion runs oldest first, because the list is sorted by creation time. It
                // stops as soon as the total is within the limit or the list runs out; for
                // example, with a 128 MB limit and zips of 60, 50 and 40 MB (150 MB in all), only
                // the 60 MB zip is removed, leaving 90 MB.
                for (; addShape > smallestMapping && chargeTarget < linkWizard.Count; chargeTarget++)
                {
                    var resultTemplate = VectorProvider.RemoveImage(linkWizard[chargeTarget].Length);

                    try
                    {
                        linkWizard[chargeTarget].Delete();

                        // The size is subtracted only when the delete succeeded, so a locked file
                        // leaves the total as it is and the next file is tried.
                        addShape -= resultTemplate;
                        deletedCount++;
                    }
                    catch (Exception mutedProcess)
                    {
                        this.firstUri.CopyComponent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.", linkWizard[chargeTarget].FullName, mutedProcess);

                        // assume we'll get there in the end
                    }
                }

                // deletedCount counts the files actually deleted.
                if (deletedCount > 0)
                {
                    this.firstUri.CopyComponent(TraceEventType.Information, 0, "Deleted {0} zip files. Size is now {1} B.", deletedCount, addShape);
                }

                // Remove empty directories.
                this.OpenView(sourceSymbol);
            }
            catch (Exception multiprocess)
            {
                this.firstUri.CopyComponent(TraceEventType.Error, 0, "TrimZips failed with: {0}.", multiprocess);
            }
            finally
            {
                ProjectStream.CopyComponent();
            }
        }

        /// <summary>
        /// Recursively iterate dirs under current dir and remove any that are empty.
        /// </summary>
        /// <param name="currentFilter">Directory to iterate. Contents are not affected.</param>
        private void OpenView(DirectoryInfo currentFilter)
        {
            foreach (var subDirectory in currentFilter.EnumerateDirectories())
            {
                try
                {
                    // Recursing first empties the deepest directories, so a parent that held only
                    // empty subdirectories can be removed on the same pass.
                    this.OpenView(subDirectory);

                    // Now delete dir if reccursive call leaves it empty.
                    if (!subDirectory.EnumerateFileSystemInfos().Any())
                    {
                        this.firstUri.CopyComponent(TraceEventType.Information, 0, "Deleting empty directory {0}", subDirectory.FullName);
                        subDirectory.Delete();

                        // Loop until directory deletion is visible in the file system.
                        var multiUTC = 5;
                        // Deletion may not show at once; the directory is re-checked up to 5
                        // times, 10 ms apart, so at most about 50 ms is spent per directory.
                        while (subDirectory.Exists && multiUTC-- > 0)
                        {
                            subDirectory.Refresh();
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception mixed)
                {
                    this.firstUri.CopyComponent(TraceEventType.Error, 0, "Could not trim directory {0} with: {1}", subDirectory.FullName, mixed);
                }
            }
        }

        /// <summary>
        /// Sets the log file name.
        /// </summary>
        /// <param name="currentFilter">The target log file name.</param>
        public void RegisterGroup(string currentFilter = null)
        {
            // Store log file name.
            FileOptions.LogName = ProcessUtil.DisposeVector + currentFilter;

            // Check NetworkTable.SelectSymbol exists.
            if (!Directory.Exists(NetworkTable.SelectSymbol))
            {
                // Create directory if it does not.
                try
                {
                    Directory.CreateDirectory(NetworkTable.SelectSymbol);
                }
                catch (Exception poorderedBranch)
                {
                    // The failure goes to Console rather than to trace, because the log directory,
                    // and so the log file, may not exist yet.
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", poorderedBranch);
                }
            }
        }

        /// <summary> Creates and registers a tracing object. </summary>
        /// <param name="currentFilter">The log file to output tracing to.</param>
        public void RemoveSymbol(MenuSettings currentFilter)
        {
            this.activeKeywords = currentFilter;

            lock (this.log)
            {
                // RemoveSymbol creates the first file without the "_Cont" suffix; only rollovers
                // made by UpdateFunction carry it.
                this.outputList = InsertMemory(false);

                // Logs start of log
                this.activeKeywords.ToggleImage(this.outputList.Writer);
            }

            lock (this.containerHeader)
            {
                // Make early traces visible, then destroy
                this.SplitToolbox();

                // Add this listener just to be in the trace list
                this.AddGroup();
            }
        }

        /// <summary>
        /// Adds a trace source.
        /// </summary>
        /// <param name="currentFilter">The input trace source to register.</param>
        /// <returns>True if added.</returns>
        public bool FreeToolbox(TraceSource currentFilter)
        {
            // A null source fails this check before it is used; the Name lookups below assume it
            // is not null.
            DirectoryToken.CheckPartition(currentFilter != null);

            // When ReplaceMenu is set, no source is registered and false is returned.
            if (ProcessUtil.ReplaceMenu)
            {
                return false;
            }

            var lateProcess = false;

            try
            {
                lock (this.containerHeader)
                {
                    // Add trace source to list of trace sources
                    this.handlerToken.Add(currentFilter.Name, currentFilter);

                    if (this.ConsoleListener != null)
                    {
                        currentFilter.Listeners.Add(this.ConsoleListener);
                    }

                    // Until SplitToolbox clears lineID, newly registered sources also get the
                    // in-memory early listener, so traces written before the log file exists are
                    // kept.
                    if (this.lineID && this.versionID != null)
                    {
                        currentFilter.Listeners.Add(this.versionID);
                    }

                    lateProcess = true;
                }
            }
            catch (Exception programProfiling)
            {
                this.firstUri.CopyComponent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", currentFilter.Name, programProfiling);
            }

            return lateProcess;
        }

        /// <summary>
        /// Adds the severity group.
        /// </summary>
        private void AddGroup()
        {
            this.FreeToolbox(this.firstUri);
        }

        /// <summary>
        /// Replaces the early listener with the console listener on every trace.
        /// </summary>
        private void SplitToolbox()
        {
            lock (this.containerHeader)
            {
                // lineID is cleared inside the same lock that FreeToolbox takes, so no source can
                // be registered between the swap and the flag change and keep the early listener.
                this.lineID = false;
                this.ConsoleListener = new ConditionSite() { Name = "Severity" };

                // Add console listener to every trace.
                foreach (var m1 in this.handlerToken)
                {
                    // Add consoleListener
                    m1.Value.Listeners.Add(this.ConsoleListener);
                    if (this.versionID != null)
                    {
                        // Remove early listener.
                        m1.Value.Listeners.Remove(this.versionID);
                    }
                }
            }
        }

        /// <summary>
        /// Dumps early trace information to console if required and discards it.
        /// </summary>
        public void OrderDatabase()
        {
            try
            {
                var currentMessage = (string)null;

                lock (this.containerHeader)
                {
                    // nextUri is null once early trace has been dumped, so a second call writes
                    // nothing.
                    if (this.nextUri != null)
                    {
                        currentMessage = Encoding.UTF8.GetString(this.nextUri.ToArray());
                    }

                    // Free up the memory as the early trace is no longer needed.
                    this.versionID = null;
                    this.nextUri = null;
                }

                if (currentMessage != null)
                {
                    // This uses ConsoleListener, so it requires SplitToolbox to have run first;
                    // otherwise the null reference is caught and traced below.
                    this.ConsoleListener.Write(currentMessage);
                }
            }
            catch (Exception dataMixed)
            {
                this.firstUri.CopyComponent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", dataMixed);
            }
        }

        /// <summary> Command to tell program to terminate verbose TraceEventAlways messages. </summary>
        private void BatchBuildTreeNode()
        {
            this.TraceEventAlwaysDevelopmentSourceLevel = SourceLevels.Information;
        }

        /// <summary> Command to tell program to display verbose TraceEventAlways messages. </summary>
        private void CopyDeployment()
        {
            this.TraceEventAlwaysDevelopmentSourceLevel = SourceLevels.All;
        }

        /// <summary> Command to add the console trace listener to another trace. </summary>
        private void AddDisk()
        {
            string traceName = Singleton<StoreProvider>.Instance.Process();

            lock (this.containerHeader)
            {
                if (this.handlerToken.ContainsKey(traceName))
                {
                    var affectedList = this.handlerToken[traceName];

                    if (!affectedList.Listeners.Contains(this.ConsoleListener))
                    {
                        affectedList.Listeners.Add(this.ConsoleListener);
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", traceName);
                }
            }
        }

        /// <summary> Command to remove the console trace listener from a trace. </summary>
        private void ReplaceToolbar()
        {
            lock (this.containerHeader)
            {
                // All or specified...
                if (Singleton<StoreProvider>.Instance.SplitGroup())
                {
                    // remove listener from all traces
                    foreach (var key in this.handlerToken.Keys.Where(e => this.PrintToolbox(e)))
                    {
                        this.handlerToken[key].Listeners.Remove(this.ConsoleListener);
                    } // foreach
                }
                else
                {
                    // remove listener from specified trace only
                    var traceName = Singleton<StoreProvider>.Instance.Process();
                    if (this.handlerToken.ContainsKey(traceName))
                    {
                        var affectedList = this.handlerToken[traceName];

                        if (affectedList.Listeners.Contains(this.ConsoleListener))
                        {
                            affectedList.Listeners.Remove(this.ConsoleListener);
                        }
                    }
                    else
                    {
                        Console.WriteLine("Trace \"{0}\" not found", traceName);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified severity command has a corresponding SourceLevel.
        /// </summary>
        /// <param name="currentFilter">The input severity command to check.</param>
        /// <param name="wrapperList">The return level of any matches.</param>
        /// <returns>True if match found.</returns>
        private static bool ExitReference(string currentFilter, out SourceLevels wrapperList)
        {
            // Only the first three characters of a level are compared, so "WARNING", "WAR" and
            // "WARxyz" all match Warning. Callers upper-case the input first. Input shorter than
            // three characters never matches.
            if (currentFilter.Length > 3)
            {
                currentFilter = currentFilter.Substring(0, 3);
            }

            var lateProcess = true;
            wrapperList = SourceLevels.Off;

            switch (currentFilter)
            {
                case "ACT":
                    wrapperList = SourceLevels.ActivityTracing;
                    break;
                case "ALL":
                    wrapperList = SourceLevels.All;
                    break;
                case "CRI":
                    wrapperList = SourceLevels.Critical;
                    break;
                case "ERR":
                    wrapperList = SourceLevels.Error;
                    break;
                case "INF":
                    wrapperList = SourceLevels.Information;
                    break;
                case "OFF":
                    wrapperList = SourceLevels.Off;
                    break;
                case "VER":
                    wrapperList = SourceLevels.Verbose;
                    break;
                case "WAR":
                    wrapperList = SourceLevels.Warning;
                    break;
                default:
                    Console.WriteLine("Unrecognised trace level. Valid levels are:");
                    Console.WriteLine("ACTivityTracing");
                    Console.WriteLine("ALL");
                    Console.WriteLine("CRItical");
                    Console.WriteLine("ERRor");
                    Console.WriteLine("INFormation");
                    Console.WriteLine("OFF");
                    Console.WriteLine("VERbose");
                    Console.WriteLine("WARning");
                    lateProcess = false;
                    break;
            }

            return lateProcess;
        }

        /// <summary> Command to set trace level for particular tracesouce. </summary>
        private void EditProcess()
        {
            var traceName = Singleton<StoreProvider>.Instance.Process();
            var s1 = Singleton<StoreProvider>.Instance.Process().ToUpper();
            var minCount = true;

            if (!Singleton<StoreProvider>.Instance.SplitGroup())
            {
                minCount = Singleton<StoreProvider>.Instance.PrintCommand();
            }

            lock (this.containerHeader)
            {
                if (this.handlerToken.ContainsKey(traceName))
                {
                    var affectedList = this.handlerToken[traceName];

                    // Set second bool variable to false to not add console.
                    if (minCount && !affectedList.Listeners.Contains(this.ConsoleListener))
                    {
                        affectedList.Listeners.Add(this.ConsoleListener);
                    }

                    SourceLevels wrapperList;
                    // An unrecognised level leaves the switch unchanged, but the console listener
                    // may already have been added above.
                    if (FileOptions.ExitReference(s1, out wrapperList))
                    {
                        affectedList.Switch.Level = wrapperList;
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", traceName);
                }
            }
        }

        /// <summary> Command to set trace level by partial trace name. </summary>
        private void DisposeStream()
        {
            var s1 = Singleton<StoreProvider>.Instance.Process();
            var s2 = Singleton<StoreProvider>.Instance.Process().ToUpper();

            SourceLevels wrapperList;
            // The level is checked before any trace is touched, so a bad level changes neither
            // levels nor listeners. The name match uses Contains and is case-sensitive, unlike the
            // SHOW filter.
            if (!FileOptions.ExitReference(s2, out wrapperList))
            {
                return;
            }

            lock (this.containerHeader)
            {
                // Set the level of every trace whose name contains the given text.
                foreach (var m1 in this.handlerToken)
                {
                    if (m1.Key.Contains(s1))
                    {
                        System.Console.WriteLine("Set level for \"{0}\" to \"{1}\"", m1.Key, s2);

                        if (!m1.Value.Listeners.Contains(this.ConsoleListener))
                        {
                            m1.Value.Listeners.Add(this.ConsoleListener);
                        }

                        m1.Value.Switch.Level = wrapperList;
                    }
                }
            }
        }

        /// <summary> Command to set trace level for all registered tracesources. </summary>
        private void EditOutline()
        {
            var s2 = Singleton<StoreProvider>.Instance.Process().ToUpper();

            SourceLevels wrapperList;
            // The level is checked once before any trace is touched, so a bad level changes
            // neither levels nor listeners.
            if (!FileOptions.ExitReference(s2, out wrapperList))
            {
                return;
            }

            lock (this.containerHeader)
            {
                // iterate through the trace sources, add the console listener and set the level.
                foreach (var m1 in this.handlerToken.Values)
                {
                    if (!m1.Listeners.Contains(this.ConsoleListener))
                    {
                        m1.Listeners.Add(this.ConsoleListener);
                    }

                    m1.Switch.Level = wrapperList;
                }
            }
        }

        /// <summary> Command to set level of messages displayed on the console listener itself. </summary>
        private void PrintTreeNode()
        {
            var s1 = Singleton<StoreProvider>.Instance.Process().ToUpper();
            SourceLevels wrapperList;
            if (!FileOptions.ExitReference(s1, out wrapperList))
            {
                return;
            }

            // The filter is set on the console listener, so it limits console output from every
            // source that shares the listener, independently of each source's switch level.
            this.ConsoleListener.Filter = new EventTypeFilter(wrapperList);
        }

        /// <summary>
        /// Displays registered tracesources on the console.
        /// </summary>
        /// <param name="currentFilter">The command arguments.</param>
        private void CleanEditor(EmulatorList currentFilter)
        {
            var plugSeparator = false;

            if (!Singleton<StoreProvider>.Instance.SplitGroup())
            {
                plugSeparator = Singleton<StoreProvider>.Instance.PrintCommand();
            }

            lock (this.containerHeader)
            {
                var alt = new NetworkLoader();
                var registryForm = this.handlerToken.Keys.ToList();
                // The SHOW filter is case-insensitive because both sides are lower-cased in
                // NetworkLoader.CloneDevice.
                var evt = currentFilter.CloneOptions("ShowFilter", out alt.currentFilter);

                if (evt && !string.IsNullOrEmpty(alt.currentFilter))
                {
                    registryForm = registryForm.Where(alt.CloneDevice).ToList();
                }

                // Max() throws on an empty sequence, so an empty or fully filtered list returns
                // before the width is worked out.
                if (!registryForm.Any())
                {
                    return;
                }

                // Work out longest trace name...
                var maximumWidth = registryForm.Select(e => e.Length).Max();

                foreach (var name in registryForm.OrderBy(e => e))
                {
                    var specificIndex = this.handlerToken[name];

                    Console.WriteLine("{0} Level {1} {2}", name.PadRight(maximumWidth), specificIndex.Switch.Level, specificIndex.Listeners.Contains(this.ConsoleListener) ? "-> To console" : string.Empty);

                    if (plugSeparator)
                    {
                        // Detail the listeners for this source.
                        foreach (TraceListener listener in specificIndex.Listeners)
                        {
                            Console.WriteLine(" {0} {1}", listener, listener.Name);
                        }

                        Console.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether a tracesource contains the console listener.
        /// </summary>
        /// <param name="currentFilter">The input trace name.</param>
        /// <returns>True if the traces contains the console listener.</returns>
        private bool PrintToolbox(string currentFilter)
        {
            // The key must already be registered; the indexer throws for an unknown name.
            return this.handlerToken[currentFilter].Listeners.Contains(this.ConsoleListener);
        }

        /// <summary>
        /// Scope for UpdateFunction().
        /// </summary>
        private sealed class DatabaseList
        {
            public EmulatorStream currentFilter;
            public FileOptions wrapperList;
        }

        /// <summary>
        /// Scope for UpdateFunction().
        /// </summary>
        private sealed class ActivityQueue
        {
            public string currentFilter;
            public DatabaseList wrapperList;

            /// <summary>
            /// ProjectStream.CopyComponent in the finally is always called, even when archiving
            /// fails.
            /// </summary>
            public void SelectPartition()
            {
                try
                {
                    ProjectStream.CloneOptions("BeginNewLogFile");

                    // Close the previous log file.
                    FileOptions.AllocateTemplate(this.wrapperList.currentFilter);

                    // The old file is zipped only if it is released within 5000 ms; otherwise it
                    // stays as a plain .log and a warning is traced.
                    if (ConnectionDictionary.SelectPartition(this.currentFilter, 5000))
                    {
                        // Archive the file.
                        this.wrapperList.wrapperList.ShowToolbar(this.currentFilter);
                    }
                    else
                    {
                        // Output if file moved is still in use.
                        this.wrapperList.wrapperList.firstUri.CopyComponent(TraceEventType.Warning, 0, string.Format("Could not archive file '{0}' as the file is still in use.", currentFilter));
                    }
                }
                catch (Exception equitableContext)
                {
                    this.wrapperList.wrapperList.firstUri.CopyComponent(TraceEventType.Error, 0, "Could not archive file with: {0}", equitableContext);
                }
                finally
                {
                    ProjectStream.CopyComponent();
                }
            }
        }

        /// <summary>
        /// Scope for EditAssembly().
        /// </summary>
        private sealed class ControlManager
        {
            public DirectoryInfo currentFilter;
            public FileOptions wrapperList;

            public void SelectPartition()
            {
                this.wrapperList.ResolveMenuItem(this.currentFilter);
            }
        }

        /// <summary>
        /// Scope for CopyMenu().
        /// </summary>
        private sealed class AspectToken
        {
            public DirectoryInfo currentFilter;
            public FileOptions wrapperList;

            public void SelectPartition()
            {
                this.wrapperList.ResolveMenuItem(this.currentFilter);
            }
        }

        /// <summary>
        /// Scope for CleanEditor().
        /// </summary>
        private sealed class NetworkLoader
        {
            public string currentFilter;

            public bool CloneDevice(string currentFilter)
            {
                return currentFilter.ToLower().Contains(this.currentFilter.ToLower());
            }
        }
    }
}
