/*
 * Provides the TRACE console command group and the bookkeeping behind it: TraceSources register
 * through ProcessDatabase, are kept by name, and get a shared console listener whose levels and
 * membership the commands change at run time. Before SaveGroup runs, registered sources write into
 * an in-memory buffer; SaveGroup opens the first log file, creates the console listener and moves
 * the sources onto it, and SearchCommand later replays the buffer. Log files roll over through
 * ReduceDirectory, which opens a continuation file and zips the old one in the background.
 * FreeCommand moves finished runs into per-run folders, zips them, and deletes the oldest zips
 * once a size limit is passed.
 */
namespace PRIRORA.Severity {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;

  using PRIRORA.CmdInterp;
  using ICSharpCode.SharpZipLib.Zip;
  using TermMan;
  using Utils;
  using PRIRORA.UtilsLib;
  using PRIRORA.Severity;

  /// <summary>
  /// Handles enumeration and configuration of TraceSources.
  /// </summary>
  public class DirectoryList : Singleton<DirectoryList> {
    /// <summary>
    /// Trace source this class reports its own warnings and errors to; ExtractGroup registers it
    /// like any other source, so it also reaches the console listener.
    /// </summary>
    private readonly SeverityTraceSource lockAvailable = SeverityTraceSource.RemoveToolbox();

    /// <summary>
    /// A dictionary of all known tracesources in this module, keyed by their names.
    /// This dictionary controls the dynamic updates to tracesources by the person running the console, and can enable/disable
    /// the trace of specific events and whether to send this to the screen, if any.
    /// </summary>
    private readonly Dictionary<string, TraceSource> timerToken;

    /// <summary>
    /// Guards timerToken, the console listener and buffer fields, and each source's listener list;
    /// when firstOptions or messageAvailable is also needed, that lock is taken after this one, as
    /// InsertFile and ViewActivity do.
    /// </summary>
    private readonly object syncObjectPosition = new object();

    /// <summary>
    /// Guards the current log file in valuesDisposed, so a rollover and SaveGroup do not swap it at
    /// the same time.
    /// </summary>
    private readonly object pathCollection = new object();

    /// <summary>
    /// A record of all tracesources which existed prior to setting console listener to known level.
    /// </summary>
    private readonly Dictionary<string, SourceLevels> messageAvailable = new Dictionary<string, SourceLevels>();

    /// <summary>
    /// A record of all tracesources which existed prior to setting trace to known level.
    /// </summary>
    private readonly Dictionary<string, SourceLevels> firstOptions = new Dictionary<string, SourceLevels>();

    /// <summary>
    /// The log file currently written; null until SaveGroup opens one, and while it is null
    /// ReduceDirectory does nothing.
    /// </summary>
    private IconSite valuesDisposed;

    /// <summary>
    /// Set by SaveGroup; it receives the current file's writer there, and both the old and new
    /// writers on each rollover.
    /// </summary>
    private GroupLoader handlerMap;

    /// <summary>
    /// Initializes the class.
    /// </summary>
    public DirectoryList() {
      // Sources registered while pathAvailable is true get this listener, which writes into the
      // in-memory stream; SearchCommand later replays those bytes to the console listener.
      this.wrapper = new LineDesigner(this.nextWrapper=new System.IO.MemoryStream());
      this.timerToken = new Dictionary<string, TraceSource>();

      // Each AspectResolver pairs a command name and help text with the method that runs it; the
      // group is handed to the CommandStream singleton once all ten commands are attached.
      DatabaseDictionary processDatabase = new DatabaseDictionary("TRACE", "Control tracing from various subsystems.");
      // SHow takes two optional named arguments, which HideCommand reads back by the names
      // ShowFilter and ListListeners.
      processDatabase.ResolvePackage(new AspectResolver("SHow", "[name] [t/f] Show level of traces [containing name] [and list listeners - defaults to false].",                      this.HideCommand, new Activity("ShowFilter", "Only traces containing the provided name will be displayed."), new Activity("ListListeners",   "Whether to list the listeners also.")));
      processDatabase.ResolvePackage(new AspectResolver("SHowLevels", "Show the available trace levels.",                                                                        TestWindow));
      processDatabase.ResolvePackage(new AspectResolver("SET", "<trace> <level> [t/f] Set <trace> to <level> [and add console trace listener - defaults to true].",                     this.ViewActivity));
      processDatabase.ResolvePackage(new AspectResolver("SETName", "<name> <level> [t/f] Set all traces which contain <name> to <level> [and add console trace listener - defaults to true].", this.ResolveProcess));
      processDatabase.ResolvePackage(new AspectResolver("SETAll", "<level> [t/f] Set all traces to <level> [and add console trace listener - defaults to true].",                      this.SearchGroup));
      processDatabase.ResolvePackage(new AspectResolver("SETCon", "<level> Set the console trace listener itself to <level>.",                                                     this.DetachEmulator));
      processDatabase.ResolvePackage(new AspectResolver("SHowCon", "Show level of the console trace listener itself.",                                                              this.BatchBuildQueue));
      processDatabase.ResolvePackage(new AspectResolver("Listen",               "<trace> Add console trace listener to <trace>.",                                                            this.AttachAspect));
      processDatabase.ResolvePackage(new AspectResolver("UNListen",             "[trace] Remove console trace listener [from specified trace only].",                                       this.UpdateAssembly));
      processDatabase.ResolvePackage(new AspectResolver("BEGinnew",             "Close the current log file and begin a new one.",                                                           this.ReduceDirectory));
      Singleton<CommandStream>.Instance.RebuildDialog(processDatabase);
    }

    /// <summary>
    /// Prefix of every log file name built by CopyImage; EditToolbox may append a suffix to it.
    /// </summary>
    private static string activeColor = ProcessUtil.HideRegistry;

    public static string LogName {
      get {
        return DirectoryList.activeColor;
      }
      set {
        DirectoryList.activeColor = value;
      }
    }

    /// <summary>
    /// Shared console listener; null until IncreaseAspect creates it during SaveGroup.
    /// </summary>
    ConsoleTraceListener ConsoleListener {
      get {
        return this.valuesLength;
      }
      set {
        this.valuesLength = value;
      }
    }

    private System.IO.MemoryStream nextWrapper;

    private LineDesigner wrapper;

    /// <summary>
    /// Byte ceilings for the total size of archived zips; ViewStub uses the larger one when
    /// ProcessUtil.SaveIcon is true.
    /// </summary>
    const long parentVariable = 134217728;
    const long uriInitialized = 1073741824;
    ConsoleTraceListener valuesLength;

    /// <summary>
    /// Builds a path in ImageQueue.SplitProject of the form LogName_timestamp_CloneForm.log, with
    /// _Cont before the extension for a continuation file. It opens that file and registers the
    /// path with the Utils.MemoryStream singleton, passing ResolveReference as the callback that
    /// starts the next file.
    /// </summary>
    static IconSite CopyImage(bool handlerCount) {
      string b = System.IO.Path.Combine(ImageQueue.SplitProject, string.Format("{0}_{1}_{2}{3}.log", LogName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.CloneForm, handlerCount ? "_Cont" : ""));
      var l = new IconSite(b);
      Singleton<Utils.MemoryStream>.Instance.GenerateEmulator(b, 4194304, ResolveReference);
      return l;
    }

    /// <summary>
    /// Closes a log file: null is ignored, the path is passed to AddDomain on the
    /// Utils.MemoryStream singleton, and then the writer is flushed and closed.
    /// </summary>
    static void AttachDomain(IconSite handlerCount) {
      if (handlerCount == null) {
        return;
      }
      string b = handlerCount.FilePath;
      Singleton<Utils.MemoryStream>.Instance.AddDomain(b);
      handlerCount.Flush();
      handlerCount.Close();
    }   

    /// <summary>
    /// Static callback handed to GenerateEmulator; it ignores its arguments and rolls the singleton
    /// over to a new log file.
    /// </summary>
    static void ResolveReference(object handlerCount, EventArgs generatorCollection) {
      Singleton<DirectoryList>.Instance.ReduceDirectory();
    }

    /// <summary>
    /// Rolls logging to a new continuation file. Inside the file lock it opens the new file, writes
    /// a pointer back to the old one, lets handlerMap move from the old writer to the new one, and
    /// writes a forward pointer into the old file. Only then does it make the new file current, so
    /// the two files name each other. Closing and zipping the old file happen on a background task
    /// after the lock is released, so compression does not run under the file lock.
    /// </summary>
    void ReduceDirectory() {
	    try {
        IconSite b;

	      lock (pathCollection) {
		      b = valuesDisposed;
		      if (b == null) {
		        return;
		      }
		      IconSite e = CopyImage(true);
		      e.WriteLine(String.Format("Transferred logging from file '{0}'", b.FilePath));
		      handlerMap.ReduceBuilder(b.Writer, e.Writer);
		      b.WriteLine(String.Format("Transferring logging to file '{0}'", e.FilePath));
		      valuesDisposed = e;
	      }

	      if (b != null) {
          string g = String.Copy(b.FilePath);
          var removePalette = Task.Run(() => ArchiveLogFile(b, g));
        }
	    } catch (System.Exception f) {
		    lockAvailable.TraceEvent(TraceEventType.Error, 0, "BeginNewLogFile failed with: {0}", f);
	    }
    }

    /// <summary>
    /// Runs on a background task. It closes the old file, then zips and deletes it only if
    /// PackageAttribute.UncheckSymbol accepts the path with 5000; otherwise the .log stays in place
    /// and a warning is traced. The PublishTreeNode and PublishDialog calls are paired in
    /// try/finally, so the second always runs.
    /// </summary>
    private void ArchiveLogFile(IconSite oldFile, string fileName) {
      try {
        LineContext.PublishTreeNode("ArchiveLogFile");
        AttachDomain(oldFile);
        if (PackageAttribute.UncheckSymbol(fileName, 5000)) {
          SelectNetwork(fileName);
        } else {
          lockAvailable.TraceEvent(TraceEventType.Warning, 0, String.Format("Could not archive file '{0}' as the file is still in use.", fileName));
        }
      } catch (System.Exception ex) {
        lockAvailable.TraceEvent(TraceEventType.Error, 0, "Could not archive file with: {0}", ex);
      } finally {
        LineContext.PublishDialog();
      }
    }

	  /// <summary>
	  /// Archives finished runs under a named system mutex, so only one process does it at a time.
	  /// WaitOne(0) does not wait: if another holder has the mutex, this call returns without
	  /// archiving. An abandoned mutex counts as acquired, and the mutex is released only when it
	  /// was acquired, since releasing an unowned mutex throws.
	  /// </summary>
	  public void FreeCommand() {
		  try {
			  using (var mutex = new System.Threading.Mutex(false, "PrivoLin Archive Logs")) {
				  var hasHandle = false;
				  try {
					  try {
						  hasHandle = mutex.WaitOne(0);
					  } catch (AbandonedMutexException) {
						  hasHandle = true;
					  }

					  if (hasHandle) {
						  DetachStub();
					  }
				  } finally {
					  if (hasHandle) {
						  mutex.ReleaseMutex();
					  }
				  }
			  }
		  } catch (Exception ex) {
			  lockAvailable.TraceEvent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", ex);
		  }
	  }

    /// <summary>
    /// For each run name in ProcessUtil.ReduceGroup, gathers into one list that run's logs and zips
    /// (plain and _Cont), plus any .dmp files, plus SyslogMessages files when any run file exists.
    /// The files are sorted oldest first, a Run_time_name folder is created under
    /// ImageQueue.BuildReference, and every file not in use is moved there. If anything moved, the
    /// folder is zipped and the archive then trimmed on background tasks; otherwise the empty
    /// folder is removed again.
    /// </summary>
    private void DetachStub() {
		  DirectoryInfo handlerCount = new DirectoryInfo(ImageQueue.SplitProject);

		  foreach (string name in ProcessUtil.ReduceGroup) {
			  List<FileInfo> matchingUnzippedFiles = handlerCount.EnumerateFiles(String.Format("*{0}.log", name)).ToList();
			  matchingUnzippedFiles.AddRange(handlerCount.EnumerateFiles(String.Format("*{0}_Cont.log", name)));
			  matchingUnzippedFiles.AddRange(handlerCount.EnumerateFiles(String.Format("*{0}.zip", name)));
			  matchingUnzippedFiles.AddRange(handlerCount.EnumerateFiles(String.Format("*{0}_Cont.zip", name)));
			  if (matchingUnzippedFiles.Any()) {
				  // Syslog files go only with a run that has its own files, so they land in the
				  // first such run's folder; later names find them already moved.
				  matchingUnzippedFiles.AddRange(handlerCount.EnumerateFiles("SyslogMessages_*.log"));
				  matchingUnzippedFiles.AddRange(handlerCount.EnumerateFiles("SyslogMessages_*.zip"));
			  }

			  // Dump files are added for every name, so a name with no logs still gets a folder
			  // when dumps are present; the first name that moves them takes them all.
			  matchingUnzippedFiles.AddRange(handlerCount.EnumerateFiles("*.dmp"));

			  if (matchingUnzippedFiles.Any()) {
				  DirectoryInfo j;
				  // Ascending by creation time, so index 0 is the oldest file.
				  matchingUnzippedFiles.Sort(
					  delegate(FileInfo f1, FileInfo f2) {
						  if (f1.CreationTime < f2.CreationTime) return -1;
						  if (f1.CreationTime > f2.CreationTime) return 1;
						  return 0;
					  }
				  );
				  // The oldest file not in use names the folder, so a file left in place does not
				  // give a later pass the same folder name.
				  FileInfo firstFree = matchingUnzippedFiles.FirstOrDefault(f => !PackageAttribute.RemoveToolbox(f.FullName)) ?? matchingUnzippedFiles[0];
				  DateTime generatorCollectionTime = firstFree.CreationTime;

				  j = Directory.CreateDirectory(Path.Combine(ImageQueue.BuildReference, String.Format("Run_{0}_{1}", generatorCollectionTime.ToString("yyyy_MM_dd_HH_mm_ss"), name)));

				  bool moved = false;

				  foreach (FileInfo e in matchingUnzippedFiles) {
					  try {
						  // Files in use, such as the current log, stay where they are and are
						  // reported.
						  if (!PackageAttribute.RemoveToolbox(e.FullName)) {
							  e.MoveTo(Path.Combine(j.FullName, e.Name));
							  moved = true;
						  } else {
							  lockAvailable.TraceEvent(TraceEventType.Warning, 0, "Not archiving log file {0}. File is in use.", e.FullName);
						  }
					  } catch (System.Exception ex) {
						  lockAvailable.TraceEvent(TraceEventType.Error, 0, "Cannot archive log file {0} with: {1}", e.FullName, ex);
					  }
				  }

				  // The zip and trim steps run in order: ViewStub is a continuation that runs
				  // after SelectTeltanex finishes, whatever its outcome.
				  if (moved) {
          var moveFiles = Task.Run(() => SelectTeltanex(j));
          var deleteOldDirs = moveFiles.ContinueWith((task) => ViewStub(task));
        } else {
					  try {
						  // DirectoryInfo.Delete without recursion removes only an empty folder,
						  // which this one is when nothing moved.
						  j.Delete();
					  } catch (System.Exception ex) {
						  lockAvailable.TraceEvent(TraceEventType.Error, 0, "Cannot delete empty directory with: {0}", ex);
					  }
				  }
			  }
		  }
	  }

	  /// <summary>
	  /// Zips one file into a .zip with the same base name beside it, then deletes the original;
	  /// null or empty paths are ignored. FastZip.CreateZip is given the file name as its filter
	  /// and no recursion, so only files in that folder matching the filter go in.
	  /// </summary>
	  private void SelectNetwork(string handlerCount) {
		  if (String.IsNullOrEmpty(handlerCount)) {
			  return;
		  }
		  string folderPath = Path.GetDirectoryName(handlerCount);
		  string zipPath = Path.ChangeExtension(handlerCount, "zip");
		  string fileName = Path.GetFileName(handlerCount);

		  FastZip fastZip = new FastZip();
		  fastZip.CreateZip(zipPath, folderPath, false, fileName);

		  //delete zipped up file
		  File.Delete(handlerCount);
		}

    /// <summary>
    /// Zips a run folder recursively into a sibling archive named after the folder with a .zip
    /// extension, then deletes the folder and its contents. A failure is traced rather than thrown,
    /// so the trimming continuation in DetachStub still runs.
    /// </summary>
    private void SelectTeltanex(DirectoryInfo handlerCount) {
      try {
        LineContext.PublishTreeNode("ArchiveDirectory");

        string d = handlerCount.FullName;
        string e = Path.ChangeExtension(d, "zip");
        FastZip fastZip = new FastZip();
        fastZip.CreateZip(e, d, true, null);
        handlerCount.Delete(true);
      } catch (System.Exception f) {
        lockAvailable.TraceEvent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}", f);
      } finally {
        LineContext.PublishDialog();
      }
    }

    /// <summary>
    /// Enforces the size limit on archives. It lists every .zip under ImageQueue.BuildReference,
    /// including subfolders, oldest first, sums their lengths through
    /// LineDictionary.UnregisterMemory, and deletes from the oldest until the sum is at or under
    /// the limit. For example, with a limit of 100 and zips of 30, 50 and 40 in age order, the
    /// total of 120 drops to 90 after the first delete and the rest stay. Empty folders are removed
    /// afterwards. The task argument is not read.
    /// </summary>
    private void ViewStub(Task handlerCount) {
	    try {
        LineContext.PublishTreeNode("TrimZips");

		    DirectoryInfo theTopLevelLogFolder = new DirectoryInfo(ImageQueue.BuildReference);
		    var matchingFiles = theTopLevelLogFolder.EnumerateFiles("*.zip", SearchOption.AllDirectories).ToList();
		    matchingFiles.Sort(
			    delegate(FileInfo f1, FileInfo f2) { 
				    if (f1.CreationTime < f2.CreationTime) return -1;
				    if (f1.CreationTime > f2.CreationTime) return 1;
				    return 0;
			    }
		    );

        long d = PRIRORA.UtilsLib.ProcessUtil.SaveIcon ? uriInitialized : parentVariable;
		    long totalSizeOfZipFiles = LineDictionary.UnregisterMemory(matchingFiles.Sum(f => f.Length));
		    if (totalSizeOfZipFiles > d) {
				    lockAvailable.TraceEvent(TraceEventType.Warning, 0, "Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.", totalSizeOfZipFiles, d);
		    }
		    int indx = 0;
		    int deleted = 0;
		    // Zips are deleted oldest first until the total is at or under the limit or the list
		    // runs out. The size is subtracted only when a delete succeeds; a stuck file is
		    // skipped and the next one tried.
		    while (totalSizeOfZipFiles > d && indx < matchingFiles.Count) {
			    long zipFileSize = LineDictionary.UnregisterMemory(matchingFiles[indx].Length);
			    try{ 
					    matchingFiles[indx].Delete();
					    totalSizeOfZipFiles -= zipFileSize;
					    deleted++;
			    } catch (System.Exception ex) {
				    lockAvailable.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.", matchingFiles[indx].FullName, ex);
			    }
			    indx++;
		    }
		    if (deleted > 0) {
			    lockAvailable.TraceEvent(TraceEventType.Information, 0, "Deleted {0} zip files. Size is now {1} B.", deleted, totalSizeOfZipFiles);
		    }

		    ExitSelection(theTopLevelLogFolder);
	    } catch (System.Exception e) {
		    lockAvailable.TraceEvent(TraceEventType.Error, 0, "TrimZips failed with: {0}.", e);
      } finally {
        LineContext.PublishDialog();
      }
	  }

    /// <summary>
    /// Removes empty subfolders depth first, so a folder emptied by removing its children can
    /// itself go in the same pass. The folder passed in is not deleted by its own call, and
    /// ImageQueue.SplitProject, where live logs are written, is skipped. After a delete, Exists is
    /// refreshed up to five times, 10 ms apart. A failure on one folder is traced and the remaining
    /// folders are still tried.
    /// </summary>
    private void ExitSelection(DirectoryInfo handlerCount) {
		  foreach (DirectoryInfo generatorCollection in handlerCount.EnumerateDirectories()) {
			  try {
          ExitSelection(generatorCollection);

          if (!generatorCollection.EnumerateFileSystemInfos().Any() && (generatorCollection.FullName != ImageQueue.SplitProject)) {
            lockAvailable.TraceEvent(TraceEventType.Information, 0, "Deleting empty directory {0}", generatorCollection.FullName);
            generatorCollection.Delete();
            // a-- > 0 tests before decrementing, so starting at 5 the loop body runs at most five
            // times.
            int a = 5;
            while(generatorCollection.Exists && (a-- > 0)) {
              generatorCollection.Refresh();
              System.Threading.Thread.Sleep(10);
            }
          }
			  } catch (System.Exception e) {
          lockAvailable.TraceEvent(TraceEventType.Error, 0, "Could not trim directory {0} with: {1}", generatorCollection.FullName, e);
			  }
		  }
	}

    /// <summary>
    /// Sets the log name prefix to ProcessUtil.HideRegistry plus the optional suffix; a null suffix
    /// adds nothing. It also creates the log directory if missing, reporting failure on the console
    /// because tracing may not be set up yet.
    /// </summary>
    public void EditToolbox(string handlerCount = null) {
      LogName = ProcessUtil.HideRegistry + handlerCount;

      //If the directory is not there, create it.
      if (!Directory.Exists(ImageQueue.SplitProject)) {
        try {
          Directory.CreateDirectory(ImageQueue.SplitProject);
        } catch (Exception ex) {
          Console.WriteLine("SeveritySetter() could not create log directory with: {0}", ex);
        }
      }
    }

    /// <summary>
    /// Finishes setup. Under the file lock it stores the loader, opens the first, non-continuation
    /// log file and gives its writer to the loader. Then, under the trace lock, it switches every
    /// source to the console listener, and only after that registers this class's own source, so
    /// that source gets the console listener too.
    /// </summary>
    public void SaveGroup(GroupLoader handlerCount) {
      this.handlerMap = handlerCount;
      lock (this.pathCollection) {
        this.valuesDisposed = CopyImage(false);
        this.handlerMap.BuildSymbol(this.valuesDisposed.Writer);
      }
      lock (this.syncObjectPosition) {
        this.IncreaseAspect();
        this.ExtractGroup();
      }
    }

    /// <summary>
    /// Add a <see cref="TraceSource"/> with its name and its log level to a dictionary managed by this class.
    /// </summary>
    /// <param name="handlerCount">The tracesource to register in the dictionary</param>
    public bool ProcessDatabase(TraceSource handlerCount) {
      FunctionResolver.EnableToolbar(handlerCount != null);
      // When ProcessUtil.RemoveFunction is true, registration is refused and false is returned.
      if (ProcessUtil.RemoveFunction) {
        return false;
      }

      bool b = false;
      try {
        lock (syncObjectPosition) {
          // Dictionary.Add throws on a duplicate name, which is caught below and yields false, so
          // a second source with the same name is not registered.
          this.timerToken.Add(handlerCount.Name, handlerCount);

          if (ConsoleListener != null) {
            handlerCount.Listeners.Add(ConsoleListener);
          }

          // Before IncreaseAspect the source writes to the in-memory buffer; after it,
          // pathAvailable is false and only the console listener is added.
          if (pathAvailable && wrapper != null) {
            handlerCount.Listeners.Add(wrapper);
          }

          b = true;
          // Pending levels from earlier SET and SETName commands are applied at registration.
          InsertFile(handlerCount);
        }
      } catch(Exception ex) {
        lockAvailable.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", handlerCount.Name, ex);
      }
      return b;
    }

    /// <summary>
    /// Remove a <see cref="TraceSource"/> from a dictionary managed by this class.
    /// </summary>
    /// <param name="handlerCount">The tracesource to remove from the dictionary</param>
    public bool RebuildTeltanex(TraceSource handlerCount) {
      FunctionResolver.EnableToolbar(handlerCount != null);
      bool b = false;
      try {
        lock (syncObjectPosition) {
          // Returns whether the name was present; the listeners are cleared either way.
          b = this.timerToken.Remove(handlerCount.Name);
          // Clears every listener on the source, not only the ones this class added.
          handlerCount.Listeners.Clear();
        }
      } catch(Exception ex) {
        lockAvailable.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not remove trace {0} with exception {1}", handlerCount.Name, ex);
      }
      return b;
    }

    /// <summary>
    /// True while new sources should get the buffer listener; IncreaseAspect sets it false, and
    /// nothing in this class sets it back.
    /// </summary>
    private bool pathAvailable = true;

    private void ExtractGroup() {
      ProcessDatabase(lockAvailable);
    }

    /// <summary>
    /// Creates the console listener and attaches it to every source registered so far. It removes
    /// the buffer listener from each, so from here on their output goes to the console listener
    /// instead of the buffer.
    /// </summary>
    private void IncreaseAspect() {
      lock (syncObjectPosition) {
        this.pathAvailable = false;
        this.ConsoleListener = new PathLoader { Name="Severity" };

        foreach (TraceSource b in this.timerToken.Values) {
          b.Listeners.Add(ConsoleListener);
          if (wrapper != null) {
            b.Listeners.Remove(wrapper);
          }
        }
      }
    }

    /// <summary>
    /// Replays buffered early trace output to the console listener and drops the buffer. The bytes
    /// are taken and the fields cleared inside the lock but written outside it; afterwards wrapper
    /// is null, so later registrations skip it.
    /// </summary>
    public void SearchCommand() {
      try {
        String text = null;
        lock (syncObjectPosition) {
          if (nextWrapper != null) {
            text = Encoding.UTF8.GetString(nextWrapper.ToArray());
          }
          wrapper = null;
          this.nextWrapper = null;
        }

        if (text != null) {
          this.ConsoleListener.Write(text);
        }
      } catch(Exception ex) {
        lockAvailable.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error dumping early trace info was {0}", ex);
      }
    }

    /// <summary>
    /// Parses a level name by its first three characters, so after uppercasing, CRI, CRIT and
    /// CRITICAL all give Critical; callers uppercase first because the cases are uppercase. Input
    /// shorter than three characters, or anything else unknown, prints the level help, leaves the
    /// output at Off and returns false.
    /// </summary>
    private static bool PublishBitmap(string handlerCount, out SourceLevels generatorCollection) {
      if (handlerCount.Length > 3) {
        handlerCount = handlerCount.Substring(0, 3);
      }
      bool b = true;
      generatorCollection = SourceLevels.Off;

      switch (handlerCount) {
        case "ACT":
          generatorCollection = SourceLevels.ActivityTracing;
          break;
        case "ALL":
          generatorCollection = SourceLevels.All;
          break;
        case "CRI":
          generatorCollection = SourceLevels.Critical;
          break;
        case "ERR":
          generatorCollection = SourceLevels.Error;
          break;
        case "INF":
          generatorCollection = SourceLevels.Information;
          break;
        case "OFF":
          generatorCollection = SourceLevels.Off;
          break;
        case "VER":
          generatorCollection = SourceLevels.Verbose;
          break;
        case "WAR":
          generatorCollection = SourceLevels.Warning;
          break;
        default:
          Console.WriteLine("Unrecognised trace level.");
          TestWindow();
          b = false;
          break;
      }
      return b;
    }

   

    /// <summary>
    /// SHow handler: lists registered sources in name order, padded to the longest name, with their
    /// switch level and a marker when the console listener is attached. ShowFilter keeps only names
    /// containing it, ignoring case; ListListeners also prints every listener of each source.
    /// Everything is read and printed under the trace lock.
    /// </summary>
    private void HideCommand(ActivityContext handlerCount) {
      
      lock (syncObjectPosition) {
        string b;
        IEnumerable<String> c = timerToken.Keys.ToList();

        if (handlerCount.PublishTreeNode("ShowFilter", out b) && !string.IsNullOrEmpty(b)) {
          c = c.Where(n => n.ToLower().Contains(b.ToLower())).ToList();
        }
        if (!c.Any()) {
          Console.WriteLine("No traces found.");
          return;
        }

        bool e;
        handlerCount.OrderOutline("ListListeners", out e);

        // Max needs a non-empty sequence, which the early return above guarantees.
        int i = c.Select(n => n.Length).Max();

        foreach (String j in c.OrderBy(n => n)) {
          TraceSource source = timerToken[j];
          Console.WriteLine("{0} Level {1} {2}", j.PadRight(i), source.Switch.Level, (source.Listeners.Contains(ConsoleListener) ? "-> To console" : ""));
          if (e) {
            foreach (TraceListener listener in source.Listeners) {
              Console.WriteLine(" {0} {1}", listener, listener.Name);
            }
            Console.WriteLine();
          }
        }
      }
    }

    private static void TestWindow() {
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
    /// Reads a command's arguments from CommandStream: a trace name lowercased, a level uppercased,
    /// and an optional flag. The flag stays true when CleanAssistant returns true; otherwise
    /// LoadPartition reads it. Returns whether the level parsed; the name and flag are set either
    /// way.
    /// </summary>
    private bool ClearEmulator(out string handlerCount, out SourceLevels generatorCollection, out bool e) {
      handlerCount = Singleton<CommandStream>.Instance.DeployStream().ToLower();
      string b = Singleton<CommandStream>.Instance.DeployStream().ToUpper();

      e = true;
      if (!Singleton<CommandStream>.Instance.CleanAssistant()) {
        e = Singleton<CommandStream>.Instance.LoadPartition();
      }
      if (PublishBitmap(b, out generatorCollection)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// SET handler: finds the source whose name equals the argument, ignoring case, optionally adds
    /// the console listener, and sets its level. An unknown name is stored in firstOptions, keyed
    /// in lowercase, and InsertFile applies it if a source with that name registers later.
    /// </summary>
    private void ViewActivity() {
      string b;
      SourceLevels c;
      bool d;

      if (ClearEmulator(out b, out c, out d)) {
        lock (syncObjectPosition) {
          var t = timerToken.FirstOrDefault(kvp => kvp.Key.ToLower().Equals(b));
          if (t.Key != null) {
            TraceSource g = t.Value;
            if (d && !g.Listeners.Contains(ConsoleListener)) {
              g.Listeners.Add(ConsoleListener);
            }
            g.Switch.Level = c;
            Console.WriteLine(string.Format("Set {0} to {1}{2}", g.Name, c, d ? " and added console listener" : ""));

          } else {
            Console.WriteLine(string.Format("Trace not found in the list of {0} traces. Level will be applied if trace is added later.", timerToken.Count)); 
            lock (firstOptions) {
              firstOptions[b] = c;
            }
          }
        }
      }
    }

    /// <summary>
    /// SETName handler: records the substring rule in messageAvailable first, so it also applies to
    /// sources registered later, then applies it now to every source whose lowercased name contains
    /// the argument. The rule lock is released before the trace lock is taken.
    /// </summary>
    private void ResolveProcess() {
      string g;
      SourceLevels h;
      bool i;
      if (ClearEmulator(out g, out h, out i)) {
        lock (this.messageAvailable) {
          this.messageAvailable[g] = h;
        }
        lock (syncObjectPosition) {
          bool j = false;
          foreach (KeyValuePair<string, TraceSource> k in timerToken.Where(kvp => kvp.Key.ToLower().Contains(g))) {
            TraceSource l = k.Value;
            if (i && !l.Listeners.Contains(ConsoleListener)) {
              l.Listeners.Add(ConsoleListener);
            }
            l.Switch.Level = h;
            j = true;
            Console.WriteLine(string.Format("Set {0} to {1}{2}", l.Name, h, i ? " and added console listener" : ""));
          }

          if (!j) {
            Console.WriteLine(string.Format("No matching traces found in the list of {0} traces. Level will be applied if traces are added later.", timerToken.Count));
          }
        }
      }
    }

    /// <summary>
    /// Applies stored levels to a new source. Every matching substring rule is applied in
    /// dictionary order, so the last match wins; then an exact-name rule from SET is applied, which
    /// overrides them. For example, rules net=Error and netio=Verbose plus exact netio=Warning
    /// leave source NetIO at Warning.
    /// </summary>
    private void InsertFile(TraceSource handlerCount) {
      lock (this.messageAvailable) {
        foreach (var kvp in this.messageAvailable) {
          if (handlerCount.Name.ToLower().Contains(kvp.Key)) {
            handlerCount.Switch.Level = kvp.Value;
          }
        }
      }

      lock (this.firstOptions) {
        foreach (var kvp in this.firstOptions) {
          if (handlerCount.Name.ToLower().Equals(kvp.Key)) {
            handlerCount.Switch.Level = kvp.Value;
          }
        }
      }
    }

    /// <summary>
    /// SETAll handler: sets every registered source to the level and, unless the flag is false,
    /// attaches the console listener. Unlike SET and SETName, nothing is stored, so sources
    /// registered afterwards keep their own level.
    /// </summary>
    private void SearchGroup() {

      string generatorCollection = Singleton<CommandStream>.Instance.DeployStream().ToUpper();

      bool f = true;
      if (!Singleton<CommandStream>.Instance.CleanAssistant()) {
        f = Singleton<CommandStream>.Instance.LoadPartition();
      }

      SourceLevels g;
      if (!PublishBitmap(generatorCollection, out g)) {
        return;
      }

      lock (syncObjectPosition) {
        foreach (TraceSource source in timerToken.Values) {
          if (f && !source.Listeners.Contains(ConsoleListener)) {
            source.Listeners.Add(ConsoleListener);
          }
          source.Switch.Level = g;
        }
      }

      Console.WriteLine("Set all traces to {0}{1}", g, f ? " and added console listener" : "");
    }

    /// <summary>
    /// SETCon handler: replaces the console listener's filter with an EventTypeFilter, which limits
    /// what the console shows regardless of each source's switch level.
    /// </summary>
    private void DetachEmulator() {
      SourceLevels handlerCount;
      if (!PublishBitmap(Singleton<CommandStream>.Instance.DeployStream().ToUpper(), out handlerCount)) {
        return;
      }
      ConsoleListener.Filter = new EventTypeFilter(handlerCount);
      Console.WriteLine("Set console trace listener to {0}", handlerCount);
    }


	  /// <summary>
	  /// SHowCon handler: reports the filter level, or not found when there is no listener yet or
	  /// its filter is not an EventTypeFilter.
	  /// </summary>
	  private void BatchBuildQueue() {
		  EventTypeFilter eventTypeFilter;
		  if ((eventTypeFilter = ConsoleListener?.Filter as EventTypeFilter) != null) {
			  Console.WriteLine("Console trace listener Level {0}", eventTypeFilter.EventType);
		  } else {
			  Console.WriteLine("Console trace listener not found");
		  }
	  }

    /// <summary>
    /// Listen handler: matches the name exactly, ignoring case, and adds the listener at most once.
    /// </summary>
    private void AttachAspect() {
      string b = Singleton<CommandStream>.Instance.DeployStream().ToLower();

      lock (syncObjectPosition) {
        var t = timerToken.FirstOrDefault(kvp => kvp.Key.ToLower().Equals(b));
        if (t.Key != null) {
          var g = t.Value;
          if (!g.Listeners.Contains(ConsoleListener)) {
            g.Listeners.Add(ConsoleListener);
          }
          Console.WriteLine("Added console trace listener to {0}", g.Name);

        } else {
          Console.WriteLine("Trace not found");
        }
      }
    }

    /// <summary>
    /// UNListen handler: with no argument (CleanAssistant true), it detaches the console listener
    /// from every source that has it; otherwise only from the source whose name matches exactly,
    /// ignoring case.
    /// </summary>
    private void UpdateAssembly() {
      lock (syncObjectPosition) {
        if (Singleton<CommandStream>.Instance.CleanAssistant()) {
          foreach (var o in timerToken.Keys.Where(this.TestActivity)) {
            timerToken[o].Listeners.Remove(ConsoleListener);
          }
          Console.WriteLine("Removed console trace listener from all traces");

        } else {
        string f = Singleton<CommandStream>.Instance.DeployStream().ToLower();
        var t = timerToken.FirstOrDefault(kvp => kvp.Key.ToLower().Equals(f));
          if (t.Key != null) {
            TraceSource g = t.Value;
            if (g.Listeners.Contains(ConsoleListener)) {
              g.Listeners.Remove(ConsoleListener);
            }
            Console.WriteLine(string.Format("Removed console trace listener from {0}", g.Name));
          } else {
            Console.WriteLine("Trace not found");
          }
        }
      }
    }

    /// <summary>
    /// True when the named source currently has the console listener; the name must already be a
    /// key in timerToken.
    /// </summary>
    private bool TestActivity(string handlerCount) {
      return this.timerToken[handlerCount].Listeners.Contains(ConsoleListener);
    }
  }
}
