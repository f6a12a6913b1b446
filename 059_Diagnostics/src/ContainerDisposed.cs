/*
 * Console commands over a dispatcher profiler: each class builds one Cmd in its constructor from a
 * name, help text, a handler and argument descriptors, and exposes it through a property. When the
 * command runs, its handler reads the UserArgumentValues, acts on the first option it finds in a
 * fixed order, and writes its results with Console.WriteLine. The laggy and monitor commands work
 * only on the profiler's OperationsTracker, the call-count and method-list commands query its
 * MethodCallProfiler, and the status, reset, start and stop commands use the profiler object
 * itself. The only state a command keeps is the reference taken in its constructor.
 */
using System;
using System.Linq;
using System.Windows.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
  internal sealed class LaggyOperationsCommand
  {
    public LaggyOperationsCommand(DispatcherProfiler pr)
    {
      // Only the tracker is kept, so every action of this command reads or changes the tracker
      // rather than the profiler passed in.
      mDispatcherProfiler = pr.OperationsTracker;

      mCmd =
        new Cmd
        (
          sLaggyCmd
          , "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy."
          , EvaluateArgs
          , new OptionalArgument(sMatchOption, "Filter by partial method name.")
          , new SwitchArgument('c', sClearOption, "Clears the record of methods.")
          , new SwitchValueArgument('t', sThresholdOption, "Set the threshold in ms above which a method posting-to-completion time is considered laggy.")
        );
    }

    public Cmd Command
    {
      get { return mCmd; }
    }

    /// <summary>
    /// Options are tested in a fixed order and only the first one present acts: clear beats
    /// threshold, threshold beats display, so "-c -t 50" clears and leaves the threshold unchanged.
    /// </summary>
    private void EvaluateArgs(UserArgumentValues userValues)
    {
      // Did the user request to clear existing data?
      if (userValues.ArgumentIsPresent(sClearOption))
      {
        ClearLoggedData();
        return;
      }
      // Did the user specify a new threshold?
      int threshold;
      // A threshold that parses as an int is applied, and no data is shown on that call.
      if (userValues.GetInt32ValueForArgument(sThresholdOption, out threshold))
      {
        SetThreshold(threshold);
        return;
      }
      // Otherwise the user wants to see data.
      string filter;
      // A missing filter becomes null, which makes ShowLaggyCalls skip filtering and changes the
      // wording of the empty-result message.
      bool filterGiven = userValues.GetValueForArgument(sMatchOption, out filter);
      ShowLaggyCalls(filterGiven ? filter : null);
    }

    private void ClearLoggedData()
    {
      mDispatcherProfiler.Clear();
      Console.WriteLine("Cleared all records of laggy operations.");
    }

    private void SetThreshold(int thresholdMs)
    {
      // Zero and negative values are rejected before the uint cast, because casting -5 would wrap
      // to 4294967291 and set a huge threshold.
      if (thresholdMs <= 0)
      {
        Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
        return;
      }
      uint newThreshold = (uint)thresholdMs;
      mDispatcherProfiler.LaggyCompletionTimeThresholdMilliseconds = newThreshold;
      // Reading the property back shows whether the tracker accepted the value or adjusted it, and
      // the value actually in effect is reported.
      uint achievedThreshold = mDispatcherProfiler.LaggyCompletionTimeThresholdMilliseconds;
      if (achievedThreshold == newThreshold)
      {
        Console.WriteLine("Set threshold to {0}ms.", newThreshold);
      }
      else
      {
        Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", newThreshold, achievedThreshold);
      }
    }

    private void ShowLaggyCalls(string filter)
    {
      // The current threshold is printed first, even when no records are found.
      Console.WriteLine("Laggy operation completion time threshold: {0}ms.", mDispatcherProfiler.LaggyCompletionTimeThresholdMilliseconds);

      // Generate a filtered, grouped-by-priority collection of call-profile results.
      var profiles = mDispatcherProfiler.ProfileResults;
      if (filter != null)
      {
        // Contains is an ordinal, case-sensitive match, and ToArray keeps the result an array so
        // Length and PresentItemizedInfo still work.
        profiles = profiles.Where(p => p.MethodName.Contains(filter)).ToArray();
      }
      int profileCount = profiles.Length;

      if (profileCount == 0)
      {
        FailWithNoProfiles(filter);
        return;
      }

      Console.WriteLine("Total laggy operations: {0}.", profileCount);

      // Present grouped-by-priority collection.
      var priorityProfiles =
        profiles.GroupBy(p => p.PriorityAtExecution).OrderByDescending(g => g.Key);
      foreach (var priorityProfile in priorityProfiles)
      {
        Console.WriteLine();
        Console.WriteLine("Operations completed at priority \"{0}\"", priorityProfile.Key);
        // Present a grouped-by-method -set (sorted in descending maximum time) within the above collection.
        var uniqueMethodProfiles =
          priorityProfile.GroupBy(p => p.MethodName).OrderByDescending(g => g.Max(pr => pr.ElapsedMilliseconds));
        foreach (var uniqueMethodProfile in uniqueMethodProfiles)
        {
          Console.WriteLine(" {0} {1}", uniqueMethodProfile.Key, GetInfo(uniqueMethodProfile));
        }
      }
      // Display an itemized list.
      PresentItemizedInfo(profiles);
    }

    private void PresentItemizedInfo(IProfileInfo[] profiles)
    {
      // An empty array prints nothing.
      if (profiles.Length == 0)
      {
        return;
      }
      foreach (var p in profiles)
      {
        Console.WriteLine(string.Format("{0}: executed in: {1} ms", p.MethodName, p.ExecutionMilliseconds));
      }
    }

    private void FailWithNoProfiles(string methodNameFilter)
    {
      // With filter "Foo" this prints: No laggy operations targeting method containing "Foo"
      // recorded.
      string prelude = "No laggy operations";
      if (methodNameFilter != null)
      {
        prelude += string.Format(" targeting method containing \"{0}\"", methodNameFilter);
      }
      Console.WriteLine("{0} recorded.", prelude);
    }

    // Returns e.g. "[count: 2][completion time: 8 to 10ms]".
    private static string GetInfo(System.Collections.Generic.IEnumerable<IProfileInfo> profiles)
    {
      // The sequence is copied once, so the count, minimum and maximum all come from the same
      // records.
      IProfileInfo[] p = profiles.ToArray();
      int count = p.Length;
      string completionTime;
      // A single record shows one value, such as "9ms", rather than a range like "9 to 9ms".
      if (count == 1)
      {
        completionTime = string.Format("{0}ms", p[0].ElapsedMilliseconds);
      }
      else
      {
        // The minimum and maximum are held as float, so elapsed values of 8 and 10 print as "8 to
        // 10ms".
        float min = p.Min(v => v.ElapsedMilliseconds);
        float max = p.Max(v => v.ElapsedMilliseconds);
        completionTime = string.Format("{0} to {1}ms", min, max);
      }
      return string.Format("[count: {0}][completion time: {1}]", count, completionTime);
    }

    private readonly Cmd mCmd;
    private readonly CallAnalysis mDispatcherProfiler;

    private const string sLaggyCmd = "LAGgy";
    /// <summary>
    /// These names both declare the arguments and look them up in EvaluateArgs, so a rename must
    /// keep the two in step.
    /// </summary>
    private const string sMatchOption = "filter";
    private const string sClearOption = "clear";
    private const string sThresholdOption = "threshold";
  }

  internal sealed class CallCountsCommand
  {
    public CallCountsCommand(DispatcherProfiler dp)
    {
      mDispatcherProfiler = dp;
      Cmd =
        new Cmd
        (
          "CALLS"
          , "Prints call count statistics for the first method whose name contains the provided string."
          , PresentInfo
          , new MandatoryArgument(sMethodNameArg, "Full or partial name of the method whose call count statistics are to be displayed.")
          , new SwitchArgument('v', sVerboseOption, "Show verbose output (all method calls and timestamps).")
        );
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    private void PresentInfo(UserArgumentValues userValues)
    {
      // Nothing is looked up until the profiler has run since its last reset; before that a single
      // message is printed.
      if (!mDispatcherProfiler.HasRunSinceReset)
      {
        Console.WriteLine("Profiler has not run since last reset.");
        return;
      }

      string methodName;
      // The return value is ignored because this argument is declared mandatory.
      userValues.GetValueForArgument(sMethodNameArg, out methodName);
      bool verbose = userValues.ArgumentIsPresent(sVerboseOption);

      PresentInfo(methodName, verbose);
    }

    private void PresentInfo(string methodName, bool verbose)
    {
      string callCountMethodName;
      // The lookup returns per-timestamp counts for the first matching method and passes back that
      // method's full name through the out parameter.
      var callCounts = mDispatcherProfiler.MethodCallProfiler.FirstMathingMethodInfo(methodName, out callCountMethodName);
      // An empty matched name is treated as no match, and the returned counts are not used in that
      // case.
      if (callCountMethodName == string.Empty)
      {
        Console.WriteLine("Failed to find any method containing \"{0}\".", methodName);
        return;
      }
      Console.WriteLine("Call counts since profiling started at {0}:", mDispatcherProfiler.LastStartTime);
      Console.WriteLine("Method name: {0}", callCountMethodName);
      // Each count is widened to long before summing, so two counts of 2,000,000,000 do not
      // overflow an int total.
      Console.WriteLine("Total calls: {0}", callCounts.Sum(cc => (long)cc.Value));
      if (verbose)
      {
        // Verbose output skips zero buckets and prints only the time of day of each key, so
        // entries from different dates print alike.
        foreach (var cc in callCounts.Where(item => item.Value != 0))
        {
          Console.WriteLine("{0}: {1}", cc.Key.TimeOfDay, cc.Value);
        }
      }
    }

    private const string sMethodNameArg = "method";
    private const string sVerboseOption = "verbose";

    private readonly DispatcherProfiler mDispatcherProfiler;
  }

  internal sealed class OperationsMonitorCommand
  {
    public OperationsMonitorCommand(DispatcherProfiler dp)
    {
      // Only the operations monitor is kept; all actions of this command register, deregister,
      // clear or list its monitors.
      mOpsMonitor = dp.OperationsTracker.OperationsMonitor;
      Cmd =
        new Cmd
        (
          "MONitor"
          , "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary."
          , EvaluateArgs
          , new OptionalArgument(sMonitorMatchOption, "Displays monitoring data for a given partial method name.")
          , new SwitchValueArgument('r', sRegisterOption, "Registers monitoring of calls to methods containing given string.")
          , new SwitchValueArgument('d', sUnregisterOption, "Deregisters monitoring of calls to methods containing given string.")
          , new SwitchArgument('c', sClearOption, "Clear by deregistering all monitoring.")
        );
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    /// <summary>
    /// Only one action runs per call, chosen in this order: show a match, register, deregister,
    /// clear, and otherwise the summary.
    /// </summary>
    private void EvaluateArgs(UserArgumentValues userArgs)
    {
      // User requests display of monitoring data for methods containing given string?
      string match;
      if (userArgs.GetValueForArgument(sMonitorMatchOption, out match))
      {
        PresentMonitoringDataForMatch(match);
        return;
      }
      // Register monitoring for a given method?
      if (userArgs.GetValueForArgument(sRegisterOption, out match))
      {
        Register(match);
        return;
      }
      // Deregister monitoring for a given method?
      if (userArgs.GetValueForArgument(sUnregisterOption, out match))
      {
        Deregister(match);
        return;
      }
      // User wants to clear all registrations?
      if (userArgs.ArgumentIsPresent(sClearOption))
      {
        ClearAll();
        return;
      }
      // Otherwise display a summary of all configured monitoring.
      DisplaySummaryOfMonitoras();
    }

    /// <summary>
    /// Prints a 30-character line of '=' to separate stack traces.
    /// </summary>
    private static void Lol()
    {
      Console.WriteLine(new string('=', 30));
    }

    private void PresentMonitoringDataForMatch(string matchString)
    {
      // A null result means no registered monitor matches the string.
      Monitor monitor = mOpsMonitor.FirstMonitorMatching(matchString);
      if (monitor == null)
      {
        Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", matchString);
        return;
      }

      // The header and each trace are printed through their own ToString.
      Console.WriteLine(monitor);
      // Traces are numbered from 1 in the order the monitor returns them.
      int counter = 1;
      foreach (var trace in monitor.CallStacks)
      {
        Lol();
        Console.WriteLine("Stack trace number {0}:", counter++);
        Console.WriteLine(trace);
      }
      // A closing separator follows the last trace, and it also prints when the monitor has no
      // traces.
      Lol();
    }

    private void Register(string matchString)
    {
      // Register and Deregister report success as a bool, and this command only turns that result
      // into a message.
      if (mOpsMonitor.Register(matchString))
      {
        Console.WriteLine("Registered operations-monitor for \"{0}\".", matchString);
      }
      else
      {
        Console.WriteLine("Failed to register operations-monitor for \"{0}\".", matchString);
      }
    }

    private void Deregister(string matchString)
    {
      if (mOpsMonitor.Deregister(matchString))
      {
        Console.WriteLine("Deregistered operations-monitor for \"{0}\".", matchString);
      }
      else
      {
        Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", matchString);
      }
    }

    private void ClearAll()
    {
      mOpsMonitor.Clear();
      Console.WriteLine("Deregistered all operations-monitoring.");
    }

    /// <summary>
    /// Each monitor is printed through its ToString; with no monitors only the header line appears.
    /// </summary>
    private void DisplaySummaryOfMonitoras()
    {
      Console.WriteLine("Operations-monitoring is configured as follows:");
      foreach (var monitor in mOpsMonitor.Monitors)
      {
        Console.WriteLine(monitor);
      }
    }

    /// <summary>
    /// The option named "method" shows data for a match; it does not register anything.
    /// </summary>
    private const string sMonitorMatchOption = "method";
    private const string sRegisterOption = "register";
    private const string sUnregisterOption = "deregister";
    private const string sClearOption = "clear";

    private readonly OperationsMonitor mOpsMonitor;
  }

  internal sealed class CalledMethodsCommand
  {
    public CalledMethodsCommand(DispatcherProfiler pr)
    {
      mDispatcherProfiler = pr;
      Cmd =
        new Cmd
        (
          "METHods"
          , "Prints unique methods that have been called by dispatcher operations."
          , EvaluateArgs
          , new OptionalArgument(sFilterOption, "Only methods containing the provided string will be displayed.")
        );
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    private void EvaluateArgs(UserArgumentValues userArgs)
    {
      // AsEnumerable lets the filtered Where result be assigned back to the same variable.
      var methodNames = mDispatcherProfiler.MethodCallProfiler.CalledMethodNames.AsEnumerable();
      string match;
      if (userArgs.GetValueForArgument(sFilterOption, out match))
      {
        // The filter is a case-sensitive substring match on the method name.
        methodNames = methodNames.Where(n => n.Contains(match));
      }
      // Names are sorted with the default string comparer, which is culture-sensitive, before
      // printing.
      foreach (var n in methodNames.OrderBy(n => n))
      {
        Console.WriteLine(n);
      }
    }

    private const string sFilterOption = "filter";

    private readonly DispatcherProfiler mDispatcherProfiler;
  }

  internal sealed class ProfilingStatusCommand
  {
    public ProfilingStatusCommand(DispatcherProfiler dp)
    {
      mDispatcherProfiler = dp;
      // This command takes no arguments, so its handler has no parameters.
      Cmd = new Cmd("STatus", "Reports profiling status", PresentInfo);
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    /// <summary>
    /// The states are tested in order, never run, running, stopped after a run, and reset with no
    /// run since, so only one block prints.
    /// </summary>
    private void PresentInfo()
    {
      if (!mDispatcherProfiler.HasEverRun)
      {
        Console.WriteLine("Dispatcher profiling has never run.");
      }
      else if (mDispatcherProfiler.IsRunning)
      {
        Console.WriteLine("Dispatcher profiling is running.");
        PresentResetTime();
        PresentStartTime();
        PresentRunDuration();
        // The reset duration is shown only while profiling is running.
        PresentResetDuration();
      }
      else if (mDispatcherProfiler.HasRunSinceReset)
      {
        Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
        PresentResetTime();
        PresentStartTime();
        // The stop time is shown only in the stopped-after-a-run state.
        PresentStopTime();
        PresentRunDuration();
      }
      else
      {
        Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
        PresentResetTime();
      }
    }

    private void PresentStartTime()
    {
      var time = mDispatcherProfiler.LastStartTime;
      if (!time.HasValue)
      {
        Console.WriteLine("No start time.");
        return;
      }
      // Only the time of day is printed; the date part is dropped.
      Console.WriteLine("Start time: {0}.", time.Value.TimeOfDay);
    }

    private void PresentStopTime()
    {
      var time = mDispatcherProfiler.LastStopTime;
      if (!time.HasValue)
      {
        Console.WriteLine("No stop time.");
        return;
      }
      Console.WriteLine("Stop time: {0}.", time.Value.TimeOfDay);
    }

    private void PresentResetTime()
    {
      // The reset time is not nullable, so it is printed without a check.
      Console.WriteLine("Reset time: {0}.", mDispatcherProfiler.LastResetTime.TimeOfDay);
    }

    private void PresentRunDuration()
    {
      var duration = mDispatcherProfiler.RunDuration;
      if (!duration.HasValue)
      {
        Console.WriteLine("No duration.");
        return;
      }
      // The duration is labelled ongoing while the profiler runs and completed otherwise.
      Console.WriteLine("Run duration: {0} ({1}).", duration.Value, mDispatcherProfiler.IsRunning ? "ongoing" : "completed");
    }

    private void PresentResetDuration()
    {
      var duration = mDispatcherProfiler.ResetDuration;
      if (!duration.HasValue)
      {
        Console.WriteLine("No duration.");
        return;
      }
      Console.WriteLine("Reset duration: {0}.", duration.Value);
    }

    private readonly DispatcherProfiler mDispatcherProfiler;
  }

  internal sealed class ResetProfilingCommand
  {
    public ResetProfilingCommand(DispatcherProfiler pr)
    {
      mDispatcherProfiler = pr;
      Cmd =
        new Cmd
        (
          "Reset"
          , "Resets profiling."
          , UserRequest
          , new SwitchArgument('m', sStateFlag, "Displays the reset mode.")
        );
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    private void UserRequest(UserArgumentValues userArgs)
    {
      // The mode switch only reports whether auto-reset is enabled and does not reset anything.
      if (userArgs.ArgumentIsPresent(sStateFlag))
      {
        Console.WriteLine("Reset mode is {0}.", mDispatcherProfiler.AutoResetter.IsEnabled ? "automatic" : "manual");
      }
      else
      {
        // Without the switch, the reset always runs, and the message prints without checking any
        // result.
        mDispatcherProfiler.Reset();
        Console.WriteLine("Reset Dispatcher profiling.");
      }
    }
    private const string sStateFlag = "mode";

    private readonly DispatcherProfiler mDispatcherProfiler;
  }

  internal sealed class StartProfilingCommand
  {
    public StartProfilingCommand(DispatcherProfiler dp)
    {
      mDispatcherProfiler = dp;
      Cmd = new Cmd("START", "Starts profiling.", StartProfiling);
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    private void StartProfiling()
    {
      // Starting an already running profiler does nothing and prints nothing.
      if (mDispatcherProfiler.IsRunning)
        return;

      // Start reports success as a bool, and the message reflects that result.
      if (mDispatcherProfiler.Start())
      {
        Console.WriteLine("Dispatcher profiling started.");
      }
      else
      {
        Console.WriteLine("Failed to start dispatcher profiling.");
      }
    }

    private readonly DispatcherProfiler mDispatcherProfiler;
  }

  internal sealed class StopProfilingCommand
  {
    public StopProfilingCommand(DispatcherProfiler dp)
    {
      mDispatcherProfiler = dp;
      Cmd = new Cmd("STOP", "Stops profiling.", StopProfiling);
    }

    public Cmd Cmd
    {
      get;
      private set;
    }

    private void StopProfiling()
    {
      // Stopping a profiler that is not running does nothing and prints nothing.
      if (!mDispatcherProfiler.IsRunning)
      {
        return;
      }
      if (mDispatcherProfiler.Stop())
      {
        Console.WriteLine("Dispatcher profiling stopped.");
      }
      else
      {
        Console.WriteLine("Failed to stop dispatcher profiling.");
      }
    }

    private readonly DispatcherProfiler mDispatcherProfiler;
  }
}
