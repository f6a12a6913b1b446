/*
 * Manages the program's trace sources, the listeners they write to and the log files behind them.
 * Traces are kept by name in rootCaption under the pathEnabled lock. Until CopyIcon runs, new
 * traces get a listener that buffers output in memory; CopyIcon then opens the first log file and
 * puts the console listener on every trace, and HideBuilder writes the buffered text out through
 * that listener. SelectDialog swaps in a fresh log file under the activeKeywords lock and zips the
 * old one in the background, while InsertToolbar moves old logs into run folders, zips them and
 * trims the zips to a size cap. The TRACE commands registered in the constructor change levels and
 * listeners at run time, and levels for names not yet registered are kept and applied when a
 * matching trace is added.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.Severity
{
  /// <summary>
  /// Manages the trace sources of the application, their listeners and the log files they write to.
  /// </summary>
  public class OptionsDesigner : PRIRORA.UtilsLib.Singleton<OptionsDesigner>
  {
    /// <summary>
    /// The maximum total size of the zipped logs.
    /// </summary>
    private const long DefaultMaxZipSize = 134217728L;

    /// <summary>
    /// The maximum total size of the zipped logs when the larger limit is in use.
    /// </summary>
    private const long LargeMaxZipSize = 1073741824L;

    /// <summary>
    /// Registered trace sources keyed by their Name. Every read and write happens under the
    /// pathEnabled lock, and the key casing is kept as given, so lookups compare lowercased keys.
    /// </summary>
    private readonly Dictionary<string, TraceSource> rootCaption;
    /// <summary>
    /// The log file currently in use. It is created in CopyIcon and replaced in SelectDialog, both
    /// under the activeKeywords lock; it stays null until CopyIcon has run, and SelectDialog does
    /// nothing while it is null.
    /// </summary>
    private WindowSerializer pathInitialized;
    /// <summary>
    /// The writer passed to CopyIcon. It is handed each new log writer through ToggleDrive and
    /// AddConnection.
    /// </summary>
    private TermMan.ConditionOptions rootLock;
    /// <summary>
    /// Memory buffer for trace output written before CopyIcon runs; HideBuilder reads it out and
    /// drops the reference.
    /// </summary>
    private MemoryStream nextQuery;
    /// <summary>
    /// Listener that writes into nextQuery. It is added to traces only while rootWindow is true,
    /// removed from them in OpenPlugin and set to null in HideBuilder.
    /// </summary>
    private DatabaseSettings variableList;
    /// <summary>
    /// This class's own trace source, used for every error, warning and information message below.
    /// OrderOutline registers it like any other trace so it gets the console listener and any
    /// pending levels.
    /// </summary>
    private readonly PRIRORA.Severity.SeverityTraceSource lastColor = PRIRORA.Severity.SeverityTraceSource.RemovePlugin();
    private readonly object pathEnabled = new object();
    private readonly object activeKeywords = new object();
    /// <summary>
    /// Pending levels keyed by lowercased name fragments, filled by the SETName command. PrintAddin
    /// applies them to each trace added later whose lowercased name contains the key.
    /// </summary>
    private readonly Dictionary<string, SourceLevels> categoryCount = new Dictionary<string, SourceLevels>();
    /// <summary>
    /// Pending levels keyed by exact lowercased trace names, filled by the SET command when the
    /// trace is not yet registered. PrintAddin applies them after categoryCount, so an exact name
    /// wins over a fragment.
    /// </summary>
    private readonly Dictionary<string, SourceLevels> firstId = new Dictionary<string, SourceLevels>();
    /// <summary>
    /// True until OpenPlugin runs; while true, InsertDialog also attaches the early buffering
    /// listener to new traces.
    /// </summary>
    private bool rootWindow = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionsDesigner" /> class.
    /// </summary>
    public OptionsDesigner()
    {
      // The early buffer is set up first so traces added before CopyIcon have somewhere to write.
      this.nextQuery = new MemoryStream();
      this.variableList = new DatabaseSettings(nextQuery);

      this.rootCaption = new Dictionary<string, TraceSource>();
      // Builds the TRACE command group; each entry pairs a command word and its help text with one
      // of the handlers below.
      var menuResolver = new PRIRORA.CmdInterp.EmulatorProvider("TRACE", "Control tracing from various subsystems.");
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SHow", "[name] [t/f] Show level of traces [containing name] [and list listeners - defaults to false].", this.DetachDeployment, new[] { new PRIRORA.CmdInterp.DriveList("ShowFilter", "Only traces containing the provided name will be displayed."), new PRIRORA.CmdInterp.DriveList("ListListeners", "Whether to list the listeners also.") }));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SHowLevels", "Show the available trace levels.", this.OrderClient));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SET", "<trace> <level> [t/f] Set <trace> to <level> [and add console trace listener - defaults to true].", this.JoinControl));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SETName", "<name> <level> [t/f] Set all traces which contain <name> to <level> [and add console trace listener - defaults to true].", this.TestClient));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SETAll", "<level> [t/f] Set all traces to <level> [and add console trace listener - defaults to true].", this.ConnectDirectory));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SETCon", "<level> Set the console trace listener itself to <level>.", this.EnableConfig));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("SHowCon", "Show level of the console trace listener itself.", this.IncreaseSymbol));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("Listen", "<trace> Add console trace listener to <trace>.", this.ReplaceDialog));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("UNListen", "[trace] Remove console trace listener [from specified trace only].", this.QuoteResource));
      menuResolver.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("BEGinnew", "Close the current log file and begin a new one.", this.SelectDialog));

      // Hands the finished group to the command interpreter singleton; the handlers can only be
      // reached through commands after this call.
      PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ClearDockingPane(menuResolver);
    }

    /// <summary>
    /// Gets or sets the log name.
    /// </summary>
    /// <value>
    /// The log name.
    /// </value>
    public static string LogName { get; set; } = PRIRORA.UtilsLib.ProcessUtil.ConnectTreeNode;

    /// <summary>
    /// Gets the console listener.
    /// </summary>
    /// <value>
    /// The console listener.
    /// </value>
    private ConsoleTraceListener ConsoleListener { get; set; }

    /// <summary>
    /// Generates the log file named by the <see cref="LogName" /> property and the current date and time.
    /// </summary>
    /// <param name="continuation">if set to <c>true</c> [continuation].</param>
    /// <returns>The new log file.</returns>
    private static WindowSerializer GenerateWindow(bool continuation)
    {
      // Generate the file name.
      var filename = Path.Combine(Utils.RegistryResolver.RegisterPartition, string.Format("{0}_{1}_{2}{3}.log", LogName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), PRIRORA.UtilsLib.ProcessUtil.RebuildEmulator, continuation ? "_Cont" : string.Empty));
      // The name is LogName, an underscore, the time stamp, an underscore,
      // ProcessUtil.RebuildEmulator, then "_Cont" for a continuation file, and the extension
      // ".log".
      var file = new WindowSerializer(filename);
      // Passes the new path to the ReferenceSet singleton together with LoadAddin as a handler, so
      // whenever that handler is raised the singleton instance rolls over to a new file through
      // SelectDialog.
      PRIRORA.UtilsLib.Singleton<Utils.ReferenceSet>.Instance.TestContext(filename, 4194304L, LoadAddin);

      return file;
    }

    /// <summary>
    /// Ends a log writer: a null writer is ignored; otherwise its path goes to DisposeDevice on the
    /// same ReferenceSet singleton that GenerateWindow passed it to, then the writer is flushed and
    /// closed.
    /// </summary>
    private static void ReplaceBitmap(WindowSerializer writer)
    {
      if (writer == null)
        return;

      var filePath = writer.FilePath;
      PRIRORA.UtilsLib.Singleton<Utils.ReferenceSet>.Instance.DisposeDevice(filePath);
      writer.Flush();
      writer.Close();
    }

    /// <summary>
    /// Static event handler registered in GenerateWindow; it goes through the singleton instance
    /// because it has no instance of its own.
    /// </summary>
    private static void LoadAddin(object sender, EventArgs e)
    {
      PRIRORA.UtilsLib.Singleton<OptionsDesigner>.Instance.SelectDialog();
    }

    /// <summary>
    /// Starts a new log file and archives the current log.
    /// </summary>
    private void SelectDialog()
    {
      // Any failure during the swap is caught and traced instead of being thrown back into the
      // caller or the event source.
      try
      {
        // Keep the current writer, so that it can be closed and archived once the new log is in use.
        WindowSerializer currentWriter;

        // The lock makes reading, replacing and cross-linking pathInitialized one step, so two
        // roll-overs at once cannot both move on from the same old writer.
        lock (this.activeKeywords)
        {
          currentWriter = this.pathInitialized;
          if (currentWriter == null)
            return;

          // Change to the new error log.
          var newLog = GenerateWindow(true);
          newLog.WriteLine("Transferred logging from file '" + currentWriter.FilePath + "'");
          // The new file is written to first, then the link is made, then the old file gets a
          // pointer to its successor, so each file records where logging went.
          this.rootLock.AddConnection(currentWriter.Writer, newLog.Writer);
          currentWriter.WriteLine("Transferring logging to file '" + newLog.FilePath + "'");

          // From here on new output goes to the new file; the old writer is closed only after the
          // lock is released.
          this.pathInitialized = newLog;
        }

        if (currentWriter != null)
        {
          // Copy the path of the old log file.
          var srcFilePath = string.Copy(currentWriter.FilePath);

          // Closing and zipping the old file runs on a background task so the caller does not wait
          // on file I/O; failures there are only traced.
          Task.Run(() =>
                {
                  try
                  {
                    Utils.DirectoryConverter.BuildQueue("BeginNewLogFile");
                    // Dispose of the old log and try to archive it.
                    ReplaceBitmap(currentWriter);
                    // Only when PublishServer returns true is the file zipped next to itself and
                    // the original deleted; otherwise a warning is traced and the .log file stays
                    // where it is.
                    if (Utils.ToolbarConverter.PublishServer(srcFilePath, 5000))
                    {
                      this.DetachDomain(srcFilePath);
                    }
                    else
                    {
                      this.lastColor.TraceEvent(TraceEventType.Warning, 0, "Could not archive file '" + srcFilePath + "' as the file is still in use.");
                    }
                  }
                  catch (Exception ex)
                  {
                    this.lastColor.TraceEvent(TraceEventType.Error, 0, "Could not archive file with: {0}", ex);
                  }
                  finally
                  {
                    Utils.DirectoryConverter.ChangeToolbox();
                  }
                });
        }
      }
      catch (Exception ex)
      {
        this.lastColor.TraceEvent(TraceEventType.Error, 0, "BeginNewLogFile failed with: {0}", ex);
      }
    }

    /// <summary>
    /// Archives the logs into a zip file or directory if the logs are greater than a fixed size.
    /// </summary>
    public void InsertToolbar()
    {
      try
      {
        // A named system mutex is shared by every process that opens the same name, so at most one
        // process archives at a time.
        using (var mutex = new Mutex(false, "Example Systems Archive Logs"))
        {
          var hasHandle = false;
          try
          {
            try
            {
              // A zero timeout means the call never waits: if another holder has the mutex, this
              // call skips archiving altogether.
              hasHandle = mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
              // An abandoned mutex is still acquired by this thread, so archiving goes ahead and
              // the mutex must be released.
              hasHandle = true;
            }

            if (hasHandle)
              this.InsertEmulator();
          }
          finally
          {
            // Only a mutex actually acquired is released; ReleaseMutex on one not owned would
            // throw.
            if (hasHandle)
              mutex.ReleaseMutex();
          }
        }
      }
      catch (Exception ex)
      {
        this.lastColor.TraceEvent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", ex);
      }
    }

    private void InsertEmulator()
    {
      // For each name in ProcessUtil.RemoveAspect, that name's logs go into one run folder under
      // RegistryResolver.JoinVector.
      var logDir = new DirectoryInfo(Utils.RegistryResolver.RegisterPartition);
      foreach (var logName in PRIRORA.UtilsLib.ProcessUtil.RemoveAspect)
      {
        // Collects the plain and "_Cont" logs and their zipped forms for this name, matching on
        // the file name ending.
        var logFiles = logDir.EnumerateFiles("*" + logName + ".log").ToList();
        logFiles.AddRange(logDir.EnumerateFiles("*" + logName + "_Cont.log"));
        logFiles.AddRange(logDir.EnumerateFiles("*" + logName + ".zip"));
        logFiles.AddRange(logDir.EnumerateFiles("*" + logName + "_Cont.zip"));
        if (logFiles.Any())
        {
          // Syslog files go in only when this name has logs of its own, so they end up in that
          // name's run folder.
          logFiles.AddRange(logDir.EnumerateFiles("SyslogMessages_*.log"));
          logFiles.AddRange(logDir.EnumerateFiles("SyslogMessages_*.zip"));
        }

        // Dump files are picked up on every pass; files moved on an earlier pass are no longer in
        // the folder and are not seen again.
        logFiles.AddRange(logDir.EnumerateFiles("*.dmp"));

        if (logFiles.Any())
        {
          // Some log files exist.
          logFiles.Sort((x, y) =>
                      {
                        // Sorts oldest first by creation time, so logFiles[0] is the earliest
                        // file.
                        if (x.CreationTime < y.CreationTime)
                          return -1;
                        if (x.CreationTime > y.CreationTime)
                          return 1;
                        return 0;
                      });
          // The oldest file not in use names the run folder, so a file left in place does not give
          // a later pass the same folder name.
          var firstFree = logFiles.FirstOrDefault(x => !Utils.ToolbarConverter.RemovePlugin(x.FullName)) ?? logFiles[0];
          var creationTime = firstFree.CreationTime;
          // For example, a name "App" gives a folder "Run_<creation time as
          // yyyy_MM_dd_HH_mm_ss>_App". Directory.CreateDirectory returns the existing folder if
          // one with that name is already there.
          var runDir = Directory.CreateDirectory(Path.Combine(Utils.RegistryResolver.JoinVector, string.Format("Run_{0}_{1}", creationTime.ToString("yyyy_MM_dd_HH_mm_ss"), logName)));

          var logsArchived = false;
          foreach (var logFile in logFiles)
          {
            try
            {
              // A file for which RemovePlugin returns true is treated as in use: it is left in
              // place and a warning is traced. A failed move is traced too, and the loop goes on
              // with the next file.
              if (!Utils.ToolbarConverter.RemovePlugin(logFile.FullName))
              {
                logFile.MoveTo(Path.Combine(runDir.FullName, logFile.Name));
                logsArchived = true;
              }
              else
              {
                lastColor.TraceEvent(TraceEventType.Warning, 0, "Not archiving log file {0}. File is in use.", logFile.FullName);
              }
            }
            catch (Exception ex)
            {
              lastColor.TraceEvent(TraceEventType.Error, 0, "Cannot archive log file {0} with: {1}", logFile.FullName, ex);
            }
          }

          if (logsArchived)
          {
            // Zipping runs in the background, and the size trim runs only after it, as a
            // continuation, so the new zip is counted in the total.
            Task.Run(() => this.SearchAspect(runDir)).ContinueWith(t => this.IncreasePackage(t));
          }
          else
          {
            try
            {
              // No file was moved, so the folder is empty and is removed. Delete without recursion
              // fails if anything is inside, which keeps files that are still there.
              runDir.Delete();
            }
            catch (Exception ex)
            {
              lastColor.TraceEvent(TraceEventType.Error, 0, "Cannot delete empty directory with: {0}", ex);
            }
          }
        }
      }
    }

    private void DetachDomain(string filePath)
    {
      // A null or empty path means there is nothing to zip.
      if (string.IsNullOrEmpty(filePath))
      {
        // This happens if the console listener is taking all the data and so there is no log file.
        return;
      }

      var directory = Path.GetDirectoryName(filePath);
      var zipPath = Path.ChangeExtension(filePath, "zip");
      var fileName = Path.GetFileName(filePath);

      var zip = new ICSharpCode.SharpZipLib.Zip.FastZip();
      // Builds "<name>.zip" in the same folder from that one file, without recursing into
      // subfolders; the original is deleted only after CreateZip returns, so a failed zip leaves
      // the log in place.
      zip.CreateZip(zipPath, directory, false, fileName);

      File.Delete(filePath);
    }

    private void SearchAspect(DirectoryInfo runDir)
    {
      try
      {
        Utils.DirectoryConverter.BuildQueue("ArchiveDirectory");
        var path = runDir.FullName;
        var zipPath = Path.ChangeExtension(path, "zip");

        var zip = new ICSharpCode.SharpZipLib.Zip.FastZip();
        // Zips the whole run folder recursively into a sibling "<folder>.zip", with no file
        // filter.
        zip.CreateZip(zipPath, path, true, null);

        // Deleted only after the zip is written; if zipping throws, the folder and its files are
        // kept and the error is traced.
        runDir.Delete(true);
      }
      catch (Exception ex)
      {
        this.lastColor.TraceEvent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}", ex);
      }
      finally
      {
        Utils.DirectoryConverter.ChangeToolbox();
      }
    }

    private void IncreasePackage(Task secondData)
    {
      try
      {
        Utils.DirectoryConverter.BuildQueue("TrimZips");
        var logDir = new DirectoryInfo(Utils.RegistryResolver.JoinVector);
        // Every zip under JoinVector, subfolders included, counts toward the cap; they are sorted
        // oldest first so the oldest are deleted first.
        var zips = logDir.EnumerateFiles("*.zip", SearchOption.AllDirectories).ToList();
        zips.Sort((x, y) =>
                    {
                      if (x.CreationTime < y.CreationTime)
                        return -1;
                      if (x.CreationTime > y.CreationTime)
                        return 1;
                      return 0;
                    });
        // The ProcessUtil.ViewDialog flag chooses the larger cap.
        var maxSize = PRIRORA.UtilsLib.ProcessUtil.ViewDialog ? LargeMaxZipSize : DefaultMaxZipSize;
        // Sizes are taken through NodeEditor.ClearLine, both for the total here and for each zip
        // in the loop.
        var totalSize = Utils.NodeEditor.ClearLine(zips.Sum(x => x.Length));
        if (totalSize > maxSize)
        {
          lastColor.TraceEvent(TraceEventType.Warning, 0, "Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.", totalSize, maxSize);
        }

        var n = 0;
        var deleted = 0;
        // Stops as soon as the total is at or below the cap, or when every zip has been tried.
        // With the values ClearLine returns, a total of 150,000,000 against a cap of 134,217,728
        // with an oldest zip of 20,000,000 leaves 130,000,000 after one delete, and the loop ends.
        for (; totalSize > maxSize && n < zips.Count; n++)
        {
          var length = Utils.NodeEditor.ClearLine(zips[n].Length);
          try
          {
            zips[n].Delete();
            // The length is subtracted only when the delete succeeded, so a locked zip leaves
            // the total as it is and the next zip is tried.
            totalSize -= length;
            deleted++;
          }
          catch (Exception ex)
          {
            lastColor.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.", zips[n].FullName, ex);
          }
        }

        // deleted counts the zips actually deleted.
        if (deleted > 0)
        {
          lastColor.TraceEvent(TraceEventType.Information, 0, "Deleted {0} zip files. Size is now {1} B.", deleted, totalSize);
        }

        // Delete empty directories.
        QuoteQueue(logDir);
      }
      catch (Exception ex)
      {
        lastColor.TraceEvent(TraceEventType.Error, 0, "TrimZips failed with: {0}.", ex);
      }
      finally
      {
        Utils.DirectoryConverter.ChangeToolbox();
      }
    }

    private void QuoteQueue(DirectoryInfo currentDirectory)
    {
      // Recursively trim all the empty directories.
      foreach (var dir in currentDirectory.EnumerateDirectories())
      {
        try
        {
          QuoteQueue(dir);
          // Subfolders are handled first, so a folder emptied by removing its children is itself
          // removed in the same pass. The log folder RegistryResolver.RegisterPartition is never
          // removed, even when empty, and neither is the starting folder, since only its
          // subfolders are enumerated.
          if (!dir.EnumerateFileSystemInfos().Any() && dir.FullName != Utils.RegistryResolver.RegisterPartition)
          {
            // Directory is empty.
            lastColor.TraceEvent(TraceEventType.Information, 0, "Deleting empty directory {0}", dir.FullName);
            dir.Delete();

            // Wait for delete to take effect.
            int n = 5;
            // Refreshes at most five times, 10 ms apart, until the folder no longer shows as
            // present; the loop then ends whether or not the delete has shown up.
            while (dir.Exists && n-- > 0)
            {
              dir.Refresh();
              Thread.Sleep(10);
            }
          }
        }
        catch (Exception ex)
        {
          lastColor.TraceEvent(TraceEventType.Error, 0, "Could not trim directory {0} with: {1}", dir.FullName, ex);
        }
      }
    }

    public void DisposeConnection(string fileNameExt = null)
    {
      // A null suffix adds nothing, so LogName becomes ProcessUtil.ConnectTreeNode alone. This
      // must run before CopyIcon for the first log file to carry the suffix.
      LogName = PRIRORA.UtilsLib.ProcessUtil.ConnectTreeNode + fileNameExt;

      // A failure to create the folder goes to the console rather than to a trace, and the method
      // returns normally.
      if (!Directory.Exists(Utils.RegistryResolver.RegisterPartition))
      {
        try
        {
          Directory.CreateDirectory(Utils.RegistryResolver.RegisterPartition);
        }
        catch (Exception ex)
        {
          Console.WriteLine("SeveritySetter() could not create log directory with: {0}", ex);
        }
      }
    }

    /// <summary>
    /// Prepares the writer to receive trace output via the TraceOutput method.
    /// </summary>
    /// <param name="writer">The writer to receive output.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This is the root exception handler and should be fully robust."), SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "This field is disposed in the SeverityCleanup method.")]
    public void CopyIcon(TermMan.ConditionOptions writer)
    {
      // Sets up tracing once per run: it opens the first log file, makes rootLock write to it,
      // then moves every trace from the early buffer to the console listener.
      this.rootLock = writer;
      lock (this.activeKeywords)
      {
        // The first file is not a continuation, so its name has no "_Cont".
        this.pathInitialized = GenerateWindow(false);
        this.rootLock.ToggleDrive(this.pathInitialized.Writer);
      }

      // OpenPlugin and InsertDialog take pathEnabled again inside this block; Monitor locks are
      // reentrant, so the nested locks on the same thread do not block.
      lock (this.pathEnabled)
      {
        // Remove any early trace listeners.
        OpenPlugin();

        OrderOutline();
      }
    }

    /// <summary>
    /// Adds the listener to the specified trace.
    /// </summary>
    /// <param name="trace">The trace to receive events from the specified listener.</param>
    /// <returns>
    /// A value indicating the success of the operation.
    /// </returns>
    public bool InsertDialog(TraceSource trace)
    {
      // Returns false without registering anything when ProcessUtil.FindDevice is set.
      Utils.DirectoryLayout.CloneServer(trace != null);
      if (PRIRORA.UtilsLib.ProcessUtil.FindDevice)
        return false;

      var result = false;

      try
      {
        lock (this.pathEnabled)
        {
          // Dictionary.Add throws on a name already registered, so a duplicate is traced and false
          // is returned before any listener is attached.
          this.rootCaption.Add(trace.Name, trace);
          if (this.ConsoleListener != null)
            trace.Listeners.Add(this.ConsoleListener);
          // Before OpenPlugin the trace also gets the early buffering listener; after HideBuilder
          // variableList is null and this step is skipped.
          if (this.rootWindow && this.variableList != null)
            trace.Listeners.Add(this.variableList);

          result = true;

          // Pending levels from SET and SETName are applied as soon as the trace is registered.
          this.PrintAddin(trace);
        }
      }
      catch (Exception ex)
      {
        this.lastColor.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", trace.Name, ex);
      }

      return result;
    }

    /// <summary>
    /// Removes the tracing listener from the specified trace.
    /// </summary>
    /// <param name="trace">The tracing source to remove the listener from.</param>
    /// <returns>
    /// A value indicating the success of the operation.
    /// </returns>
    public bool FindOutline(TraceSource trace)
    {
      // Unregisters a trace and detaches it from every listener, including listeners this class
      // did not add.
      Utils.DirectoryLayout.CloneServer(trace != null);
      var result = false;

      try
      {
        lock (this.pathEnabled)
        {
          // Returns false when the name was not registered, yet the listeners are still cleared
          // below.
          result = this.rootCaption.Remove(trace.Name);
          trace.Listeners.Clear();
        }
      }
      catch (Exception ex)
      {
        this.lastColor.TraceEvent(TraceEventType.Error, 0, "Could not remove trace {0} with exception {1}", trace.Name, ex);
      }

      return result;
    }

    /// <summary>
    /// Called when tracing has been prepared to be activated.
    /// </summary>
    private void OrderOutline()
    {
      // Registers this class's own trace source the same way as any other, so its messages get the
      // console listener and pending levels.
      this.InsertDialog(this.lastColor);
    }

    /// <summary>
    /// Replaces the early trace listener with the console listener on all traces.
    /// </summary>
    private void OpenPlugin()
    {
      lock (this.pathEnabled)
      {
        // Clearing the flag first means traces added after this point get the console listener
        // only.
        this.rootWindow = false;

        // ConsoleListener is created only here, so the console commands that use it assume
        // CopyIcon has already run.
        this.ConsoleListener = new ComponentEditor { Name = "Severity" };

        // Every trace registered so far swaps the early buffer listener for the console listener.
        foreach (var trace in rootCaption)
        {
          trace.Value.Listeners.Add(this.ConsoleListener);
          if (this.variableList != null)
            trace.Value.Listeners.Remove(this.variableList);
        }
      }
    }

    /// <summary>
    /// Called when no more tracing is expected. Facilitates freeing file resources and dumping tracing info to the log.
    /// </summary>
    public void HideBuilder()
    {
      try
      {
        string buffered = null;

        lock (this.pathEnabled)
        {
          // Copies everything buffered so far as UTF-8 text; once the references are dropped
          // below, no trace writes to the buffer any more.
          if (this.nextQuery != null)
          {
            // Read into a string, so that the early trace buffer can be released.
            buffered = Encoding.UTF8.GetString(this.nextQuery.ToArray());
          }

          // Remove all references.
          this.variableList = null;
          this.nextQuery = null;
        }

        // The buffered text is written after the lock is released. This needs ConsoleListener,
        // which exists only after CopyIcon; any failure is caught and traced.
        if (buffered != null)
          this.ConsoleListener.Write(buffered);
      }
      catch (Exception ex)
      {
        this.lastColor.TraceEvent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", ex);
      }
    }

    /// <summary>
    /// Processes the options.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="options">The options.</param>
    /// <returns>The success of the operation.</returns>
    private static bool ProcessOptions(string level, out SourceLevels options)
    {
      // Only the first three characters count, so "VERBOSE" and "VER" both give Verbose; matching
      // is case sensitive and callers uppercase the text first.
      if (level.Length > 3)
      {
        level = level.Substring(0, 3);
      }

      var success = true;

      // For example, "information" uppercased is "INFORMATION", cut to "INF", which gives
      // SourceLevels.Information.
      switch (level)
      {
        case "ACT":
          options = SourceLevels.ActivityTracing;
          break;
        case "ALL":
          options = SourceLevels.All;
          break;
        case "CRI":
          options = SourceLevels.Critical;
          break;
        case "ERR":
          options = SourceLevels.Error;
          break;
        case "INF":
          options = SourceLevels.Information;
          break;
        case "OFF":
          options = SourceLevels.Off;
          break;
        case "VER":
          options = SourceLevels.Verbose;
          break;
        case "WAR":
          options = SourceLevels.Warning;
          break;
        // Text shorter than three characters, or any other prefix, lands here: the valid levels
        // are printed and Off is returned with false, so callers change nothing.
        default:
          Console.WriteLine("Unrecognised trace level.");
          OrderClient();
          options = SourceLevels.Off;
          success = false;
          break;
      }

      return success;
    }

    /// <summary>
    /// Shows the level of the traces.
    /// </summary>
    /// <param name="writer">The writer.</param>
    private void DetachDeployment(PRIRORA.CmdInterp.StubLoader writer)
    {
      lock (this.pathEnabled)
      {
        string sourceName;

        // The optional ShowFilter argument keeps only names that contain it, ignoring case.
        var traces = rootCaption.Keys.ToList();
        // Filter out only specific traces.
        if (writer.BuildQueue("ShowFilter", out sourceName) && !string.IsNullOrEmpty(sourceName))
        {
          traces = traces.Where(x => x.ToLower().Contains(sourceName.ToLower())).ToList();
        }

        if (!traces.Any())
        {
          Console.WriteLine("No traces found.");
          return;
        }

        bool options;
        // ListListeners is read only for its value; if it is not supplied the out value is used as
        // it comes back.
        writer.HideSymbol("ListListeners", out options);

        // Names are padded to the longest shown name so the level column lines up.
        var maxLen = traces.Max(x => x.Length);
        foreach (var key in traces.OrderBy(x => x))
        {
          var trace = rootCaption[key];
          // "-> To console" marks traces whose listener list holds the console listener.
          Console.WriteLine("{0} Level {1} {2}", key.PadRight(maxLen), trace.Switch.Level, (trace.Listeners.Contains(ConsoleListener) ? "-> To console" : ""));
          if (options)
          {
            // List the listeners.
            foreach (TraceListener listener in trace.Listeners)
            {
              Console.WriteLine(" {0} {1}", listener, listener.Name);
            }

            Console.WriteLine();
          }
        }
      }
    }

    /// <summary>
    /// Prints the trace options to the console.
    /// </summary>
    private static void OrderClient()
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

    private bool RemoveBookmark(out string account, out SourceLevels level, out bool options)
    {
      // Reads two arguments: the trace name, lowercased to match the lowercased comparisons and
      // pending keys, and the level text, uppercased for ProcessOptions.
      account = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ProcessMemory().ToLower();
      var levelText = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ProcessMemory().ToUpper();

      // Default is to add the trace.
      options = true;
      // The console flag defaults to true; it is read from the optional third argument only when
      // IncreaseReference returns false.
      if (!PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.IncreaseReference())
      {
        options = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.JoinVector();
      }

      // Name and flag are set even when the level is invalid; callers act only on a true result.
      if (ProcessOptions(levelText, out level))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Sets the options for the specified trace.
    /// </summary>
    private void JoinControl()
    {
      string name;

      SourceLevels level;
      bool options;
      if (this.RemoveBookmark(out name, out level, out options))
      {
        lock (this.pathEnabled)
        {
          // Matches the whole name, ignoring case; FirstOrDefault on a dictionary returns a
          // default pair with a null Key when nothing matches.
          var existingTrace = rootCaption.FirstOrDefault(x => x.Key.ToLower().Equals(name));

          if (existingTrace.Key != null)
          {
            var trace = existingTrace.Value;

            if (options && !trace.Listeners.Contains(this.ConsoleListener))
            {
              trace.Listeners.Add(this.ConsoleListener);
            }

            trace.Switch.Level = level;

            Console.WriteLine(string.Format("Set {0} to {1}{2}", trace.Name, level, (options ? " and added console listener" : "")));
          }
          else
          {
            Console.WriteLine(string.Format("Trace not found in the list of {0} traces. Level will be applied if trace is added later.", this.rootCaption.Count));
            lock (this.firstId)
            {
              // Keyed by the lowercased name, which PrintAddin compares against each new trace's
              // lowercased name. A level is remembered only when no registered trace matched.
              this.firstId[name] = level;
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the options for all traces which contain a certain name.
    /// </summary>
    private void TestClient()
    {
      string name;

      SourceLevels level;
      bool options;
      if (this.RemoveBookmark(out name, out level, out options))
      {
        // The fragment is stored every time, so traces added later whose names contain it get this
        // level too.
        lock (this.categoryCount)
        {
          this.categoryCount[name] = level;
        }

        lock (this.pathEnabled)
        {
          var found = false;

          // Changes every registered trace whose lowercased name contains the fragment, so "net"
          // matches both "Network" and "Internet".
          foreach (var trace in rootCaption.Where(x => x.Key.ToLower().Contains(name)))
          {
            if (options && !trace.Value.Listeners.Contains(this.ConsoleListener))
            {
              trace.Value.Listeners.Add(this.ConsoleListener);
            }

            trace.Value.Switch.Level = level;
            found = true;

            Console.WriteLine(string.Format("Set {0} to {1}{2}", trace.Value.Name, level, (options ? " and added console listener" : "")));
          }

          if (!found)
          {
            Console.WriteLine(string.Format("No matching traces found in the list of {0} traces. Level will be applied if traces are added later.", this.rootCaption.Count));
          }
        }
      }
    }

    /// <summary>
    /// Sets the trace level of the specified trace if names have been set up for it.
    /// </summary>
    /// <param name="symName">The symName.</param>
    private void PrintAddin(TraceSource symName)
    {
      // Fragment levels are applied first and exact-name levels last, so an exact entry overrides
      // a fragment. If several fragments match, the last one in dictionary order wins.
      lock (this.categoryCount)
      {
        foreach (var name in this.categoryCount)
        {
          if (symName.Name.ToLower().Contains(name.Key))
          {
            symName.Switch.Level = name.Value;
          }
        }
      }

      // Example: SETName net Warning and SET network Verbose, then a trace named "Network" is
      // added; it first gets Warning, then Verbose.
      lock (this.firstId)
      {
        foreach (var name in this.firstId)
        {
          if (symName.Name.ToLower().Equals(name.Key))
          {
            symName.Switch.Level = name.Value;
          }
        }
      }
    }

    /// <summary>
    /// Sets the options for all traces.
    /// </summary>
    private void ConnectDirectory()
    {
      // Arguments are the level text and an optional console flag, read the same way as in
      // RemoveBookmark.
      var levelText = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ProcessMemory().ToUpper();

      // Default is to add the trace.
      var options = true;
      if (!PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.IncreaseReference())
      {
        options = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.JoinVector();
      }

      SourceLevels level;
      if (!ProcessOptions(levelText, out level))
      {
        return;
      }

      lock (this.pathEnabled)
      {
        // Only traces registered now are changed; unlike SETName, nothing is stored for traces
        // added later.
        foreach (var trace in this.rootCaption.Values)
        {
          if (options && !trace.Listeners.Contains(this.ConsoleListener))
          {
            trace.Listeners.Add(this.ConsoleListener);
          }

          trace.Switch.Level = level;
        }
      }

      Console.WriteLine("Set all traces to {0}{1}", level, options ? " and added console listener" : string.Empty);
    }

    /// <summary>
    /// Sets the trace option and console trace listener level.
    /// </summary>
    private void EnableConfig()
    {
      SourceLevels level;
      if (!ProcessOptions(PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ProcessMemory().ToUpper(), out level))
      {
        return;
      }

      // The filter works on the console listener itself, so an event reaches the console only if
      // both the trace's switch and this filter let it through.
      this.ConsoleListener.Filter = new EventTypeFilter(level);
      Console.WriteLine("Set console trace listener to {0}", level);
    }

    /// <summary>
    /// Reports the level of the console trace listener.
    /// </summary>
    private void IncreaseSymbol()
    {
      EventTypeFilter filter;
      // Reports "not found" when there is no console listener yet or when its filter is not an
      // EventTypeFilter.
      if ((filter = this.ConsoleListener?.Filter as EventTypeFilter) != null)
      {
        Console.WriteLine("Console trace listener Level {0}", filter.EventType);
      }
      else
      {
        Console.WriteLine("Console trace listener not found");
      }
    }

    /// <summary>
    /// Adds the console listener to the specified trace.
    /// </summary>
    private void ReplaceDialog()
    {
      var secondData = new { name = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ProcessMemory().ToLower() };

      lock (this.pathEnabled)
      {
        var trace = rootCaption.FirstOrDefault(x => x.Key.ToLower().Equals(secondData.name));

        if (trace.Key != null)
        {
          var item = trace.Value;

          // The listener is added only once, so repeating the command does not duplicate console
          // output.
          if (!item.Listeners.Contains(this.ConsoleListener))
          {
            item.Listeners.Add(this.ConsoleListener);
          }

          Console.WriteLine("Added console trace listener to {0}", item.Name);
        }
        else
        {
          Console.WriteLine("Trace not found");
        }
      }
    }

    /// <summary>
    /// Removes the console listener from the specified or all traces.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Collections.Generic.ICollection`1.Remove(!0)", Justification = "Removing from traces blindly, also would throw exception if nothing removed."), SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Linq.Enumerable", Justification = "Why complain, if it works."), SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Linq.Enumerable.Where``1(System.Collections.Generic.IEnumerable{``0},System.Func{``0,System.Boolean})", Justification = "Why complain, if it works.")]
    private void QuoteResource()
    {
      lock (this.pathEnabled)
      {
        // When IncreaseReference returns true, no trace name is read and the console listener is
        // removed from every trace that has it.
        if (PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.IncreaseReference())
        {
          // Remove from all.
          foreach (var key in this.rootCaption.Keys.Where(this.TestGroup))
          {
            rootCaption[key].Listeners.Remove(this.ConsoleListener);
          }

          Console.WriteLine("Removed console trace listener from all traces");
        }
        else
        {
          // Remove from specified.
          var secondData = new { name = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.AddinEventArgs>.Instance.ProcessMemory().ToLower() };

          // Otherwise the next argument names one trace, matched whole and without regard to case.
          var trace = rootCaption.FirstOrDefault(x => x.Key.ToLower().Equals(secondData.name));

          if (trace.Key != null)
          {
            var item = trace.Value;

            if (item.Listeners.Contains(this.ConsoleListener))
            {
              item.Listeners.Remove(this.ConsoleListener);
            }

            Console.WriteLine("Removed console trace listener from " + item.Name);
          }
          else
          {
            Console.WriteLine("Trace not found");
          }
        }
      }
    }

    /// <summary>
    /// Tests the group.
    /// </summary>
    /// <param name="trace">The trace.</param>
    /// <returns>A value indicating the success of the operation.</returns>
    private bool TestGroup(string trace)
    {
      // Used as the filter for UNListen on all traces; it is called only with keys taken from
      // rootCaption, so the lookup finds the entry.
      return this.rootCaption[trace].Listeners.Contains(this.ConsoleListener);
    }
  }
}
