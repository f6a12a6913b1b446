/*
 * Keeps one external program running under supervision, found by its executable's name and its
 * exact command-line arguments. BuildImage is the entry point. It first looks for a running copy
 * whose arguments carry the restart suffix (HidePlugin). It then filters running processes through
 * WMI command lines (UpdateAssistant) and either attaches to the first match (UncheckResource) or
 * starts or restarts the program (ResolveVector). syncObject and variableDisposed hold the current
 * process and whether it was ever started or attached, and most methods touching them lock the
 * instance. Stack dumps and heap dumps each run as a pair of calls: one launches a helper process
 * and a later call waits for it, collects its result and kills it if needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Strings;
using PRIRORA.TempestUtils;

namespace SystemStartSequencer
{
   /// <summary>
   /// Owns at most one monitored Process at a time, in syncObject. Disposing the instance stops
   /// that process through ClearResource, even one it only attached to, and raises outputLength.
   /// </summary>
   public class ViewCollection :
      GroupLayout, IDisposable
   {
      /// <summary>
      /// Time limit in milliseconds for ResolveVector's check that the new process is visible. The
      /// check repeats every 500 ms, so there are about ten checks at most.
      /// </summary>
      private const int urlDisposed = 5000;
      // 5s
      private const int captionInitialized = 5000;
      // 5s
      private const string queryMap = " -R";
      // indicates that process was restarted
      private bool variableDisposed;
      /// <summary>
      /// The monitored process. It is replaced on start or attach, and set to null by ClearResource
      /// or when Start throws.
      /// </summary>
      private Process syncObject;
      /// <summary>
      /// Stack dump helper process. It stays live from FormatDockingPane until SelectAssembly
      /// disposes it.
      /// </summary>
      private Process sessionLength;
      /// <summary>
      /// Name of the dumped process, captured at dump start so SelectAssembly can log it after the
      /// helper is gone.
      /// </summary>
      private string nameDisposed;
      /// <summary>
      /// Lines collected from the stack dump helper. It is non-null only while a dump is in
      /// progress, so PublishRegistry's null-conditional drops any output that arrives after
      /// SelectAssembly takes the list.
      /// </summary>
      private List<string> activeFont;
      /// <summary>
      /// Heap dump helper process, live from HideDialog until QuoteDeployment disposes it.
      /// </summary>
      private Process versionID;
      private string handlerHeader;

      /// <summary>
      /// Shared by every instance and filtered at Information level, so the Verbose traces in
      /// UpdateAssistant and FindDisk appear only when callers raise them to Information.
      /// </summary>
      private static readonly SeverityTraceSource parentCategory =
         new SeverityTraceSource("RunnableProcess", SourceLevels.Information);

      /// <summary>
      /// Whether stdout and stderr of a process this class starts are redirected and echoed to the
      /// console. It has no effect on attached processes.
      /// </summary>
      private readonly bool filterMap;
      /// <summary>
      /// Supplies the Restarted flag read and written by the start and restart detection logic, the
      /// Id used in traces, the bitness used to pick the stack dump helper, and the metrics
      /// printer.
      /// </summary>
      private readonly ControlService variableToken;

      private string wrapperHeader;
      /// <summary>
      /// Raised after every ClearResource call, including calls where nothing was running.
      /// </summary>
      public event EventHandler outputLength;

      /// <summary>
      /// Nothing is started here. ProcessName is what GetProcessesByName matches later; for example
      /// "C:\apps\Server.exe" gives "Server".
      /// </summary>
      public ViewCollection(string currentSession, string rootOptions, bool userDataHeader, ControlService uri)
      {
         FileName = currentSession;
         Arguments = rootOptions;
         ProcessName = Path.GetFileNameWithoutExtension(currentSession);
         filterMap = userDataHeader;
         variableToken = uri;
         variableDisposed = false;
      }

      /// <summary>
      /// Applied to the start info only when not blank; otherwise the child inherits the default
      /// working directory.
      /// </summary>
      public string WorkingDirectory
      {
         get { return wrapperHeader; }
         set { wrapperHeader = value; }
      }

      private string nextHandler;

      public string FileName
      {
         get { return nextHandler; }
         private set { nextHandler = value; }
      }

      private string outputInstance;

      /// <summary>
      /// Compared character for character with running processes' arguments in UpdateAssistant and
      /// HidePlugin, so spacing matters. AllocateOutline and DeleteDatabase edit it as
      /// space-separated tokens, and changes take effect at the next start or match.
      /// </summary>
      private string Arguments
      {
         get { return outputInstance; }
         set { outputInstance = value; }
      }

      private string generatorCache;

      private string ProcessName
      {
         get { return generatorCache; }
         set { generatorCache = value; }
      }

      /// <summary>
      /// Returns false when there is no process object. Once variableDisposed is set, it reports
      /// whether that process is still alive. While a process object exists but the flag is not yet
      /// set, it returns true.
      /// </summary>
      public bool ExitActivity
      {
         get
         {
            lock (this)
            {
               if (syncObject == null)
               {
                  return false;
               }
               else
               {
                  if (variableDisposed)
                  {
                     return !syncObject.HasExited;
                  }
                  else
                  {
                     return true;
                  }
               }
            }
         }
      }

      public void AllocateOutline(string currentSession)
      {
         // A leading space is added so the argument is appended as a separate token. A trailing
         // space on both sides keeps it from being added twice, and only a whole argument counts.
         currentSession = " " + currentSession;
         // Example: with Arguments "-a -b", adding "-b" checks whether "-a -b " contains " -b ",
         // which it does, so nothing changes; adding "-c" gives "-a -b -c".
         if (!(Arguments + " ").Contains(currentSession + " "))
         {
            Arguments += currentSession;
         }
         parentCategory.TraceEvent(TraceEventType.Information, 0,
            "SetCommandLineArg: Added command line arg" + currentSession +
            " to start up command line arguments, they are now " + Arguments);
      }

      /// <summary>
      /// Example: Arguments "-x -ab -a" with "-a" to remove. " -a" is found, so "-x -ab -a " has "
      /// -a " replaced by " " to give "-x -ab ", and the trailing space is then dropped to give "-x
      /// -ab".
      /// </summary>
      public void DeleteDatabase(string currentSession)
      {
         currentSession = " " + currentSession;
         if (Arguments.Contains(currentSession))
         {
            // Only whole arguments are removed; a longer argument sharing the prefix is kept.
            Arguments = (Arguments + " ").Replace(currentSession + " ", " ");
            // Drops the space appended on the previous line. If no whole token matched, this still
            // returns the original text unchanged.
            Arguments = Arguments.Substring(0, Arguments.Length - 1);
         }
         parentCategory.TraceEvent(TraceEventType.Information, 0,
            "RemoveCommandLineArg: Removed command line arg" + currentSession +
            " from start up command line arguments, they are now " + Arguments);
      }

      /// <summary>
      /// Prints configuration and state with the given prefix, then hands a further-indented prefix
      /// to the control service to print metrics. Reading ExitActivity takes the instance lock.
      /// </summary>
      public void DisconnectFunction(string currentSession)
      {
         Console.WriteLine("{0}Working Directory {1}", currentSession, WorkingDirectory);
         Console.WriteLine("{0}File Name {1}", currentSession, FileName);
         Console.WriteLine(@"{0}Arguments ""{1}""", currentSession, Arguments);
         Console.WriteLine("{0}Process Name {1}", currentSession, ProcessName);
         Console.WriteLine("{0}Redirect Output {1}", currentSession, filterMap);
         Console.WriteLine("{0}Started {1}", currentSession, variableDisposed);
         Console.WriteLine("{0}Is Running {1}", currentSession, ExitActivity);
         Console.WriteLine("{0}Metrics:", currentSession);
         variableToken.RemoveBuilder("  " + currentSession);
      }

      /// <summary>
      /// First start: the restart suffix is never appended on this path.
      /// </summary>
      public void ResolveVector()
      {
         ResolveVector(false);
      }

      /// <summary>
      /// Restart: appends the restart suffix the first time any restart happens for this control
      /// service.
      /// </summary>
      public void NavigateOutline()
      {
         ResolveVector(true);
      }

      /// <summary>
      /// Stops any current process, builds the start info and starts the program, then polls
      /// UpdateAssistant until a process with matching name and arguments appears or the time limit
      /// passes. Every failure, including a rethrown Start failure, ends in the outer catch and is
      /// only traced, so callers get no exception. UpdateAssistant may replace Arguments during the
      /// poll.
      /// </summary>
      private void ResolveVector(bool currentSession)
      {
         lock (this)
            try
            {
               if (syncObject != null)
               {
                  // The lock is re-entrant on this thread, so ClearResource can lock again. It
                  // also raises outputLength before the new process exists.
                  ClearResource();
               }
               // Restarted makes the suffix a one-time addition. For example, Arguments "-a"
               // becomes "-a -R" on the first restart and stays that way on later ones.
               if (variableToken.Restarted == false && currentSession)
               {
                  variableToken.Restarted = true;
                  Arguments += queryMap;
               }
               syncObject = new Process();
               ProcessStartInfo startInfo = new ProcessStartInfo
               {
                  CreateNoWindow = true,
                  UseShellExecute = false,
                  FileName = FileName,
                  WindowStyle = ProcessWindowStyle.Hidden,
                  Arguments = Arguments,
                  RedirectStandardOutput = filterMap,
                  RedirectStandardError = filterMap,
                  RedirectStandardInput = false
               };
               if (!string.IsNullOrWhiteSpace(WorkingDirectory))
               {
                  startInfo.WorkingDirectory = WorkingDirectory;
               }
               parentCategory.TraceEvent(TraceEventType.Information, 0,
                  "Start: {0} process with name \"{1}\" in working directory \"{2}\"", currentSession ? "restarting" : "starting",
                  FileName, WorkingDirectory);
               syncObject.StartInfo = startInfo;
               // These handlers only fire when output is redirected, because reading begins only
               // in that case below.
               syncObject.OutputDataReceived += FormatDrive;
               syncObject.ErrorDataReceived += UnregisterStore;
               try
               {
                  syncObject.Start();
               }
               catch
               {
                  // Clearing the field keeps ExitActivity false after a failed start. The rethrow
                  // skips the wait loop and reaches the outer catch.
                  syncObject.Dispose();
                  syncObject = null;
                  throw;
               }
               if (filterMap)
               {
                  // Asynchronous reads can only begin after Start has succeeded.
                  syncObject.BeginErrorReadLine();
                  syncObject.BeginOutputReadLine();
               }
               // Set only after a successful start, so a failed first start leaves BuildImage on
               // the first-start path next time.
               variableDisposed = true;
               int start = Environment.TickCount;
               Process[] processes;
               UpdateAssistant(out processes);
               // The elapsed time is traced whether or not a process was found. For example, a
               // match on the third check logs about 1000 ms.
               while (processes.Length == 0 && Environment.TickCount < start + urlDisposed)
               {
                  Thread.Sleep(500);
                  UpdateAssistant(out processes);
               }
               int end = Environment.TickCount;
               parentCategory.TraceEvent(TraceEventType.Information, 0,
                  "Start: waited {0}ms for \"{1}\" to {2}", end - start, FileName,
                  currentSession ? "restart" : "start");
            }
            catch (Exception e)
            {
               parentCategory.TraceEvent(TraceEventType.Error, 0,
                  "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"",
                  currentSession ? "restart" : "start", FileName, WorkingDirectory, e.Message);
            }
      }

      /// <summary>
      /// Waits up to captionInitialized for a graceful exit, then kills the process. The handle is
      /// always disposed and cleared when present.
      /// </summary>
      public void ClearResource()
      {
         lock (this)
         {
            if (syncObject != null)
            {
               if (!syncObject.HasExited)
               {
                  parentCategory.TraceEvent(TraceEventType.Information, 0,
                     "Stop: wait for process ID {0}, name {1} to exit", syncObject.Id, syncObject.ProcessName);
                  // FindComponent locks the instance again, which is allowed from this same
                  // thread.
                  FindComponent(captionInitialized);
                  if (!syncObject.HasExited)
                  {
                     parentCategory.TraceEvent(TraceEventType.Information, 0,
                        "Stop: killing process ID {0}, name {1}", syncObject.Id, syncObject.ProcessName);
                     syncObject.Kill();
                  }
               }
               syncObject.Dispose();
               syncObject = null;
            }
         }
         // Raised outside the lock, so handlers do not run while holding it.
         CheckMenu();
      }

      /// <summary>
      /// Derived classes can override this to change or extend the notification.
      /// </summary>
      protected virtual void CheckMenu()
      {
         outputLength?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Takes ownership of a process found by UpdateAssistant and marks the instance as started,
      /// so later calls to BuildImage without a match restart rather than first-start.
      /// </summary>
      private void UncheckResource(Process currentSession)
      {
         parentCategory.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"",
            currentSession.Id, currentSession.ProcessName);
         lock (this)
         {
            // Re-attaching to the same process ID releases the old holder and does not stop it.
            if (syncObject != null && syncObject.Id != currentSession.Id)
            {
               // A different process is stopped first, which may kill it after the grace period.
               ClearResource();
            }
            else if (syncObject != null && syncObject != currentSession)
            {
               // Same process ID but a separate Process object: only the old handle is released.
               syncObject.Dispose();
            }
            syncObject = currentSession;
            variableDisposed = true;
         }
         // Called outside the lock, after ownership has changed.
         IconSite.EditAssistant.SelectContext(variableToken.Id);
      }

      /// <summary>
      /// Asks WMI for the CommandLine of the given process ID. The list is empty if the process has
      /// gone, and an entry can be null when the command line cannot be read. Any query failure is
      /// traced and returns false with an empty list.
      /// </summary>
      private static bool ReplaceFunction(int currentSession, out List<string> rootOptions)
      {
         bool result = true;
         rootOptions = new List<string>();
         try
         {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
               $"select CommandLine from Win32_Process where ProcessId='{currentSession}'"))
               using (ManagementObjectCollection objects = searcher.Get())
                  rootOptions.AddRange(
                     from commandLine in objects.OfType<ManagementObject>()
                     select (string)commandLine["CommandLine"]);
         }
         catch (Exception e)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", e.Message);
            result = false;
         }
         return result;
      }

      /// <summary>
      /// Extracts the arguments that follow a quoted executable path. For example,
      /// "\"C:\apps\Server.exe\" -a -b" finds ".exe\"" and skips it plus one space, giving "-a -b".
      /// Without a quoted ".exe" path, rootOptions stays null. userDataHeader only raises the trace
      /// level.
      /// </summary>
      private bool FindDisk(int currentSession, out string rootOptions, bool userDataHeader=false)
      {
         rootOptions = null;
         bool result;
         try
         {
            TraceEventType eventType = TraceEventType.Verbose;
            if (userDataHeader)
            {
               eventType = TraceEventType.Information;
            }
            List<string> commandLines;
            result = ReplaceFunction(currentSession, out commandLines);
            string find = commandLines.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(find))
            {
               parentCategory.TraceEvent(eventType, 0, "GetCommandLineArguments got \"{0}\"", find);
               var argsPos = find.IndexOf(".exe\"", StringComparison.Ordinal);
               if (argsPos > 0)
               {
                  // When the command line ends right after the closing quote, this start index
                  // is capped at the length, and Substring returns an empty string rather than throwing.
                  rootOptions = find.Substring(Math.Min(argsPos + ".exe\"".Length + 1, find.Length));
               }
            }
         }
         catch (Exception e)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", e.Message);
            result = false;
         }
         return result;
      }

      /// <summary>
      /// Lists processes by ProcessName and keeps each live one whose arguments match Arguments
      /// exactly, or where both are blank, or that passes the "-ssss" rule. Kept processes belong
      /// to the caller. All others are disposed here. If one FindDisk call fails, the loop stops
      /// and the method returns false with whatever was kept so far.
      /// </summary>
      public bool UpdateAssistant(out Process[] currentSession, bool rootOptions = false)
      {
         bool result = true;
         List<Process> processes = new List<Process>();
         Process[] found = new Process[0];
         try
         {
            TraceEventType eventType = TraceEventType.Verbose;
            if (rootOptions)
            {
               eventType = TraceEventType.Information;
            }
            parentCategory.TraceEvent(eventType, 0, "GetProcess: for process with name \"{0}\"", ProcessName);
            // found is assigned inside the loop header so the cleanup loop below sees every
            // process. If GetProcessesByName throws, it stays empty.
            foreach (Process process in found = Process.GetProcessesByName(ProcessName))
               if (!process.HasExited)
               {
                  string args;
                  result = FindDisk(process.Id, out args, rootOptions);
                  if (!result)
                  {
                     break;
                  }
                  parentCategory.TraceEvent(eventType, 0,
                     "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, args);
                  // A null args from an unquoted or unreadable command line counts as a match when
                  // Arguments is blank.
                  if ((string.IsNullOrWhiteSpace(args) && string.IsNullOrWhiteSpace(Arguments)) || args == Arguments)
                  {
                     parentCategory.TraceEvent(eventType, 0,
                        "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName,
                        Arguments);
                     processes.Add(process);
                  }
                  else if (args != null && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole &&
                           args.Contains("-ssss") && Arguments.Contains("-ssss") &&
                           ToggleDevice(args, Arguments)) // GPC CR945
                  {
                     parentCategory.TraceEvent(eventType, 0,
                        "GetProcess: for process with name \"" + ProcessName +
                        "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                     Arguments = args;
                     processes.Add(process);
                  }
                  else
                  {
                     parentCategory.TraceEvent(eventType, 0,
                        "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName,
                        Arguments);
                  }
               }
         }
         catch (Exception e)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", e.Message);
            result = false;
         }
         // Processes that were kept are skipped here, because the caller now owns them.
         foreach (Process process in found)
         {
            if (!processes.Contains(process))
            {
               process.Dispose();
            }
         }
         currentSession = processes.ToArray();
         return result;
      }

      /// <summary>
      /// Returns true when neither string has the instance flag, or when both parse to the same
      /// number. Returns false when only one has it. For example, "-appInstanceNum:2" against
      /// "-appInstanceNum:3" gives false.
      /// </summary>
      private bool ToggleDevice(string currentSession, string rootOptions)
      {
         if (!currentSession.Contains("-appInstanceNum:") && !rootOptions.Contains("-appInstanceNum:"))
         {
            return true;
         }
         if (ReplaceNode(currentSession, out int runningInstanceNum) && ReplaceNode(rootOptions, out int ownInstanceNum) &&
             runningInstanceNum == ownInstanceNum)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Takes the text after the first "-appInstanceNum:" up to the next "-" or the end, trims it
      /// and parses it. For example, "-appInstanceNum: 4 -v" gives " 4 ", which parses to 4. A
      /// value beginning with "-" leaves an empty string that fails to parse.
      /// </summary>
      private bool ReplaceNode(string currentSession, out int rootOptions)
      {
         if (!currentSession.Contains("-appInstanceNum:"))
         {
            rootOptions = -1;
            return false;
         }
         var appInstanceNum = currentSession.Substring(
            currentSession.IndexOf("-appInstanceNum:", StringComparison.Ordinal) +
            "-appInstanceNum:".Length);
         int nextArgPos = appInstanceNum.IndexOf("-", StringComparison.Ordinal);
         if (nextArgPos < 0)
         {
            nextArgPos = appInstanceNum.Length;
         }
         if (int.TryParse(appInstanceNum.Substring(0, nextArgPos).Trim(), out int result))
         {
            rootOptions = result;
            return true;
         }
         parentCategory.TraceEvent(TraceEventType.Error, 0,
            "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName +
            " but unable to read the number into an int");
         rootOptions = -1;
         return false;
      }

      /// <summary>
      /// Scans running processes for one whose arguments equal Arguments plus the restart suffix.
      /// If one is found, it sets Restarted and appends the suffix to Arguments, so the next
      /// UpdateAssistant compares against the suffixed form and ResolveVector does not append it
      /// again. For example, Arguments "-a" and a process with "-a -R" leave Arguments as "-a -R".
      /// The returned flag is taken from FindDisk, process by process.
      /// </summary>
      private bool HidePlugin()
      {
         parentCategory.TraceEvent(TraceEventType.Information, 0,
            "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", ProcessName,
            queryMap);
         bool result = true;
         try
         {
            foreach (Process process in Process.GetProcessesByName(ProcessName))
               if (!process.HasExited)
               {
                  string args;
                  result = FindDisk(process.Id, out args);
                  if (!String.IsNullOrWhiteSpace(args) && args.Length >= queryMap.Length)
                  {
                     var argsRestarted = args.Substring(args.Length - queryMap.Length);
                     if (argsRestarted == queryMap)
                     {
                        parentCategory.TraceEvent(TraceEventType.Information, 0,
                           "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                           ProcessName, args,
                           argsRestarted);
                        if (args.Substring(0, args.Length - queryMap.Length) == Arguments)
                        {
                           parentCategory.TraceEvent(TraceEventType.Information, 0,
                              "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                              ProcessName,
                              args);
                           variableToken.Restarted = true;
                           Arguments += queryMap;
                        }
                     }
                  }
               }
         }
         catch (Exception e)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0,
               "CheckExistingProcessesForRestartFlag: Failed with {0}", e.Message);
            result = false;
         }
         return result;
      }

      public void BuildImage()
      {
         /*
          * The intent is to start it if not running and if it is running then to attach to it.
          *
          * There are two cases:
          * 1. Started by a command line script that restarts us with "-R" and we crash. We do not want to attach to it
          *    but to start it again. Our restart argument allows us to stop this unwanted attach.
          * 2. We start up for the first time and we expect there is no existing process. The restarted
          *    arg is a hack to handle this. We do not want to attach to the unwanted process that was
          *    started and crashed.
          */

         bool result = true;
         // Once Restarted is true, Arguments already carries the suffix, so the scan is skipped.
         if (variableToken.Restarted == false)
         {
            result = HidePlugin();
         }

         if (!result)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0,
               "AttachOrStart: Failed to check existing process for restart flag.");
            return;
         }

         Process[] processes;
         // The true argument raises the matching traces to Information for this call.
         result = UpdateAssistant(out processes, true);
         if (!result)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
            return;
         }
         if (processes.Length != 0)
         {
            parentCategory.TraceEvent(TraceEventType.Information, 0,
               "AttachOrStart: Found existing process for {0}", variableToken.Id);
            // Only the first match is attached.
            UncheckResource(processes[0]);
         }
         else
         {
            // A restart is chosen once a process was ever started or attached, which adds the
            // restart suffix on the first restart.
            if (variableDisposed == true)
            {
               NavigateOutline();
            }
            else
            {
               ResolveVector();
            }
         }
      }

      /// <summary>
      /// Echoes redirected stderr. Data is null when the stream closes, which prints an empty line.
      /// </summary>
      private void UnregisterStore(object currentSession, DataReceivedEventArgs rootOptions)
      {
         Console.WriteLine(rootOptions.Data);
      }

      /// <summary>
      /// Echoes redirected stdout, with the same null-at-end behaviour as the stderr handler.
      /// </summary>
      private void FormatDrive(object currentSession, DataReceivedEventArgs rootOptions)
      {
         Console.WriteLine(rootOptions.Data);
      }

      /// <summary>
      /// Waits up to the given milliseconds for the current process to exit. It traces the elapsed
      /// time even when the process had already exited and no wait happened.
      /// </summary>
      private void FindComponent(int currentSession)
      {
         bool success = true;
         lock (this)
         {
            if (syncObject != null)
            {
               int start = Environment.TickCount;
               if (!syncObject.HasExited)
               {
                  success = syncObject.WaitForExit(currentSession);
               }
               int end = Environment.TickCount;
               parentCategory.TraceEvent(TraceEventType.Information, 0,
                  "Wait for exit for \"{0}\" took {1} success {2}", syncObject.ProcessName, end - start, success);
            }
         }
      }

      /// <summary>
      /// Kills the monitored process if it does not exit within the grace period, whether it was
      /// started here or only attached.
      /// </summary>
      public void Dispose()
      {
         ClearResource();
      }

      #region Start Stack Dump Functionality

      /// <summary>
      /// Receives both stdout and stderr of the stack dump helper. Exceptions are traced rather
      /// than thrown into the event callback.
      /// </summary>
      private void PublishRegistry(object currentSession, DataReceivedEventArgs rootOptions)
      {
         try
         {
            activeFont?.Add(rootOptions.Data);
         }
         catch (Exception exc)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", exc);
         }
      }

      /// <summary>
      /// Launches the stack dump helper for the current process ID, but only if that process is
      /// alive and its bitness is known. It does not wait; SelectAssembly must be called afterwards
      /// to collect the lines and release the helper. Unlike the start and stop methods, it does
      /// not take the instance lock.
      /// </summary>
      internal void FormatDockingPane()
      {
         if (syncObject != null)
         {
            if (!syncObject.HasExited)
            {
               if (variableToken.ProcessBitness != Bitness.Unknown)
               {

                  TimeSpan timeSpan;
                  TimeSpan convertedToTimeSpan;
                  parentCategory.TraceEvent(TraceEventType.Information, 0,
                     "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace",
                     syncObject.Id,
                     syncObject.ProcessName);
                  int before = Environment.TickCount;
                  nameDisposed = syncObject.ProcessName;
                  activeFont = new List<string>();

                  sessionLength = new Process();
                  ProcessStartInfo startInfo = new ProcessStartInfo
                  {
                     CreateNoWindow = true,
                     UseShellExecute = false,
                     FileName =
                        (variableToken.ProcessBitness == Bitness.FORCE32BIT) ? "StackDumpx86.exe" : "StackDumpx64.exe",
                     Arguments = syncObject.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                     RedirectStandardOutput = true,
                     RedirectStandardInput = false,
                     RedirectStandardError = true
                  };
                  sessionLength.StartInfo = startInfo;
                  sessionLength.OutputDataReceived += PublishRegistry;
                  sessionLength.ErrorDataReceived += PublishRegistry;
                  sessionLength.Start();
                  sessionLength.BeginErrorReadLine();
                  sessionLength.BeginOutputReadLine();
                  int after = Environment.TickCount;
                  // The difference of the two tick counts is the launch time in milliseconds.
                  convertedToTimeSpan = TimeSpan.FromMilliseconds(after);
                  timeSpan = TimeSpan.FromMilliseconds(before);
                  parentCategory.TraceEvent(TraceEventType.Information, 0,
                        "StartStackDump: start stack trace took {0}ms", (convertedToTimeSpan - timeSpan).TotalMilliseconds);
               }
            }
         }
      }

      /// <summary>
      /// Waits up to 2000 ms for the stack dump helper and kills it if needed, then prints every
      /// collected line to the console between marker traces. Without a prior FormatDockingPane, it
      /// only traces an error.
      /// </summary>
      internal void SelectAssembly()
      {
         TimeSpan timeSpan;
         TimeSpan convertedToTimeSpan;
         if (sessionLength != null)
         {
            int before = Environment.TickCount;
            bool success = sessionLength.WaitForExit(2000);
            int after = Environment.TickCount;
            convertedToTimeSpan = TimeSpan.FromMilliseconds(after);
            timeSpan = TimeSpan.FromMilliseconds(before);
            parentCategory.TraceEvent(TraceEventType.Information, 0,
               "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", (convertedToTimeSpan-timeSpan).TotalMilliseconds, nameDisposed,
               success ? "complete" : "fail to exit");

            if (!sessionLength.HasExited)
            {
               sessionLength.Kill();
            }
            // The parameterless wait also waits for the asynchronous output handlers to finish, so
            // the list is complete before it is taken.
            sessionLength.WaitForExit();
            sessionLength.Dispose();
            sessionLength = null;

            // The field is cleared before printing, so any late callback finds null and does not
            // add to the list being printed.
            List<string> stackLines = activeFont;
            activeFont = null;

            parentCategory.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####",
               nameDisposed);
            foreach (string line in stackLines)
            {
               Console.WriteLine(line);
            }
            parentCategory.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####",
               nameDisposed);
            nameDisposed = null;
         }
         else
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0,
               "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
         }
      }

      #endregion

      #region GC Dump Functionality
      /// <summary>
      /// Starts a heap snapshot of the current process with an external dump utility at a fixed
      /// path, writing a .gcdump file into a fixed folder. It returns true only if the utility was
      /// started. If the utility is missing or the process is not running, it returns false.
      /// QuoteDeployment must follow to wait for and release the utility.
      /// </summary>
      internal bool HideDialog()
      {
         TimeSpan timeSpan;
         TimeSpan convertedToTimeSpan;
         bool result = false;
         if (syncObject != null)
         {
            if (!syncObject.HasExited)
            {
               parentCategory.TraceEvent(TraceEventType.Information, 0,
                  "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", syncObject.Id, syncObject.ProcessName);
               if (File.Exists(@"C:\PRIRORA\Utils\PerfView.exe"))
               {
                  int before = Environment.TickCount;

                  // PerfView whinges if the logfile already exists.
                  if (File.Exists(@"C:\PRIRORA\PerfView.log"))
                  {
                     File.Delete(@"C:\PRIRORA\PerfView.log");
                  }

                  // The local timestamp, down to the second, keeps successive dumps of the same
                  // process from overwriting each other.
                  string dumpFile = $"{syncObject.ProcessName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.gcdump";
                  dumpFile = Path.Combine(@"C:\PRIRORA", dumpFile);

                  handlerHeader = syncObject.ProcessName;
                  versionID = new Process();
                  ProcessStartInfo startInfo = new ProcessStartInfo
                  {
                     CreateNoWindow = true,
                     UseShellExecute = false,
                     FileName = @"C:\PRIRORA\Utils\PerfView.exe",
                     Arguments =
                        $@"/logFile={@"C:\PRIRORA\PerfView.log"} HeapSnapshot {syncObject.ProcessName} {
                           dumpFile
                        }",
                     RedirectStandardOutput = false,
                     RedirectStandardInput = false,
                     RedirectStandardError = false
                  };
                  versionID.StartInfo = startInfo;
                  versionID.Start();
                  result = true;
                  int after = Environment.TickCount;
                  convertedToTimeSpan = TimeSpan.FromMilliseconds(after);
                  timeSpan = TimeSpan.FromMilliseconds(before);
                  parentCategory.TraceEvent(TraceEventType.Information, 0,
                        "StartGcDump: start GC dump took {0}ms", (convertedToTimeSpan - timeSpan).TotalMilliseconds);
               }
               else
               {
                  parentCategory.TraceEvent(TraceEventType.Information, 0,
                     "StartGcDump: dump utility {0} not found, not doing dump",
                     @"C:\PRIRORA\Utils\PerfView.exe");
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Waits up to 300000 ms (five minutes) for the heap dump utility, kills it if it is still
      /// running, and releases it. No output is collected, because none was redirected.
      /// </summary>
      internal void QuoteDeployment()
      {
         TimeSpan timeSpan;
         TimeSpan convertedToTimeSpan;
         if (versionID != null)
         {
            int before = Environment.TickCount;
            bool success = versionID.WaitForExit(300000);
            int after = Environment.TickCount;
            convertedToTimeSpan = TimeSpan.FromMilliseconds(after);
            timeSpan = TimeSpan.FromMilliseconds(before);
            parentCategory.TraceEvent(TraceEventType.Information, 0,
               "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", (convertedToTimeSpan - timeSpan).TotalMilliseconds, handlerHeader,
               success ? "complete" : "fail to exit");

            if (!versionID.HasExited)
            {
               versionID.Kill();
            }
            versionID.Dispose();
            versionID = null;
            handlerHeader = null;
         }
         else
         {
            parentCategory.TraceEvent(TraceEventType.Information, 0,
               "WaitForGcDump: cannot wait for dump process as it is null.");
         }
      }
      #endregion

      /// <summary>
      /// Refresh discards cached values so the figures are current. If the process has exited,
      /// reading these properties throws, and the exception is caught and traced below.
      /// </summary>
      public void SearchNode()
      {
         try
         {
            if (syncObject == null)
            {
               Console.WriteLine(@"Can't get memory stats for ""{0}"" as it is not running or we are not attached.", ProcessName);
            }
            else
            {
               syncObject.Refresh();
               // Process.ToString includes the process name in parentheses.
               Console.WriteLine(@"Memory stats for ""{0}""", syncObject);
               Console.WriteLine("  Peak physical memory usage: {0}", MemoryStrings.GetSizeReadable(syncObject.PeakWorkingSet64));
               Console.WriteLine("  Physical memory usage: {0}", MemoryStrings.GetSizeReadable(syncObject.WorkingSet64));
               Console.WriteLine("  Base priority: {0}", syncObject.BasePriority);
               Console.WriteLine("  Priority class: {0}", syncObject.PriorityClass);
               Console.WriteLine("  User processor time: {0}", syncObject.UserProcessorTime);
               Console.WriteLine("  Privileged processor time: {0}", syncObject.PrivilegedProcessorTime);
               Console.WriteLine("  Total processor time: {0}", syncObject.TotalProcessorTime);
               Console.WriteLine("  PagedSystemMemorySize64: {0}", MemoryStrings.GetSizeReadable(syncObject.PagedSystemMemorySize64));
               Console.WriteLine("  PagedMemorySize64: {0}", MemoryStrings.GetSizeReadable(syncObject.PagedMemorySize64));
            }
         }
         catch (Exception e)
         {
            parentCategory.TraceEvent(TraceEventType.Error, 0,
               "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, e);
         }
      }
   }
}
