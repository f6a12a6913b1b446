namespace PRIRORA.Severity
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Runtime.Serialization;
  using System.Security.AccessControl;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;

  using PRIRORA.CmdInterp;

  using ICSharpCode.SharpZipLib.Zip;

  using Microsoft.Win32.SafeHandles;

  using PRIRORA.Severity;
  using PRIRORA.UtilsLib;

  using Utils;

  /// <summary>
  /// This class manages the trace log file. It opens a file (based on the build hash, a
  /// time-date stamp and the process). It also manages which trace sources forward their
  /// output to the debug console.
  /// </summary>
  public class FileManager : Singleton<FileManager>
  {
    /// <summary>
    /// The normal maximum size of the zip archives
    /// </summary>
    private const long normalArchiveSize = 1024 * 1024 * 128;   // 1 * 128 MB

    /// <summary>
    /// The maximum size of the zip archives when deleting them is to be avoided
    /// </summary>
    private const long largeArchiveSize = 1024 * 1024 * 1024; // 1 * 1 GB

    /// <summary>
    /// The name of the settings file
    /// </summary>
#pragma warning disable CA1707
    private const string settingsName = "SeveritySettings";
#pragma warning restore CA1707

    /// <summary>
    /// The Win32 sharing violation error code
    /// </summary>
    private const int errorSharingViolation = 32;

    /// <summary>
    /// The trace of this manager
    /// </summary>
    private readonly SeverityTraceSource managerTrace = new SeverityTraceSource("SeveritySetter", SourceLevels.Warning, false);

    /// <summary>
    /// The lock object
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// The known trace sources by name
    /// </summary>
    private readonly Dictionary<string, TraceSource> traceSources = new Dictionary<string, TraceSource>();

    /// <summary>
    /// The console trace listener
    /// </summary>
    private ConsoleTraceListener consoleTraceListener;

    /// <summary>
    /// The log
    /// </summary>
    private OutlineFactory log;

    /// <summary>
    /// The early trace data
    /// </summary>
    private MemoryStream earlyTraceStream;

    /// <summary>
    /// The early trace listener
    /// </summary>
    private ConditionInfo earlyTraceListener;

    /// <summary>
    /// Whether the early trace listener is attached to new traces
    /// </summary>
    private bool useEarlyTrace = true;

    /// <summary>
    /// The settings
    /// </summary>
    private SeveritySetterSettings settings = new SeveritySetterSettings();

    /// <summary>
    /// The settings file
    /// </summary>
    private static string settingsFile;

    /// <summary>
    /// The build hash
    /// </summary>
    private static string buildHash = ProcessUtil.DetachPane;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileManager"/> class.
    /// </summary>
    public FileManager()
    {
      // First data available for trace is now
      this.earlyTraceListener = new ConditionInfo(this.earlyTraceStream = new MemoryStream());

      // Add a command to set a trace level
      var trace = new DatabaseProvider("TRACE", "Control tracing from various subsystems");

      DatabaseProvider show = trace;
      {
        show.ChangeAssembly(
          new ProjectHelper(
            "SHOW",
            "[t/f] Show level of TraceSources [and list listeners].",
            this.ShowTraces,
            new TextFileInvoker("ShowFilter", "Only TraceSources containing the provided string will be displayed.")));
        trace.ChangeAssembly(new ProjectHelper("SET", "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].", this.SetTrace));
        trace.ChangeAssembly(new ProjectHelper("SETName", "<name> <level> Set level of all traces which contain <name>", this.SetTracesByName));
        trace.ChangeAssembly(new ProjectHelper("SETALL", "<level> Set level for all the traces (and add console trace listener).", this.SetAllTraces));
        trace.ChangeAssembly(new ProjectHelper("CONSET", "<level> Set the level of the console trace listener itself.", this.SetConsoleLevel));
        trace.ChangeAssembly(new ProjectHelper("LISTEN", "<trace> Add console trace listener to specified trace.", this.Listen));
        trace.ChangeAssembly(new ProjectHelper("UNLISTEN", "[trace] Remove console trace listener [from specified trace only].", this.Unlisten));
        trace.ChangeAssembly(new ProjectHelper("STOP", "Stop all traces which are marked as not for console on development systems", this.StopTraces));
        trace.ChangeAssembly(new ProjectHelper("START", "Start all traces which are marked as not for console on development systems", this.StartTraces));
        ResourceList.Instance.OrderMenu(trace);
      }
    }

    /// <summary>
    /// Gets or sets the build hash.
    /// </summary>
    /// <value>The build hash.</value>
    public static string BuildBitmap
    {
      get
      {
        return buildHash;
      }

      set
      {
        buildHash = value;
      }
    }

    /// <summary>
    /// Gets the console trace listener.
    /// </summary>
    /// <value>The console trace listener.</value>
    private ConsoleTraceListener ConsoleListener
    {
      get
      {
        return this.consoleTraceListener;
      }
    }

    /// <summary>
    /// Gets the log.
    /// </summary>
    /// <value>The log.</value>
    public OutlineFactory NavigateFile
    {
      get
      {
        var log = this.log;
        if (log == null)
        {
          // The file is opened lazily, on first use, under the lock and checked again there, so
          // two first readers open only one file. The name combines the build hash, the local
          // start time to the second, and the process value, for example
          // "hash_2000_01_02_03_04_05_name.log". OrderDrive clears the field so the next access
          // starts a new file.
          lock (this.syncRoot)
          {
            log = this.log;
            if (log == null)
            {
              log = this.log =
                new OutlineFactory(Path.Combine(MenuItemSet.PublishVector, $"{BuildBitmap}_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}_{ProcessUtil.ToggleDevice}.log"));
            }
          }
        }

        return log;
      }
    }

    /// <summary>
    /// Resets the log.
    /// </summary>
    public void OrderDrive()
    {
      try
      {
        var log = this.log;
        if (log != null)
        {
          // The field is cleared before closing, so a failing Close still lets the next access
          // create a new log.
          this.log = null;
          log.Close();
          log.Dispose();
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", ex);
      }
    }

    /// <summary>
    /// Loads the settings from the settings file.
    /// </summary>
    /// <returns>An instance of  <see cref="SeveritySetterSettings"/> class.</returns>
    private SeveritySetterSettings LoadSettings()
    {
      SeveritySetterSettings settings = new SeveritySetterSettings();

      try
      {
        if (File.Exists(settingsFile))
        {
          using (Stream stream = File.Open(settingsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
          {
            DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(SeveritySetterSettings));
            settings = (SeveritySetterSettings)dataContractSerializer.ReadObject(stream);
          }
        }
      }
      catch (Exception exception)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", exception);
      }

      return settings;
    }

    /// <summary>
    /// Saves the settings.
    /// </summary>
    private void SaveSettings()
    {
      try
      {
        // The settings directory is prepared before writing. FileMode.Create truncates any
        // existing settings file.
        MenuItemSet.JoinConnection(MenuItemSet.AttachFunction);
        lock (this.settings)
        {
          using (Stream stream = File.Open(settingsFile, FileMode.Create, FileAccess.Write, FileShare.None))
          {
            DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(SeveritySetterSettings));

            dataContractSerializer.WriteObject(stream, this.settings);
          }
        }
      }
      catch (Exception exception)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", exception);
      }
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "This handle is closed after use")]
    [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern SafeFileHandle CreateFile(string fileName, FileSystemRights desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, FileOptions flagsAndAttributes, IntPtr templateFile);

    private static bool IsFileLocked(string fileName)
    {
      bool result = false;
      // Opening the file for Modify access while allowing others only to write fails with a
      // sharing violation when another handle holds it open. Only that error counts as locked; any
      // other failure, such as a missing file or denied access, returns false and leaves the move
      // to fail and be logged.
      SafeFileHandle safeFileHandle = CreateFile(fileName, FileSystemRights.Modify, FileShare.Write, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero);
      if (safeFileHandle.IsInvalid && Marshal.GetLastWin32Error() == errorSharingViolation)
      {
        result = true;
      }

      // The handle is closed whether or not it is valid, so a successful probe never keeps the
      // file open during the move that follows.
      safeFileHandle.Close();
      return result;
    }

    /// <summary>
    /// Handles moving off mini dumps and log files to archive directory.
    /// </summary>
    public void ExitView()
    {
      try
      {
        // The mutex is named, so it is shared by every process on the machine. Only one process
        // archives at a time, and the others skip archiving rather than wait.
        using (Mutex mutex = new Mutex(false, "Fabrikam Archive Logs"))
        {
          bool hasHandle = false;
          try
          {
            try
            {
              // A zero timeout means this call never blocks. When another process holds the mutex,
              // this process does no archiving at all.
              hasHandle = mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
              // The mutex was abandoned in another process, it still gets acquired
              hasHandle = true;
            }

            // If we have the mutex we can archive logs in this process
            if (hasHandle)
            {
              this.ArchiveLogFiles();
              this.ArchiveMiniDumps();
            }

            // If another process has the mutex we'll leave the logs archiving to that process
          }
          finally
          {
            // The mutex is released only when it was acquired, since releasing a mutex that is not
            // owned throws.
            if (hasHandle)
            {
              mutex.ReleaseMutex();
            }
          }
        }
      }
      catch (Exception exception)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", exception);
      }
    }

    /// <summary>
    /// Moves the log files of each process into archive directories.
    /// </summary>
    private void ArchiveLogFiles()
    {
      DirectoryInfo logDirectory = new DirectoryInfo(MenuItemSet.PublishVector);

      foreach (var processName in ProcessUtil.RegisterMenu)
      {
        // Look for log files in the log directory
        List<FileInfo> logFiles = logDirectory.EnumerateFiles($"*{processName}.log").ToList();
        if (logFiles.Any())
        {
          // Order them by creation time (even though we expect this to be pre-ordered by creation timestamp)
          logFiles.Sort(CompareLogCreation);

          // Get the time and date of the earliest log file that is not in use, so a log left in
          // place does not give a later pass the same directory name
          FileInfo earliestFree = logFiles.FirstOrDefault(f => !IsFileLocked(f.FullName)) ?? logFiles[0];
          DateTime earliest = earliestFree.CreationTime;

          // Create a sub-directory with this time and date to move the logs to
          DirectoryInfo archiveDirectory =
            Directory.CreateDirectory(Path.Combine(MenuItemSet.BatchBuildPartition, $"Run_{earliest:yyyy_MM_dd_HH_mm_ss}_{processName}"));

          bool movedAny = false;

          // Loop through all the identified log files
          foreach (FileInfo logFile in logFiles)
          {
            try
            {
              // Check the log file is not still open from a previous application run
              var isOpen = IsFileLocked(logFile.FullName);

              if (!isOpen)
              {
                // If it is not, move it to the archive directory
                logFile.MoveTo(Path.Combine(archiveDirectory.FullName, logFile.Name));
                movedAny = true;
              }
              else
              {
                this.managerTrace.TraceEvent(TraceEventType.Information, 0, "Not archiving log file {0}. File is in use.", logFile.FullName);
              }
            }
            catch (Exception ex)
            {
              this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Cannot archive log file {0} with: {1}", logFile.FullName, ex);
            }
          }

          // If anything was moved, zip up the directory - this also reduces disk usage
          if (movedAny)
          {
            // Zipping and trimming run on a background task so the caller is not held up. TrimZips
            // runs after ArchiveDirectory whatever its outcome, because the continuation is not
            // restricted to success.
            Task.Factory.StartNew(this.ArchiveDirectory, archiveDirectory).ContinueWith(this.TrimZips);
          }
        }
      }
    }

    private void ArchiveMiniDumps()
    {
      DirectoryInfo minidumpDirectory = new DirectoryInfo(MenuItemSet.PublishVector);

      // Check to see if there are any minidumps
      List<FileInfo> minidumpFiles = minidumpDirectory.EnumerateFiles("*.dmp").ToList();

      if (minidumpFiles.Any())
      {
        // Move them off into a suitable directory
        minidumpFiles.Sort(CompareDumpCreation);
        DateTime earliest = minidumpFiles[0].CreationTime;
        DirectoryInfo archiveDirectory = Directory.CreateDirectory(Path.Combine(MenuItemSet.BatchBuildPartition, $"MiniDumps_{earliest:yyyy_MM_dd_HH_mm_ss}"));

        bool movedAny = false;

        foreach (FileInfo minidumpFile in minidumpFiles)
        {
          try
          {
            // Check the file is not still open from a previous application run
            var isOpen = IsFileLocked(minidumpFile.FullName);

            if (!isOpen)
            {
              minidumpFile.MoveTo(Path.Combine(archiveDirectory.FullName, minidumpFile.Name));
              movedAny = true;
            }
            else
            {
              this.managerTrace.TraceEvent(TraceEventType.Information, 0, "Not archiving mini-dump file {0}. File is in use.", minidumpFile.FullName);
            }
          }
          catch (Exception ex)
          {
            this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Cannot archive mini-dump file {0} with: {1}", minidumpFile.FullName, ex);
          }
        }

        // If anything was moved, zip up the directory - this also reduces disk usage
        if (movedAny)
        {
          Task.Factory.StartNew(this.ArchiveDirectory, archiveDirectory).ContinueWith(this.TrimZips);
        }
      }
    }

    private void ArchiveDirectory(object directory)
    {
      try
      {
        DatabaseFactory.ProcessTeltanex("ArchiveDirectory");
        DirectoryInfo archiveDirectory = (DirectoryInfo)directory;
        string directoryToZip = archiveDirectory.FullName;
        // The zip is created next to the directory with the same name, for example "Run_x_y"
        // becomes "Run_x_y.zip". This is why TrimZips finds it in the archive root.
        string zipFileToCreate = Path.ChangeExtension(directoryToZip, "zip");
        try
        {
          FastZip zipItUp = new FastZip();
          zipItUp.CreateZip(zipFileToCreate, directoryToZip, true, null);
        }
        catch (Exception ex)
        {
          this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Cannot zip directory {0} with: {1}.", directoryToZip, ex);
          return;
        }

        try
        {
          // The directory is deleted only after zipping succeeded, so the moved files are kept
          // otherwise.
          archiveDirectory.Delete(true);
        }
        catch (Exception ex)
        {
          this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0} with: {1}.", directoryToZip, ex);
        }
      }
      catch (Exception exception)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}.", exception);
      }
      finally
      {
        DatabaseFactory.RegisterMenu();
      }
    }

    private void TrimZips(Task previousTask)
    {
      try
      {
        DatabaseFactory.ProcessTeltanex("TrimZips");

        // Check to see if there are more zips in the archive than is optimal
        DirectoryInfo archiveDirectory = new DirectoryInfo(MenuItemSet.BatchBuildPartition);

        // Get the zip files, oldest first
        List<FileInfo> zipFiles = archiveDirectory.EnumerateFiles("*.zip").ToList();

        zipFiles.Sort(CompareZipCreation);

        // What is our max size? 128Mb or 1Gb if we're paranoid about deleting zips
        long maximum = ProcessUtil.SelectPartition ? largeArchiveSize : normalArchiveSize;

        // Account for file system overhead by increasing the file sizes by 5%
        long totalSize = (long)(zipFiles.Sum(GetFileLength) * 1.05);

        if (totalSize > maximum)
        {
          this.managerTrace.TraceEvent(TraceEventType.Information, 0, "Zip files have exceeded maximum size ({0} vs {1}). Trimming zips.", totalSize, maximum);
        }

        int deleted = 0;
        // Files are deleted oldest first, because the list is sorted by creation time, until the
        // estimate is under the limit or every zip is gone. The zip that was just created can be
        // deleted too.
        while (totalSize > maximum && deleted < zipFiles.Count)
        {
          try
          {
            // Each file is reduced by the same 5% factor used for the total, so the running
            // estimate stays consistent.
            var fileSize = (long)(zipFiles[deleted].Length * 1.05);
            zipFiles[deleted].Delete();
            totalSize -= fileSize;
            deleted++;
          }
          catch (Exception ex)
          {
            // The file that could not be deleted is dropped from the list, so later files are
            // still tried.
            this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.", zipFiles[deleted].FullName, ex);
            zipFiles.RemoveAt(deleted);
          }
        }

        if (deleted > 0)
        {
          this.managerTrace.TraceEvent(TraceEventType.Information, 0, "Deleted {0} zip files. Size is now {1}.", deleted, totalSize);
        }
      }
      catch (Exception exception)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "TrimZips failed with: {0}.", exception);
      }
      finally
      {
        DatabaseFactory.RegisterMenu();
      }
    }

    /// <summary>
    /// Loads the settings of this process and makes sure the log directory exists.
    /// </summary>
    public void CleanView()
    {
      // Load the settings file for these settings
      settingsFile = Path.Combine(MenuItemSet.AttachFunction, ProcessUtil.DetachPane + settingsName + ".cfg");
      // If the file is missing or unreadable, LoadSettings returns defaults, so START does not
      // persist until it is saved again.
      this.settings = this.LoadSettings();

      if (!Directory.Exists(MenuItemSet.PublishVector))
      {
        try
        {
          Directory.CreateDirectory(MenuItemSet.PublishVector);
        }
        catch (Exception exception)
        {
          Console.WriteLine("SeveritySetter() could not create log directory with: {0}", exception);
        }
      }
    }

    /// <summary>
    /// Attaches the console listener to all traces.
    /// </summary>
    public void DeleteMenu()
    {
      lock (this.syncRoot)
      {
        // Attach the console listener to the known traces
        this.AttachConsoleListener();

        // Register the trace of this manager
        this.AddOwnTrace();
      }

      ViewConverter.OrderStore();
    }

    /// <summary>
    /// Registers a trace source and attaches the known listeners to it.
    /// </summary>
    /// <param name="traceSource">The trace source.</param>
    /// <returns>Returns true if the call is successful.</returns>
    public bool ViewTemplate(TraceSource traceSource)
    {
      if (ProcessUtil.ProcessFile)
      {
        return false;
      }

      // Start all traces marked as not for console, if running on a development system
      bool startNotForConsole = false;

      // The settings have their own lock, so don't take them under the manager lock
      // (UI deadlock when console commands are configuring trace output)
      if (this.settings != null)
      {
        lock (this.settings)
        {
          startNotForConsole = this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems;
        }
      }

      bool added = false;
      try
      {
        lock (this.syncRoot)
        {
          // Keep track of all trace sources
          this.traceSources.Add(traceSource.Name, traceSource);

          // Add the console logger if there is one
          if (this.ConsoleListener != null)
          {
            // On development systems a source flagged as not for the console stays off the console
            // unless the START setting is saved, or a later LISTEN or SET command adds it.
            if (!(traceSource is SeverityTraceSource severityTraceSource &&
                  severityTraceSource.NotToConsoleOnDevsSystems &&
                  ProcessUtil.UncheckDatabase &&
                  !startNotForConsole))
            {
              traceSource.Listeners.Add(this.ConsoleListener);
            }
          }

          // Attach the early trace listener while it is in use
          if (this.useEarlyTrace && this.earlyTraceListener != null)
          {
            traceSource.Listeners.Add(this.earlyTraceListener);
          }

          added = true;
        }
      }
      catch (Exception exception)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", traceSource.Name, exception);
      }

      return added;
    }

    /// <summary>
    /// Registers the trace of this manager.
    /// </summary>
    private void AddOwnTrace()
    {
      this.ViewTemplate(this.managerTrace);
    }

    /// <summary>
    /// Creates the console listener, attaches it to all known traces and
    /// detaches the early trace listener from them.
    /// </summary>
    private void AttachConsoleListener()
    {
      lock (this.syncRoot)
      {
        // Clearing this flag under the same lock as registration means no source registered later
        // can get the early listener after it has been removed from the others.
        this.useEarlyTrace = false;
        this.consoleTraceListener = new ResourceLayout() { Name = "Severity" };
        foreach (var trace in this.traceSources)
        {
          trace.Value.Listeners.Add(this.consoleTraceListener);

          // Remove the early trace listener now
          if (this.earlyTraceListener != null)
          {
            // This only detaches the early listener. The buffered text stays in the stream until
            // FindMethod reads it.
            trace.Value.Listeners.Remove(this.earlyTraceListener);
          }
        }
      }
    }

    /// <summary>
    /// Dumps the early trace.
    /// </summary>
    public void FindMethod()
    {
      try
      {
        string earlyTrace = null;
        lock (this.syncRoot)
        {
          // The buffer is read only once. Both fields are set to null, so a second call writes
          // nothing.
          if (this.earlyTraceStream != null)
          {
            earlyTrace =
              Encoding.UTF8.GetString(this.earlyTraceStream.ToArray());
          }

          // No longer attached so release resources
          this.earlyTraceListener = null;
          this.earlyTraceStream = null;
        }

        // Release the lock to send output to the console, as this could
        // be slow
        if (earlyTrace != null)
        {
          // This needs the console listener, so AttachConsoleListener, through DeleteMenu, has to
          // run first. Otherwise the exception is caught and logged, and the early text is
          // dropped.
          this.ConsoleListener.Write(earlyTrace);
        }
      }
      catch (Exception ex)
      {
        this.managerTrace.TraceEvent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", ex);
      }
    }

    private void SetNotForConsoleTraces(bool start)
    {
      lock (this.syncRoot)
      {
        // The flag is set and saved once, whether or not any source is flagged. SaveSettings
        // takes the settings lock inside syncRoot.
        this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = start;
        foreach (KeyValuePair<string, TraceSource> entry in this.traceSources)
        {
          if (entry.Value is SeverityTraceSource severityTraceSource && severityTraceSource.NotToConsoleOnDevsSystems)
          {
            if (start)
            {
              this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
              // The Contains check stops the console listener from being added twice.
              if (!severityTraceSource.Listeners.Contains(this.ConsoleListener))
              {
                severityTraceSource.Listeners.Add(this.ConsoleListener);
              }
            }
            else
            {
              this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
              severityTraceSource.Listeners.Remove(this.ConsoleListener);
            }
          }
        }

        this.SaveSettings();
      }
    }

    private void StopTraces()
    {
      this.SetNotForConsoleTraces(false);
    }

    private void StartTraces()
    {
      this.SetNotForConsoleTraces(true);
    }

    /// <summary>
    /// Adds the console trace listener to the specified trace.
    /// </summary>
    private void Listen()
    {
      string traceName = ResourceList.Instance.ReplaceAddin();

      lock (this.syncRoot)
      {
        if (this.traceSources.ContainsKey(traceName))
        {
          TraceSource traceSource = this.traceSources[traceName];

          // The Contains check stops the console listener from being added twice, which would
          // print every message twice.
          if (!traceSource.Listeners.Contains(this.ConsoleListener))
          {
            traceSource.Listeners.Add(this.ConsoleListener);
          }
        }
        else
        {
          Console.WriteLine("Trace \"{0}\" not found", traceName);
        }
      }
    }

    /// <summary>
    /// Removes the console trace listener leaving the trace unmodified.
    /// </summary>
    private void Unlisten()
    {
      lock (this.syncRoot)
      {
        if (ResourceList.Instance.FormatCondition())
        {
          // The keys are filtered first and removal happens afterwards. Only the listener
          // collections change, never the dictionary, so enumerating its keys stays valid.
          foreach (string trace in this.traceSources.Keys.Where(this.HasConsoleListener))
          {
            this.traceSources[trace].Listeners.Remove(this.ConsoleListener);
          }
        }
        else
        {
          string traceName = ResourceList.Instance.ReplaceAddin();

          if (this.traceSources.ContainsKey(traceName))
          {
            var traceSource = this.traceSources[traceName];
            if (traceSource.Listeners.Contains(this.ConsoleListener))
            {
              traceSource.Listeners.Remove(this.ConsoleListener);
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
    /// Parses a trace level from its first three letters.
    /// </summary>
    /// <param name="text">The level text in upper case.</param>
    /// <param name="level">The parsed level.</param>
    /// <returns>True if the text is a valid trace level.</returns>
    private static bool TryParseLevel(string text, out SourceLevels level)
    {
      // Only the first three letters matter, so "WARNING", "WAR" and "WARxyz" all give Warning.
      // Callers pass upper case because the cases match upper case only.
      if (text.Length > 3)
      {
        text = text.Substring(0, 3);
      }

      bool valid = true;

      // The out value is Off on failure, and callers must check the return before using it.
      level = SourceLevels.Off;
      string prefix = text;
      switch (prefix)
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
          Console.WriteLine("Unrecognised trace level. Valid levels are:");
          Console.WriteLine("ACTivityTracing");
          Console.WriteLine("ALL");
          Console.WriteLine("CRItical");
          Console.WriteLine("ERRor");
          Console.WriteLine("INFormation");
          Console.WriteLine("OFF");
          Console.WriteLine("VERbose");
          Console.WriteLine("WARning");
          valid = false;
          break;
      }

      return valid;
    }

    /// <summary>
    /// Call back from command line system. Set level of specified trace.
    /// </summary>
    private void SetTrace()
    {
      string traceName = ResourceList.Instance.ReplaceAddin();
      string levelText = ResourceList.Instance.ReplaceAddin().ToUpper();
      bool addConsole = true;
      // The third argument is optional. When it is absent the console listener is added by
      // default.
      if (!ResourceList.Instance.FormatCondition())
      {
        addConsole = ResourceList.Instance.JoinConnection();
      }

      lock (this.syncRoot)
      {
        if (this.traceSources.ContainsKey(traceName))
        {
          TraceSource traceSource = this.traceSources[traceName];

          if (addConsole && !traceSource.Listeners.Contains(this.ConsoleListener))
          {
            traceSource.Listeners.Add(this.ConsoleListener);
          }

          // The listener is added before the level is parsed, so an invalid level still routes the
          // trace to the console and leaves its level unchanged.
          if (TryParseLevel(levelText, out SourceLevels level))
          {
            traceSource.Switch.Level = level;
          }
        }
        else
        {
          Console.WriteLine("Trace \"{0}\" not found", traceName);
        }
      }
    }

    /// <summary>
    /// Call back from command line system. Set level of matching traces.
    /// </summary>
    private void SetTracesByName()
    {
      string namePart = ResourceList.Instance.ReplaceAddin();
      string levelText = ResourceList.Instance.ReplaceAddin().ToUpper();

      // The level is parsed once, before the loop, so an invalid level changes nothing and the
      // valid-level list prints only once.
      if (!TryParseLevel(levelText, out SourceLevels level))
      {
        return;
      }

      lock (this.syncRoot)
      {
        foreach (KeyValuePair<string, TraceSource> entry in this.traceSources)
        {
          // The match is ordinal and case sensitive, unlike the SHOW filter, which ignores case.
          if (entry.Key.Contains(namePart))
          {
            // Add the console listener and set the level
            Console.WriteLine("Set level for \"{0}\" to \"{1}\"", entry.Key, levelText);
            if (!entry.Value.Listeners.Contains(this.ConsoleListener))
            {
              entry.Value.Listeners.Add(this.ConsoleListener);
            }

            entry.Value.Switch.Level = level;
          }
        }
      }
    }

    /// <summary>
    /// Call back from command line system. Set trace level of all traces.
    /// </summary>
    private void SetAllTraces()
    {
      string levelText = ResourceList.Instance.ReplaceAddin().ToUpper();

      // The level is parsed once before any source is touched, so an invalid level prints the
      // valid-level list once and adds no listener.
      if (!TryParseLevel(levelText, out SourceLevels level))
      {
        return;
      }

      lock (this.syncRoot)
      {
        foreach (var traceSource in this.traceSources.Values)
        {
          if (!traceSource.Listeners.Contains(this.ConsoleListener))
          {
            traceSource.Listeners.Add(this.ConsoleListener);
          }

          traceSource.Switch.Level = level;
        }
      }
    }

    /// <summary>
    /// Call back from command line system. Set trace level of console listener.
    /// </summary>
    private void SetConsoleLevel()
    {
      string levelText = ResourceList.Instance.ReplaceAddin().ToUpper();

      if (TryParseLevel(levelText, out SourceLevels level))
      {
        // EventTypeFilter limits what the console shows across all sources, independent of each
        // source's own switch level.
        this.ConsoleListener.Filter = new EventTypeFilter(level);
      }
    }

    /// <summary>
    /// Call back from command line system. Show trace levels.
    /// </summary>
    /// <param name="arguments">The command arguments.</param>
    private void ShowTraces(StreamStack arguments)
    {
      bool showListeners = false;
      if (!ResourceList.Instance.FormatCondition())
      {
        showListeners = ResourceList.Instance.JoinConnection();
      }

      lock (this.syncRoot)
      {
        FileManager.NameFilter nameFilter = new FileManager.NameFilter();

        List<string> names = this.traceSources.Keys.ToList();

        // A filter that is missing or empty shows all sources. Matching ignores case.
        if (arguments.DetachPane("ShowFilter", out nameFilter.filter) && !string.IsNullOrEmpty(nameFilter.filter))
        {
          names = names.Where(nameFilter.Matches).ToList();
        }

        // Make sure we have something to show and word align it
        if (!names.Any())
        {
          // This return also avoids calling Max on an empty sequence, which would throw.
          return;
        }

        // Names are padded to the longest name so the level column lines up.
        int maxLength = names.Select(GetLength).Max();

        // Print it on stdout
        foreach (string name in names.OrderBy(GetName))
        {
          TraceSource traceSource = this.traceSources[name];
          Console.WriteLine(
            "{0} Level {1} {2}", name.PadRight(maxLength), traceSource.Switch.Level, traceSource.Listeners.Contains(this.ConsoleListener) ? "-> To console" : string.Empty);

          // Print the listeners if requested
          if (showListeners)
          {
            foreach (TraceListener listener in traceSource.Listeners)
            {
              Console.WriteLine(" {0} {1}", listener, listener.Name);
            }

            Console.WriteLine();
          }
        }
      }
    }

    /// <summary>
    /// Sorts log files by the creation time.
    /// </summary>
    /// <param name="first">The first file.</param>
    /// <param name="second">The second file.</param>
    /// <returns>Sort order.</returns>
    private static int CompareLogCreation(FileInfo first, FileInfo second)
    {
      if (first.CreationTime < second.CreationTime)
      {
        return -1;
      }

      if (first.CreationTime > second.CreationTime)
      {
        return 1;
      }

      return 0;
    }

    /// <summary>
    /// Sorts mini-dump files by create time.
    /// </summary>
    /// <param name="first">The first file.</param>
    /// <param name="second">The second file.</param>
    /// <returns>Sort order.</returns>
    private static int CompareDumpCreation(FileInfo first, FileInfo second)
    {
      if (first.CreationTime < second.CreationTime)
      {
        return -1;
      }

      if (first.CreationTime > second.CreationTime)
      {
        return 1;
      }

      return 0;
    }

    /// <summary>
    /// Sort zip files by create time.
    /// </summary>
    /// <param name="first">The first file.</param>
    /// <param name="second">The second file.</param>
    /// <returns>Sort order.</returns>
    private static int CompareZipCreation(FileInfo first, FileInfo second)
    {
      if (first.CreationTime < second.CreationTime)
      {
        return -1;
      }

      if (first.CreationTime > second.CreationTime)
      {
        return 1;
      }

      return 0;
    }

    private static long GetFileLength(FileInfo file)
    {
      return file.Length;
    }

    private bool HasConsoleListener(string traceName)
    {
      return this.traceSources[traceName].Listeners.Contains(this.ConsoleListener);
    }

    private static int GetLength(string name)
    {
      return name.Length;
    }

    private static string GetName(string name)
    {
      return name;
    }

    /// <summary>
    /// File manager settings.
    /// </summary>
    [DataContract]
    private class SeveritySetterSettings
    {
      private bool startNotForConsoleTraces;

      /// <summary>
      /// Gets or sets a value indicating whether to start traces marked as not for the console on dev systems.
      /// </summary>
      /// <value>The console listener option.</value>
      [DataMember]
      public bool StartTracesMarkedAsNotForConsoleOnDevsSystems
      {
        get
        {
          return this.startNotForConsoleTraces;
        }

        set
        {
          this.startNotForConsoleTraces = value;
        }
      }
    }

    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1312:Variable names must begin with lower-case letter", Justification = "Reviewed. Suppression is OK here.")]
    private sealed class NameFilter
    {
      public string filter;

      public bool Matches(string name)
      {
        // Both sides are lowered per call, so "Sev" matches "SeveritySetter". The filter must not
        // be null, which the empty check in ShowTraces ensures.
        return name.ToLower().Contains(this.filter.ToLower());
      }
    }
  }
}
